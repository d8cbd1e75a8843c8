namespace ObsaDex.Win32Interop
{
	/// <summary>
	/// Container for unsigned integer color.
	/// </summary>
	/// <remarks>Use with PInvoke.</remarks>
	public struct COLORREF
	{
		private uint color;

		public COLORREF(byte r, byte g, byte b)
		{
			// Red goes in the low byte, then green and blue; e.g. r=1, g=2, b=3 gives 0x030201.
			this.color = (r + ((uint)g << 8) + ((uint)b << 16));
		}
	}
}
