/*
 * Sets the view model as DataContext, picks the visual state from its State and wires window-level
 * hyperlink handling. On first activation it walks the logical tree once to add hover colouring to
 * each Hyperlink, and navigation requests bubbling up from hyperlinks are opened with
 * Process.Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalvavoCommonDotNet
{
	public partial class MessageCenterWindow
	{
		/// <summary>
		/// Shared by all hyperlinks: holds the brush a link had before the pointer entered,
		/// restored on leave.
		/// </summary>
		private Brush _hyperlinkForegroundCache;

		public MessageCenterWindow(MessageCenterViewModel viewModel)
		{
			// Subscribed before InitializeComponent, and only while the trial is not expired.
			if (!viewModel.IsExpired)
				ContentRendered += MessageCenterWindowOnContentRendered;
			InitializeComponent();

			DataContext = viewModel;

			var tooltip = (System.Windows.Controls.ToolTip)Countdown.ToolTip;
			if (tooltip != null)
			{
				// Exactly one day left swaps in the singular format string; other counts keep the
				// format set in markup.
				if (viewModel.NumberOfDaysLeftInTrial == 1)
				{
					tooltip.ContentStringFormat = Properties.Resources.DayRemainsToolTip;
				}
			}

			AddHandler(Hyperlink.RequestNavigateEvent, new RoutedEventHandler(OnNavigationRequest));

			Activated += MessageCenterWindowActivated;
			// The visual states follow MessageCenterState's declaration order.
			string[] stateNames = { "DefaultState", "ExpiredExtendableState", "ExpiredState" };
			// Example: State cast to 1 selects ExpiredExtendableState; false means no transition
			// animation.
			System.Windows.VisualStateManager.GoToElementState(grid, stateNames[(int)viewModel.State], false);
		}

		private void MessageCenterWindowActivated(object sender, EventArgs e)
		{
			// Unsubscribes first so the tree walk and wiring happen once, not on every
			// reactivation.
			Activated -= MessageCenterWindowActivated;
			foreach (var hyperlink in GetLogicalDescendants(this).OfType<Hyperlink>())
				AssignHyperlinkHoverEvents(hyperlink);
		}

		private void AssignHyperlinkHoverEvents(Hyperlink hyperlink)
		{
			hyperlink.MouseEnter += (sender, e) =>
			{
				_hyperlinkForegroundCache = hyperlink.Foreground;
				hyperlink.Foreground = new SolidColorBrush { Color = Color.FromArgb(255, 0x87, 0xd4, 0xff) };
			};
			hyperlink.MouseLeave += (sender, e) => hyperlink.Foreground = _hyperlinkForegroundCache;
		}

		private static IEnumerable<DependencyObject> GetLogicalDescendants(DependencyObject root)
		{
			// Depth-first and lazy, parent before children; children that are not
			// DependencyObjects, such as plain strings, are skipped.
			foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
			{
				yield return child;
				foreach (DependencyObject descendant in GetLogicalDescendants(child))
					yield return descendant;
			}
		}

		public MessageCenterViewModel ViewModel { get { return (MessageCenterViewModel)DataContext; } }

		void DragWindow(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void OnNavigationRequest(object sender, RoutedEventArgs e)
		{
			var hyperlink = e.OriginalSource as Hyperlink;
			if (hyperlink == null) return;
			Process.Start(hyperlink.NavigateUri.ToString());
		}

		private void MessageCenterWindowOnContentRendered(object sender, EventArgs e)
		{
			ContentRendered -= MessageCenterWindowOnContentRendered;
			// Clears the native owner window after the first render.
			new WindowInteropHelper(this).Owner = IntPtr.Zero;
		}
	}
}
