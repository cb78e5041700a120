/*
 * Lets the user pick a POS station for the current device and, once the view model signals that
 * sync is done, chooses which page replaces this one. The constructor takes device info from the
 * caller or from the in-memory repository, builds the view, then Initialize creates the view
 * model, hands it that device info and subscribes to its events. Each time the page appears it
 * re-subscribes the error and done handlers, attaches a tap recognizer to the refresh control, and
 * loads the station list, and OnDisappearing removes them again. Picking a station in the combo
 * box copies that station's fields onto the view model's device info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixedModeViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Plugin.Toasts;

namespace PosSmartDevices.Pages
{
	public partial class ConnectionSettings : ContentPageBase
	{
	    /// <summary>
	    /// Set in the constructor before Initialize runs, because Initialize passes it to the view
	    /// model.
	    /// </summary>
	    private DeviceInfo currentDeviceInfo = null;
        
		public ConnectionSettingsPageModel ViewModel { get; set; }
	    public ConnectionSettings(DeviceInfo deviceInfo = null)
	    {
	        // With no argument, the repository's device info is initialised and then read, so the
	        // field can still be null here, a case OnSyncDone also checks for.
	        if (deviceInfo != null)
	            currentDeviceInfo = deviceInfo;
	        else
	        {
	            InMemoryDataRepository.GetInMemoryDataRepository().InitDeviceInfo();
	            currentDeviceInfo = InMemoryDataRepository.GetInMemoryDataRepository().CurrentDeviceInfo;
            }	            

            InitializeComponent();

            // Only UWP and Android get extra padding: UWP 40 left and 80 top, Android 40 top, any
            // other platform none.
            if (Device.RuntimePlatform == "UWP")
                ConnectonSettingsWindow.Padding = new Thickness(40, 80, 0, 0);
            else if (Device.RuntimePlatform == "Android")
                ConnectonSettingsWindow.Padding = new Thickness(0, 40, 0, 0);

            // Initialize reads currentDeviceInfo, so it must run after the field is assigned
            // above.
            Initialize ();
		}

	    public void Initialize()
	    {
            // The page's BindingContext and its ViewModel property hold the same instance, so XAML
            // bindings and code-behind share its state.
            BindingContext = ViewModel = Factory.CreateViewModel<ConnectionSettingsPageModel, SqlLiteConnectionSettingsPageModel, MixModeConnectionSettingsPageModel>();

            // Done and ErrorMessageEvent are also removed and re-added in OnAppearing and removed
            // in OnDisappearing, while the no-internet and accept/cancel handlers stay attached
            // for the life of the page.
            ViewModel.Done += OnSyncDone;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            ViewModel.AcceptCancelMessageEvent += AcceptCancelMessageEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
	        ViewModel.CurrentDeviceInfo = currentDeviceInfo;
            ViewModel.IsInternalSync = false;
            
            // Runs on every Appearing, so the warning toast is shown for 10 seconds each time the
            // page comes back into view.
            Appearing += (sender, e) =>
            {
                ToastNotification.ShowToast(ToastNotificationType.Warning, AppResources.UpdateDataMsgTitle, AppResources.UpdatDataMsg, TimeSpan.FromSeconds(10));
            };
        }
        
        /// <summary>
        /// Picks the next main page from the repository state after a sync. With no device info it
        /// goes to registration; until sync is complete it rebuilds this page; then it goes to
        /// the launch page.
        /// </summary>
        private void OnSyncDone()
	    {
	        var repo = InMemoryDataRepository.GetInMemoryDataRepository();
	        // A missing device info gets one reload attempt before the null check below decides on
	        // registration.
	        if (repo.CurrentDeviceInfo == null)
	            repo.InitDeviceInfo();

	        if (repo.CurrentDeviceInfo == null)
	            Application.Current.MainPage = new DeviceRegistration();
            else if (!repo.CurrentDeviceInfo.IsDataSyncCompleted)
                Application.Current.MainPage = new ConnectionSettings();
            else
                Application.Current.MainPage = new LaunchPage();
	    }

	    private void NoInternetConnectionEventHandler()
	    {
	        ShowNoInternetConnectionAlert();
	    }

	    private void ErrorMessageEventHandler(string message)
	    {
	        ShowErrorMessage(message);
	    }

	    protected void OnCloseClicked(object sender, EventArgs e)
	    {
	        var usersData = SqlLiteDataRepository.UsersService.GetPosUsers();
	        // With no POS users stored the app is closed through the platform service instead of
	        // opening the launch page.
	        if (usersData.Count == 0)
	        {
	            var closeApplication = DependencyService.Get<ICloseApplication>();
	            // If no platform implementation is resolved, the click does nothing.
	            if (closeApplication == null)
	                return;
	            closeApplication.Close();
	            return;
	        }

            Application.Current.MainPage = new NavigationPage(new LaunchPage());
	    }

        protected override async void OnAppearing()
        {
            // Removing before adding keeps the page from subscribing a second time, whether
            // Initialize already subscribed or the page appears again.
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.Done -= OnSyncDone;
            ViewModel.Done += OnSyncDone;
            // The recognizer is added only when the collection is empty; OnDisappearing clears it,
            // so each appearance attaches a fresh one.
            if (refreshPOSStationList.GestureRecognizers != null && refreshPOSStationList.GestureRecognizers.Count == 0)
            {
                var refreshTap = new TapGestureRecognizer();
                refreshTap.Tapped += OnRefreshPOSStationList;
                refreshPOSStationList.GestureRecognizers.Add(refreshTap);
            }
            bool result = await LoadPOSStationList();
        }

        private async void OnRefreshPOSStationList(object arg1, EventArgs arg2)
        {
           
            // Taps are ignored while the view model's IsRefreshImageEnable is false.
            if (ViewModel.IsRefreshImageEnable)
            {
                bool result= await LoadPOSStationList();
            }
           
        }

        private async Task<bool> LoadPOSStationList()
        {
            bool result = await ViewModel.LoadData();
            try
            {
                // The combo box gets a new source only when LoadData reports success; otherwise it
                // keeps whatever source it had.
                if (result)
                {
                    posStationComboBox.DataSource = ViewModel.POSStationData;
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
            }
            
            // Kept in a separate try so that a failure while setting the source does not stop the
            // visibility logic below.
            try
            {
               
                DeviceInfo deviceInfo = ViewModel.CurrentDeviceInfo;
                List<PosCard> posData = ViewModel.POSStationData;
                // Checks for a loaded station whose Guid equals the device's PosStationGuid; Find
                // then returns the first such station.
                if (result && deviceInfo != null && posData != null && posData.Count(m => m.Guid == deviceInfo.PosStationGuid) > 0)
                {
                    var selectedItem = posData.Find(m => m.Guid == deviceInfo.PosStationGuid);
                    // An offline station with open shifts on this device locks the choice: combo
                    // and refresh are hidden and the station name is shown as text. Example:
                    // OnlineMode false and OpenShiftSameDeviceCount 2 shows the label; OnlineMode
                    // true with the same count shows the combo with that station selected.
                    if (!selectedItem.OnlineMode && selectedItem.OpenShiftSameDeviceCount > 0)
                    {
                        posStationComboBox.IsVisible = false;
                        refreshPOSStationList.IsVisible = false;
                        posStationName.IsVisible = true;
                        posStationName.Text = selectedItem.POSNameLocale;
                        posStationName.VerticalTextAlignment = TextAlignment.Center;
                    }
                    else
                    {
                        posStationComboBox.SelectedItem = selectedItem;
                        posStationComboBox.IsVisible = true;
                        refreshPOSStationList.IsVisible = true;
                        posStationName.IsVisible = false;
                        posStationName.Text = string.Empty;
                    }
                }
                else
                {
                    // When loading failed or no station matches, the combo box stays selectable
                    // and the name label is hidden and cleared.
                    posStationComboBox.IsVisible = true;
                    refreshPOSStationList.IsVisible = true;
                    posStationName.IsVisible = false;
                    posStationName.Text = string.Empty;
                }
            }
            catch(Exception ex)
            {
                var msg = ex.Message;
            }
            // Returns LoadData's result whatever happened while updating the controls.
            return result;
        }

        private void OnPOSStationChangeHandler(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // Null arguments and values that are not a PosCard leave the device info untouched.
            if(e != null && e.Value != null)
            {
                var value = e.Value;
                if(value is PosCard)
                {
                    PosCard selectedItem = (PosCard)value;
                    DeviceInfo deviceInfo = ViewModel.CurrentDeviceInfo;
                    List<PosCard> posData = ViewModel.POSStationData;
                    // The PosStationGuid written here is what LoadPOSStationList matches on the
                    // next load to reselect or lock this station.
                    deviceInfo.PosStationGuid = selectedItem.Guid;
                    deviceInfo.PosStationName = selectedItem.Name;
                    deviceInfo.PosStationLatinName = selectedItem.LatinName;
                    deviceInfo.OnlineMode = selectedItem.OnlineMode;
                    deviceInfo.OpenShiftCount = selectedItem.OpenShiftCount;
                    deviceInfo.OpenShiftSameDeviceCount = selectedItem.OpenShiftSameDeviceCount;
                }
            }
        }

        private void AcceptCancelMessageEventHandler(MessagingCenterArgs messageArgs)
        {
            AcceptCancelCallBack(messageArgs);
        }

        /// <summary>
        /// Detaches the same two handlers that OnDisappearing removes.
        /// </summary>
        ~ConnectionSettings()
		{
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.Done -= OnSyncDone;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Only the two handlers that OnAppearing re-adds are removed here.
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.Done -= OnSyncDone;
            // Only the first recognizer is checked; if it is a TapGestureRecognizer its handler is
            // detached and the whole collection cleared, so OnAppearing's empty check holds next
            // time.
            if (refreshPOSStationList.GestureRecognizers != null && refreshPOSStationList.GestureRecognizers.Count > 0 && refreshPOSStationList.GestureRecognizers[0] != null)
                if (refreshPOSStationList.GestureRecognizers[0] is TapGestureRecognizer)
                {
                    (refreshPOSStationList.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnRefreshPOSStationList;
                    refreshPOSStationList.GestureRecognizers.Clear();
                }
        }
	}
}
