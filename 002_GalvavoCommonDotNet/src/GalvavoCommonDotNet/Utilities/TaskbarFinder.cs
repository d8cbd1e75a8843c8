using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using ObsaDex.Win32Interop;
using WinForms = System.Windows.Forms;
using System;

namespace GalvavoCommonDotNet.Utilities
{
	public enum TaskbarSide
	{
		None = -1,
		Left = 0,
		Top = 1,
		Right = 2,
		Bottom = 3
	}

	public class TaskbarFinder
	{
		Dictionary<Int32, TaskbarSide> _taskbars = new Dictionary<int, TaskbarSide>();	// TaskBar side from each display - key is screen index
		
		public void Refresh()
		{
			// Results from an earlier Refresh are dropped, so a monitor whose taskbar was removed
			// now reads as None.
			_taskbars.Clear();
			
			// Blocks until every top-level window has been visited, so the map is complete when
			// Refresh returns.
			User32.EnumWindows(EnumWindowProc, 0);
		}


		/// <summary>
		/// Called back for each open window in windows
		/// </summary>
		private bool EnumWindowProc(Int32 hWnd, Int32 lParam)
		{
			// Grab the window class, because TaskBars have a special classname
			StringBuilder classBuffer = new StringBuilder(250);
			User32.GetClassName(new System.IntPtr(hWnd), classBuffer, classBuffer.Capacity);
			String windowClass = classBuffer.ToString();

			// Only interested in system shell windows (the taskbar)
			if (windowClass == "Shell_TrayWnd" || windowClass == "Shell_SecondaryTrayWnd")
			{
				// Grab the coordinates
				RECT winRect = new RECT();
				User32.GetWindowRect(new System.IntPtr(hWnd), ref winRect);

				//Find out what screen we are looking at, and map coordinates to WPF 
				WinForms.Screen screen = WinForms.Screen.FromPoint(new System.Drawing.Point(winRect.Left, winRect.Top));
				// The taskbar is keyed by the screen holding its top-left corner.
				int screenIndex = ScreenHelper.GetScreenIndexFromScreen(screen);

				Rect barRect = new Rect(winRect.Left, winRect.Top, (winRect.Right - winRect.Left), (winRect.Bottom - winRect.Top));

				//--------------------------------
				// Find out which side of the screen the shell window spans
				//--------------------------------
				TaskbarSide side = TaskbarSide.None;

				// If the window is as tall as the screen, we know it's on the left/right
				if (barRect.Height == screen.Bounds.Height)
				{
					// Left and right are told apart by which screen corner the bar rectangle
					// contains.
					if (barRect.Contains(screen.Bounds.Left, screen.Bounds.Top)) side = TaskbarSide.Left;
					else if (barRect.Contains(screen.Bounds.Right, screen.Bounds.Bottom)) side = TaskbarSide.Right;
				}

				// Else if it's the as wide as the screen, it must be on the top/bottom
				else if (barRect.Width == screen.Bounds.Width)
				{
					if (barRect.Contains(screen.Bounds.Left, screen.Bounds.Top)) side = TaskbarSide.Top;
					else if (barRect.Contains(screen.Bounds.Right, screen.Bounds.Bottom)) side = TaskbarSide.Bottom;
				}

				// A bar that matches neither the full height nor the full width is still stored,
				// as None.
				try
				{
					// Only the first shell tray found for a screen is kept; later ones for the
					// same index are dropped.
					_taskbars.Add(screenIndex, side);
				}
				catch (System.ArgumentException)
				{
					// Ignore this. If the key already exists, which can happen with secondary trays, it's fine to move on
				}

			}

			//All done - continue enumerating
			return true;
		}

		public TaskbarSide GetSideForScreen(int screenIndex)
		{
			// Screens never seen, or any screen before the first Refresh, report None.
			if (_taskbars.ContainsKey(screenIndex))
				return _taskbars[screenIndex];
			else
				return TaskbarSide.None;
		}
	}
}
