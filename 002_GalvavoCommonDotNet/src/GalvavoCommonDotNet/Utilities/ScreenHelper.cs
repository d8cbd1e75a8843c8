using System;
using WinForms = System.Windows.Forms;

namespace GalvavoCommonDotNet.Utilities
{
	public static class ScreenHelper
	{
		/// <summary>
		/// Index of the screen in Screen.AllScreens, or -1 where it is not there.
		/// </summary>
		public static int GetScreenIndexFromScreen(WinForms.Screen screen)
		{
			return Array.IndexOf(WinForms.Screen.AllScreens, screen);
		}
	}
}
