/*
 * Changes native window settings of a WPF window through its Win32 handle: toggling the
 * tool-window extended style, or making the owner window topmost.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ObsaDex.Win32Interop;

namespace GalvavoCommonDotNet.Utilities
{	
	public static class ExtendedWindowStylesHelper
	{
		public static void SetToolWindow(Window window, bool isToolWindow)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;

			int extendedWindowStyles = 
				User32.GetWindowLong(hwnd, User32.WindowLongIndex.GWL_EXSTYLE);

			// Only the WS_EX_TOOLWINDOW bit changes; every other extended style bit is read and
			// written back as it was.
			if (isToolWindow)
			{
				extendedWindowStyles |= (int)User32.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
			}
			else
			{
				extendedWindowStyles &= ~(int)User32.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
			}

			User32.SetWindowLong(hwnd, User32.WindowLongIndex.GWL_EXSTYLE, extendedWindowStyles);
		}

		public static void SetOwnerTopMost(Window window)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;

			IntPtr hwndOwner = User32.GetWindow(hwnd, User32.GetWindowCmd.GW_OWNER);
			// With no owner nothing happens; the SWP flags make the zero position and size ignored
			// and leave activation alone, so only z-order changes.
			if (hwndOwner != IntPtr.Zero)
			{
				// set the owner to topmost
				User32.SetWindowPos(hwndOwner, User32.SetWindowPosInsertAfter.HWND_TOPMOST,
							 0, 0, 0, 0, 
							 User32.SetWindowPosFlags.SWP_NOSIZE | User32.SetWindowPosFlags.SWP_NOMOVE | User32.SetWindowPosFlags.SWP_NOACTIVATE);
			}
		}
	}
}
