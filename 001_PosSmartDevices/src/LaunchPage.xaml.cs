/*
 * Login screen. Its constructor ends any session, sizes the controls, loads POS card and
 * return-coupon settings, and builds the view model through Factory. When
 * App.IsNavigateBackFromNativePrint is set, it fills in the stored password, hides the UI and logs
 * in straight away. Otherwise it shows the background image. View-model events are routed to the
 * page's alert helpers. They are detached in OnDisappearing and reattached in OnAppearing,
 * together with the back-arrow tap gesture.
 */
using FFImageLoading.Transformations;
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Utilities;
using Xamarin.Forms;


namespace PosSmartDevices
{
	public partial class LaunchPage : PosSmartDevices.Pages.Base.ContentPageBase
	{
		public LaunchPageViewModel ViewModel { get; set; }
		/// <summary>
		/// Last size seen on Android. Both start at 0, so the constructor's sizing yields zero
		/// sizes until OnSizeAllocated supplies real dimensions.
		/// </summary>
		private double _width, _height;
		/// <summary>
		/// Size changes of 2 units or less are ignored. For example, a width change from 1080 to
		/// 1081 does not resize anything.
		/// </summary>
		private double epsilon = 2;

		public LaunchPage()
		{
			InitializeComponent();
            // Stops the auto-lock timer each time this login page is created.
            App.CurrentApp.LogOff();
			CalculateImageSize();
			var posCardRepo = InMemoryDataRepository.GetInMemoryDataRepository();
            posCardRepo.FetchPosCard();
			posCardRepo.FetchReturnCouponSettings();
			// BindingContext and ViewModel hold the same instance, so bindings and code-behind act
			// on one view model.
			BindingContext = ViewModel = Factory.CreateViewModel<LaunchPageViewModel, SqlLiteLaunchPageViewModel, PageModels.MixModeViewModels.MixModeLaunchPageViewModel>();
			ViewModel.NoInternetConnectionEvent += OnNoInternetConnectionEventHandler;
			ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
			ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
			// Focuses the password entry on every appearance.
			Appearing += (sender, e) =>
			{
				passwordEntry.Focus();
			};
			// Auto-login after native printing: the saved login password is reused and the UI is
			// hidden while OnLogin runs.
			if (App.IsNavigateBackFromNativePrint)
			{
				posCardRepo.FetchProperties();
                ViewModel.Password = posCardRepo.Properties.CurrentLoginPassword;
                ViewModel.ShowUI = false;
                ViewModel.ImagePath = null;
				ViewModel.OnLogin();
			}
			else
			{
                ViewModel.ImagePath = "PosBackground.png";
            }
		}

		private void CalculateImageSize()
		{
			// The factor is used only in the Android branch, where it is always 3.6. For example,
			// width 1080 and height 1920 give posplus 300 by 1010.
			var factor = Device.RuntimePlatform == "iOS" ? 2.8 : 3.6;
			if (Device.RuntimePlatform == "Android")
			{
				posplus.WidthRequest = (int)(_width / factor);
				posplus.HeightRequest = (int)(_height / 1.9);
				passwordEntry.WidthRequest = (int)(_width / factor);
				loginButton.WidthRequest = (int)(_width / factor);
			}
			else
			{
				// Other platforms use fixed sizes regardless of the screen.
				posplus.WidthRequest = 341;
				posplus.HeightRequest = 341;
				passwordEntry.WidthRequest = 310 ;
				loginButton.WidthRequest = 320;
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (Device.RuntimePlatform == "Android")
			{
				// A rotation from 1080 to 1920 wide passes this check and recomputes the sizes.
				if (Math.Abs(_width - width) > epsilon || Math.Abs(_height - height) > epsilon)
				{
					_width = width;
					_height = height;
					// App.ScreenWidth and App.ScreenHeight are updated only on Android.
					App.ScreenHeight = (int)height;
					App.ScreenWidth = (int)width;
					CalculateImageSize();
				}
			}
		}

		private void OnNoInternetConnectionEventHandler()
		{
			ShowNoInternetConnectionAlert();
		}

		private void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
		{
			AcceptCancelCallBack(messageArgs);
		}

		private void ErrorMessageEventHandler(string message)
		{
			ShowErrorMessage(message);
		}

		private void PasswordEntry_Completed(object sender, EventArgs e)
		{
			ViewModel.OnLogin();
		}

		private void OnBackClicked(object sender, EventArgs e)
		{
			ViewModel.OnSettingsClicked();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Detached so the view model no longer calls into this page while it is hidden.
			ViewModel.NoInternetConnectionEvent -= OnNoInternetConnectionEventHandler;
			ViewModel.AcceptCancelMessageEvent -= AcceptCancelMessageEventHandler;
			ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
			// The tap handler is removed only when the first recognizer is a TapGestureRecognizer.
			// Clearing the collection lets OnAppearing add a fresh one.
			if (BackArrowImage.GestureRecognizers != null && BackArrowImage.GestureRecognizers.Count > 0 && BackArrowImage.GestureRecognizers[0] != null &&
				   (BackArrowImage.GestureRecognizers[0] is Xamarin.Forms.TapGestureRecognizer))
			{
				(BackArrowImage.GestureRecognizers[0] as Xamarin.Forms.TapGestureRecognizer).Tapped -= OnBackClicked;
				BackArrowImage.GestureRecognizers.Clear();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Removing before adding keeps exactly one subscription per event, including the first
			// appearance, when the constructor has already subscribed. Removing an absent handler
			// does nothing.
			ViewModel.NoInternetConnectionEvent -= OnNoInternetConnectionEventHandler;
			ViewModel.AcceptCancelMessageEvent -= AcceptCancelMessageEventHandler;
			ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
			ViewModel.NoInternetConnectionEvent += OnNoInternetConnectionEventHandler;
			ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
			ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
			// Added only when empty: on the first appearance, or after OnDisappearing has cleared
			// it.
			if (BackArrowImage.GestureRecognizers.Count == 0)
			{
				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += OnBackClicked;
				BackArrowImage.GestureRecognizers.Add(tap);
			}
			var rootpage = Application.Current.MainPage;
			if (rootpage == null) return;
			// Disables the swipe gesture only when the main page is a RootPage. Any other main
			// page is left unchanged.
			var _rootpage = Application.Current.MainPage as RootPage;
			if (_rootpage != null)
				_rootpage.IsGestureEnabled = false;


		}
	}
}
