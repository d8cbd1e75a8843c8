using System;
using GalvavoCommonDotNet;
using GalvavoCommonDotNet.Utilities;
using WinForms = System.Windows.Forms;

namespace MessageCenterExample
{
	/// <summary>
	/// Prints the taskbar side of each screen, then shows the trial message center as a dialog.
	/// Runs on Windows.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Sells nothing: Buy, Try and Unlock only report the call, so the user stays unregistered.
		/// </summary>
		private class ExampleController : IMessageCenterController
		{
			private bool _extended;

			public void Buy() { Console.WriteLine("Buy"); }
			public void Try() { Console.WriteLine("Try"); }
			public void Unlock() { Console.WriteLine("Unlock"); }
			public void Extend() { Console.WriteLine("Extend"); _extended = true; }
			public bool IsExtended() { return _extended; }
		}

		[STAThread]
		public static void Main(string[] args)
		{
			TaskbarFinder taskbarFinder = new TaskbarFinder();
			taskbarFinder.Refresh();
			for (int i = 0; i < WinForms.Screen.AllScreens.Length; i++)
				Console.WriteLine("Screen {0}: taskbar {1}", i, taskbarFinder.GetSideForScreen(i));

			// Days left as the first argument; 0 shows an expired, extendable trial.
			int daysLeft = args.Length > 0 ? int.Parse(args[0]) : 1;
			MessageCenterViewModel viewModel = new MessageCenterViewModel(new ExampleController(), "en-US")
			{
				State = daysLeft > 0 ? MessageCenterState.Solicitation : MessageCenterState.ExpiredExtendable,
				NumberOfDaysLeftInTrial = daysLeft,
				NumberOfDaysInTrial = 15,
				BuyText = "Buy now",
				BuyPriceText = "$29.99",
				CaptureCount = 42,
				ExpiredText = "Your trial has ended. Buy to keep capturing.",
				FuseVideoLink = "https://example.com/fuse",
				OverviewLink = "https://example.com/overview",
				GoogleDriveVideoLink = "https://example.com/drive",
				TutorialLink = "https://example.com/tutorial",
				SurveyLink = "https://example.com/survey",
			};
			new MessageCenterWindow(viewModel).ShowDialog();
		}
	}
}
