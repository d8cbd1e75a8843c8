using System;
using System.Runtime.InteropServices;

namespace ObsaDex.Win32Interop
{
	//-----------------------
	//			Structs
	//-----------------------
	/// <summary>
	/// Contains the size, position, and edge of the System Tray.
	/// </summary>
	/// <remarks>Use with PInvoke.</remarks>
	[StructLayout(LayoutKind.Sequential)]
	public struct APPBARDATA
	{
		/// <summary>
		/// For the shell app-bar calls this has to be set to the size of this struct before the
		/// call.
		/// </summary>
		public UInt32 cbSize;
		public IntPtr hWnd;
		public UInt32 uCallbackMessage;
		/// <summary>
		/// Only meaningful where the value is used as an edge.
		/// </summary>
		public UInt32 uEdge;
		public RECT rc;
		public IntPtr lParam;
	}
}
