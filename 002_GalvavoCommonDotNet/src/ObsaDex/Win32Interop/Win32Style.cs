namespace ObsaDex.Win32Interop
{
	/// <summary>
	/// Window styles (WS_*), as Windows reports them in WINDOWINFO.dwStyle.
	/// </summary>
	[System.Flags]
	public enum Win32Style : uint
	{
	}

	/// <summary>
	/// Extended window styles (WS_EX_*), as Windows reports them in WINDOWINFO.dwStyleEx.
	/// </summary>
	[System.Flags]
	public enum Win32StyleEx : uint
	{
	}
}
