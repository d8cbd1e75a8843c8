/*
 * Exposes trial and registration status, display texts and links as bindable properties, and turns
 * the buy, try, unlock, extend and open-link actions into commands. Each settable property stores
 * its value and calls OnPropertyChanged only when the value differs, so assigning the same value
 * again raises nothing. Purchase and trial actions go to the controller passed to the constructor,
 * which CanExtendTrial also queries each time it is read. NumberOfDaysLeftInTrial feeds both
 * IsExpired and CanExtendTrial.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

using GalvavoCommonDotNet.Utilities;

namespace GalvavoCommonDotNet
{
	public class MessageCenterViewModel : VmBase
	{
		/// <summary>
		/// Receives every command action and answers IsExtended; it is kept for the view model's
		/// whole lifetime.
		/// </summary>
		private readonly IMessageCenterController _messageCenterController;
		private MessageCenterState _state;
		private string _buyText;
		private string _buyPriceText;
		private bool _isRegistered;
		private int _numberOfDaysLeftInTrial;
		private int _numberOfDaysInTrial;
		private bool _canExtendTrial;
		private int _captureCount;
		private string _fuseVideoLink;
		private string _overviewLink;
		private string _googleDriveVideoLink;
		private string _TutorialLink;
		private string _SurveyLink;
		private string _expiredText;
		private RelayCommand _buyCommand;
		private RelayCommand _tryCommand;
		private RelayCommand _unlockCommand;
		private RelayCommand _extendCommand;
		private ICommand _openUriCommand;

		public MessageCenterViewModel(IMessageCenterController messageCenterController, string strLanguageCode) : base(strLanguageCode)
		{
			_messageCenterController = messageCenterController;
		}

		public MessageCenterState State
		{
			get { return _state; }
			set
			{
				if (_state == value) return;
				_state = value;
				OnPropertyChanged("State");
			}
		}

		public string BuyText
		{
			get { return _buyText; }
			set
			{
				if (_buyText == value) return;
				_buyText = value;
				OnPropertyChanged("BuyText");
			}
		}

		public string BuyPriceText
		{
			get { return _buyPriceText; }
			set
			{
				if (_buyPriceText == value) return;
				_buyPriceText = value;
				OnPropertyChanged("BuyPriceText");
			}
		}

		public bool IsRegistered
		{
			get { return _isRegistered; }
			set
			{
				if (_isRegistered == value) return;
				_isRegistered = value;
				OnPropertyChanged("IsRegistered");
			}
		}
		
		public int NumberOfDaysLeftInTrial
		{
			get { return _numberOfDaysLeftInTrial; }
			set
			{
				if (_numberOfDaysLeftInTrial == value) return;
				_numberOfDaysLeftInTrial = value;
				OnPropertyChanged("NumberOfDaysLeftInTrial");
				// IsExpired has no setter or field of its own, so it is announced here whenever
				// the remaining days change.
				OnPropertyChanged("IsExpired");
			}
		}

		public int NumberOfDaysInTrial
		{
			get { return _numberOfDaysInTrial; }
			set
			{
				if (_numberOfDaysInTrial == value) return;
				_numberOfDaysInTrial = value;
				OnPropertyChanged("NumberOfDaysInTrial");
			}
		}

		public bool IsExpired
		{
			// Example: unregistered with 0 days left gives true; 3 days left, or registered with 0
			// days, gives false.
			get { return !IsRegistered && NumberOfDaysLeftInTrial == 0; }
		}
		
		public bool CanExtendTrial
		{
			get
			{
				// Recomputed on every read, overwriting the stored value, so the result follows
				// the controller's current IsExtended answer; e.g. 0 days left and not yet
				// extended gives true.
				_canExtendTrial = !_messageCenterController.IsExtended() && NumberOfDaysLeftInTrial == 0;
				return _canExtendTrial;
			}
			set
			{
				// Compares against whatever the last read computed, and the next read replaces an
				// assigned value anyway.
				if (_canExtendTrial == value) return;
				_canExtendTrial = value;
				OnPropertyChanged("CanExtendTrial");
			}
		}

		public int CaptureCount
		{
			get { return _captureCount; }
			set
			{
				if (_captureCount == value) return;
				_captureCount = value;
				OnPropertyChanged("CaptureCount");
			}
		}

		public string FuseVideoLink
		{
			get { return _fuseVideoLink; }
			set
			{
				if (_fuseVideoLink == value) return;
				_fuseVideoLink = value;
				OnPropertyChanged("FuseVideoLink");
			}
		}
		public string OverviewLink
		{
			get { return _overviewLink; }
			set
			{
				if (_overviewLink == value) return;
				_overviewLink = value;
				OnPropertyChanged("OverviewLink");
			}
		}
		public string GoogleDriveVideoLink
		{
			get { return _googleDriveVideoLink; }
			set
			{
				if (_googleDriveVideoLink == value) return;
				_googleDriveVideoLink = value;
				OnPropertyChanged("GoogleDriveVideoLink");
			}
		}
		public string TutorialLink
		{
			get { return _TutorialLink; }
			set
			{
				if (_TutorialLink == value) return;
				_TutorialLink = value;
				OnPropertyChanged("TutorialLink");
			}
		}
		public string SurveyLink
		{
			get { return _SurveyLink; }
			set
			{
				if (_SurveyLink == value) return;
				_SurveyLink = value;
				OnPropertyChanged("SurveyLink");
			}
		}
		public string ExpiredText
		{
			get { return _expiredText; }
			set
			{
				if (_expiredText == value) return;
				_expiredText = value;
				OnPropertyChanged("ExpiredText");
			}
		}
		public RelayCommand BuyCommand
		{
			// Created on first read and reused afterwards, so bindings get the same instance; the
			// parameter is ignored.
			get { return _buyCommand ?? (_buyCommand = new RelayCommand(unused=> _messageCenterController.Buy())); }
		}

		public RelayCommand TryCommand
		{
			get { return _tryCommand ?? (_tryCommand = new RelayCommand(unused => _messageCenterController.Try())); }
		}

		public RelayCommand UnlockCommand
		{
			get { return _unlockCommand ?? (_unlockCommand = new RelayCommand(unused => _messageCenterController.Unlock())); }
		}

		public RelayCommand ExtendCommand
		{
			get { return _extendCommand ?? (_extendCommand = new RelayCommand(
				unused=>
				{
					_messageCenterController.Extend();
					// Extending changes the controller's answer, so listeners are told to re-read
					// CanExtendTrial, whose getter queries it again.
					OnPropertyChanged("CanExtendTrial");
				}));
			}
		}

		public ICommand OpenUriCommand
		{
			get
			{
				// The second delegate accepts only a well-formed absolute URI string; the first
				// hands that string to Process.Start.
				return _openUriCommand ??
					(_openUriCommand = new RelayCommand<string>(
						uri => Process.Start(uri),
						uri => Uri.IsWellFormedUriString(uri, UriKind.Absolute)));
			}
		}
	}
}
