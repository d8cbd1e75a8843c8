/*
 * Declares the few user32 calls and constants needed to inspect top-level windows and keep one
 * topmost: reading and changing a window's extended style such as the tool-window bit, finding its
 * owner, enumerating windows through a callback, reading class names and bounds, and moving a
 * window in z-order without moving, sizing or activating it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObsaDex.Win32Interop
{
	/// <summary>
	/// Imports from user32.dll.
	/// </summary>
	public static class User32
	{
		public enum WindowLongIndex : int
		{
			GWL_EXSTYLE = -20
		}

		[Flags]
		public enum ExtendedWindowStyles : uint
		{
			WS_EX_TOOLWINDOW = 0x00000080
		}

		public enum GetWindowCmd : uint
		{
			GW_OWNER = 4
		}

		/// <summary>
		/// Special hWndInsertAfter values of SetWindowPos; handles, so they reach Windows pointer-sized.
		/// </summary>
		public static class SetWindowPosInsertAfter
		{
			public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		}

		[Flags]
		public enum SetWindowPosFlags : uint
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOMOVE = 0x0002,
			SWP_NOACTIVATE = 0x0010
		}

		public delegate bool EnumWindowsProc(Int32 hWnd, Int32 lParam);

		/// <summary>
		/// SetLastError lets callers read Marshal.GetLastWin32Error; GetWindowLong returns 0 both
		/// on failure and for a real style of 0, and only the error code tells those apart.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)]
		public static extern Int32 GetWindowLong(IntPtr hWnd, WindowLongIndex nIndex);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern Int32 SetWindowLong(IntPtr hWnd, WindowLongIndex nIndex, Int32 dwNewLong);

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowCmd uCmd);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, Int32 lParam);

		/// <summary>
		/// CharSet.Auto selects GetClassNameW on current Windows; the StringBuilder needs at least
		/// nMaxCount capacity, and the result is the number of characters copied, or 0 on failure.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);
	}
}
