/*
 * Mirrors a native window-info record field for field; Pack = 1 places each field directly after
 * the previous one, with no padding between them.
 */
namespace ObsaDex.Win32Interop
{
	//// Define the WINDOWINFO structure.
	[System.Runtime.InteropServices.StructLayout(
	   System.Runtime.InteropServices.LayoutKind.Sequential,
	   Pack = 1)]
	[System.Serializable()]
	public struct WINDOWINFO
	{
		public uint cbSize;
		public RECT rcWindow;
		public RECT rcClient;
		public Win32Style dwStyle;
		public Win32StyleEx dwStyleEx;
		public uint dwWindowStatus;
		public uint cxWindowBorders;
		public uint cyWindowBorders;
		public short atomWindowType;
		public short wCreaterVersion;
	}
}
