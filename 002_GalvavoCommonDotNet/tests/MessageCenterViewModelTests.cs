/*
 * Checks MessageCenterViewModel against a controller that records which of its methods run. The
 * trial starts at five days left, and every PropertyChanged name is collected in order. The tests
 * cover command forwarding, how expiry and the extend offer follow the days left, registration and
 * the extended flag, and which arguments the open-address command accepts.
 */
using System.Collections.Generic;
using Xunit;

namespace GalvavoCommonDotNet.Tests
{
	public class MessageCenterViewModelTests
	{
		private class RecordingController : IMessageCenterController
		{
			public readonly List<string> Calls = new List<string>();
			public bool Extended;

			public void Buy() { Calls.Add("Buy"); }
			public void Try() { Calls.Add("Try"); }
			public void Unlock() { Calls.Add("Unlock"); }
			/// <summary>
			/// Extend also sets the flag that IsExtended reports, so the view model can tell the
			/// trial was already extended.
			/// </summary>
			public void Extend() { Calls.Add("Extend"); Extended = true; }
			public bool IsExtended() { return Extended; }
		}

		private readonly RecordingController _controller = new RecordingController();
		private readonly List<string> _changes = new List<string>();
		private readonly MessageCenterViewModel _viewModel;

		public MessageCenterViewModelTests()
		{
			// The days are set in the initializer, before the handler is attached, so _changes
			// starts empty.
			_viewModel = new MessageCenterViewModel(_controller, "en-US") { NumberOfDaysLeftInTrial = 5 };
			_viewModel.PropertyChanged += (sender, e) => _changes.Add(e.PropertyName);
		}

		[Fact]
		public void Commands_ReachTheController()
		{
			_viewModel.BuyCommand.Execute(null);
			_viewModel.TryCommand.Execute(null);
			_viewModel.UnlockCommand.Execute(null);
			_viewModel.ExtendCommand.Execute(null);

			Assert.Equal(new[] { "Buy", "Try", "Unlock", "Extend" }, _controller.Calls);
		}

		[Fact]
		public void IsExpired_AtZeroDaysUnlessRegistered()
		{
			Assert.False(_viewModel.IsExpired);

			_viewModel.NumberOfDaysLeftInTrial = 0;
			Assert.True(_viewModel.IsExpired);
			// Setting the days raises IsExpired too, right after the days themselves and in that
			// order.
			Assert.Equal(new[] { "NumberOfDaysLeftInTrial", "IsExpired" }, _changes);

			_viewModel.IsRegistered = true;
			Assert.False(_viewModel.IsExpired);
		}

		[Fact]
		public void CanExtendTrial_OnlyAtZeroDaysUntilExtended()
		{
			Assert.False(_viewModel.CanExtendTrial);
			_viewModel.NumberOfDaysLeftInTrial = 0;
			Assert.True(_viewModel.CanExtendTrial);

			_viewModel.ExtendCommand.Execute(null);

			// The days stay at zero, yet extending once turns the offer off and raises a change
			// for it.
			Assert.False(_viewModel.CanExtendTrial);
			Assert.Contains("CanExtendTrial", _changes);
		}

		[Fact]
		public void OpenUriCommand_CanExecuteAbsoluteUriOnly()
		{
			Assert.True(_viewModel.OpenUriCommand.CanExecute("http://example.com/tutorial"));
			// Both a relative address and null are refused.
			Assert.False(_viewModel.OpenUriCommand.CanExecute("tutorial.html"));
			Assert.False(_viewModel.OpenUriCommand.CanExecute(null));
		}
	}
}
