using System;
using System.Runtime.InteropServices;

namespace ObsaDex.Win32Interop
{
	/// <summary>
	/// The RECT structure defines a rectangle by the coordinates of its upper-left and lower-right corners.
	/// </summary>
	/// <remarks>Use with PInvoke.</remarks>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public Int32 Left;
		public Int32 Top;
		public Int32 Right;
		public Int32 Bottom;
	}
}
