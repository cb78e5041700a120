/*
 * Backs the connection settings screen: it holds the device id, server address, port and
 * connection type, and SetConfiguration copies them into the shared Common.Configuration before
 * each network step. The Done command first asks for confirmation when material images are to be
 * synced or the current ticket has items. OnDoneClicked then validates the fields, registers the
 * device unless IsInternalSync is set, fetches POS card data, reloads the in-memory lookup
 * services and raises Done. LoadData separately fetches the POS stations for CurrentDeviceInfo.
 * While either runs, IsDoneEnabled and IsRefreshImageEnable are false, so the buttons cannot be
 * pressed again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PosSmartDevices.Common;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Data;
using PosSmartDevices.Controls;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using PosSmartDevices.Models;
using PosSmartDevices.MarkupExtensions;
using Xamarin.Forms;
using System.Linq;
using PosSmartDevices.PageModels.Base;


namespace PosSmartDevices.PageModels
{
    public class ConnectionSettingsPageModel : ViewModelBase, Extenstions.ITapLock
    {
        IProgressBarManager _progressBarManager;
        /// <summary>
        /// Starts with an empty handler, so Done() can be raised without a null check even when no
        /// page has subscribed.
        /// </summary>
        public event Action Done = () => { };

        private DeviceInfo _CurrentDeviceInfo;
        /// <summary>
        /// Starts true and is cleared while LoadData or OnDoneClicked runs; RefreshImage picks its
        /// icon from this flag.
        /// </summary>
        private bool _isRefreshImageEnable = true;
        List<PosCard> posStationData;

        private string _deviceId;

        private string _connectionType;

        private string _serverIP;

        private string _port;

        private bool _isDoneEnabled = true;

        /// <summary>
        /// Seeds the entry fields from the values kept in InMemoryDataRepository and writes them to
        /// Common.Configuration at once, so the shared configuration matches the screen before any
        /// command runs. Synchronization defaults to syncing everything.
        /// </summary>
        public ConnectionSettingsPageModel()
        {
            DoneCommand = new Command(OnSynchronizationCliked);
            LabelFontSize = ApplicationResourceDictionary.SmallFontSize;
            EntryFontSize = ApplicationResourceDictionary.SmallFontSize;

            DeviceId = InMemoryDataRepository.DeviceId;
            ServerIP = InMemoryDataRepository.ServerIP;
            Port = InMemoryDataRepository.Port;
            ConnectionType = InMemoryDataRepository.ConnectionType;

            SetConfiguration();

            SynchronizationOptions = new SynchronizationOptions() { SyncAll = true };

            _progressBarManager = new ProgressBarManger();
        }

        /// <summary>
        /// Switches between the normal and the disabled refresh icon; it has no backing field of
        /// its own, so the IsRefreshImageEnable setter raises its change notification.
        /// </summary>
        public ImageSource RefreshImage => IsRefreshImageEnable ? ImageResourceExtension.GetImageSource("refresh30.png") : ImageResourceExtension.GetImageSource("refreshDisabled30.png");

        public bool IsRefreshImageEnable
        {
            get { return _isRefreshImageEnable; }
            set
            {
                SetProperty(ref _isRefreshImageEnable, value);
                // RefreshImage is computed from this flag, so without this extra notification the
                // binding would keep showing the old icon.
                OnPropertyChanged(nameof(RefreshImage));
            }
        }

        public bool IsInternalSync { get; set; }
        public DeviceInfo CurrentDeviceInfo
        {
            get { return _CurrentDeviceInfo; }
            set { SetProperty(ref _CurrentDeviceInfo, value); }
        }

        public List<PosCard> POSStationData
        {
            get { return posStationData; }
            set
            {
                SetProperty(ref posStationData, value);
            }
        }

        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                SetProperty(ref _deviceId, value);
            }
        }

        public string ConnectionType
        {
            get { return _connectionType; }
            set
            {
                SetProperty(ref _connectionType, value);
            }
        }

        public string ServerIP
        {
            get { return _serverIP; }
            set
            {
                SetProperty(ref _serverIP, value);
            }
        }

        public string Port
        {
            get { return _port; }
            set
            {
                SetProperty(ref _port, value);
            }
        }

        public double LabelFontSize { get; set; }

        public double EntryFontSize { get; set; }

        public bool IsDoneEnabled
        {
            get { return _isDoneEnabled; }
            set { SetProperty(ref _isDoneEnabled, value); }
        }

        public SynchronizationOptions SynchronizationOptions { get; set; }

        IUserDialogs Dialogs => Acr.UserDialogs.UserDialogs.Instance;

        public Extenstions.TapLockVars TapLockVars { get; set; }

        /// <summary>
        /// Fails when any of the four connection fields is null, empty or whitespace, showing the
        /// invalid-sync message. Only after that does it check internet connectivity; a device
        /// without a connection returns false without the field message. Derived page models can
        /// override it.
        /// </summary>
        protected virtual async Task<bool> IsValid()
        {
            if (string.IsNullOrWhiteSpace(DeviceId)
                || string.IsNullOrWhiteSpace(ServerIP)
                || string.IsNullOrWhiteSpace(Port)
                || string.IsNullOrWhiteSpace(ConnectionType))
            {
                ErrorMessageRequest(AppResources.InvalidSyncInfo);
                return false;
            }
            if (!await IsInternetConnected(false))
                return false;

            return true;
        }

        /// <summary>
        /// Falls back to the generic invalid-sync text when the message passed is null or empty.
        /// </summary>
        protected virtual void ShowInvalidSyncMsg(string errorMessage = null)
        {
            if (string.IsNullOrEmpty(errorMessage))
                ErrorMessageRequest(AppResources.InvalidSyncInfo);
            else
                ErrorMessageRequest(errorMessage);
        }

        /// <summary>
        /// Bound to DoneCommand. Either warning asks for confirmation and runs OnDoneClicked only
        /// on Ok; Cancel passes no callback, so nothing happens. Material images take precedence:
        /// when both conditions hold, only the image warning is shown.
        /// </summary>
        public void OnSynchronizationCliked()
        {
            if (SynchronizationOptions.IsMaterialImageChecked)
            {
                string message = AppResources.SynchronizationMaterialImageCheckedWarningMsg;

                AcceptCancelMessageRequest(message, () =>
                {
                    OnDoneClicked();
                }, AppResources.Ok, AppResources.Cancel, AppResources.Warning, true, null);
            }
            else if (InMemoryDataRepository.CurrentTicket != null && InMemoryDataRepository.CurrentTicket.TicketItems.Count > 0)
            {
                string message = AppResources.SynchronizationOrderTicket;

                AcceptCancelMessageRequest(message, () =>
                {
                    OnDoneClicked();
                }, AppResources.Ok, AppResources.Cancel, AppResources.Warning, true, null);
            }
            else
                OnDoneClicked();
        }

        /// <summary>
        /// Fetches the POS stations for CurrentDeviceInfo and stores them in POSStationData,
        /// returning true only for a non-empty list. A null or empty list and any exception both
        /// end in the same load error and false. Buttons are disabled for the duration and
        /// re-enabled on every path, including when no connection is available.
        /// </summary>
        public async Task<bool> LoadData()
        {
            var result = false;
            bool isVisible = false;

            IsDoneEnabled = false; IsRefreshImageEnable = false;
            // Refreshes the shared configuration so the request uses the values currently typed
            // into the screen.
            SetConfiguration();
            if (!await IsConnectionAvailable(true, false))
            {
                IsDoneEnabled = true; IsRefreshImageEnable = true;
                return result;
            }

            try
            {
                _progressBarManager.ShowProgressBar(AppResources.DeviceRegistrationLoadDataProgMessage);
                isVisible = true;

                List<PosCard> response = await DataRepository.DeviceInfoService.GetPOSList(CurrentDeviceInfo);
                if (response != null && response.Count > 0)
                {
                    POSStationData = response;
                    result = true;
                }
                else
                    ErrorMessageRequest(AppResources.DeviceRegistrationLoadPOSStationDataError);
            }
            catch (Exception)
            {
                ErrorMessageRequest(AppResources.DeviceRegistrationLoadPOSStationDataError);
            }
            finally
            {
                // The progress bar is hidden only if it was shown; the block that follows runs
                // either way and re-enables both buttons.
                if (isVisible) _progressBarManager.HideProgressBar();
                {
                    IsDoneEnabled = true; IsRefreshImageEnable = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Registers CurrentDeviceInfo with the server and, on success, also stores it through the
        /// DeviceInfoService reached via the static import of SqlLiteDataRepository. It stops
        /// before any request when there is no internet or when isValidPOSRegistration rejects the
        /// device. The server's ErrorNo selects the message: the device limit and an open shift
        /// each have their own text, and any other code gets the generic one.
        /// </summary>
        async Task<bool> RegisterDevice()
        {
            var result = false;
            bool isVisible = false;
            result = base.HasInternetConnection;
            if (!result)
            {
                ShowInternetUnavailableAlert();
                return result;
            }
            SetConfiguration();
            result = isValidPOSRegistration();

            if (!result)
            {
                ErrorMessageRequest(AppResources.ErrorMessageRegisterDevicePOSInvalid);
                return result;
            }

            try
            {
                _progressBarManager.ShowProgressBar(AppResources.DeviceRegistrationLoadDataProgMessage);
                isVisible = true;
                // Stamped just before the call, so the registered record carries the time of this
                // attempt.
                CurrentDeviceInfo.LastConnectedOn = DateTime.Now;
                var response = await DataRepository.DeviceInfoService.DeviceRegister(CurrentDeviceInfo);
                // response.Data is the success flag and also becomes the method's result.
                result = response.Data;
                if (!response.Data)
                    switch (response.ErrorNo)
                    {
                        case (int)DeviceRegisterErrorNo.MaxDeviceCountReached:
                            ErrorMessageRequest(AppResources.DevicePOSRegisterMaxDeviceMsgError);
                            break;

                        case (int)DeviceRegisterErrorNo.OpenShiftExist:
                            ErrorMessageRequest(AppResources.DevicePOSRegisterOpenShiftMsgError);
                            break;

                        default:
                            ErrorMessageRequest(AppResources.DevicePOSRegisterMsgError);
                            break;
                    }
                else
                    await DeviceInfoService.InsertOrReplace(CurrentDeviceInfo);
            }
            catch (Exception)
            {
                ErrorMessageRequest(AppResources.DevicePOSRegisterMsgError);
            }
            finally
            {
                if (isVisible)
                    _progressBarManager.HideProgressBar();
            }
            return result;
        }

        /// <summary>
        /// An online-mode device is always accepted; an offline one only when it has no open
        /// shifts. For example, OpenShiftCount 2 in offline mode returns false.
        /// </summary>
        private bool isValidPOSRegistration()
        {
            bool valid = false;
            if (CurrentDeviceInfo.OnlineMode)
                valid = true;
            else if (!CurrentDeviceInfo.OnlineMode && CurrentDeviceInfo.OpenShiftCount == 0)
                valid = true;

            return valid;
        }

        /// <summary>
        /// Runs the full synchronization. Without a device or with an empty station Guid it returns
        /// without any message. Returns inside the try block still pass through finally, so the
        /// buttons are always re-enabled and the MaterialView cleanup still applies.
        /// </summary>
        private async void OnDoneClicked()
        {
            if (CurrentDeviceInfo == null || CurrentDeviceInfo.PosStationGuid == Guid.Empty)
                return;
            // Remembered so that finally can tell whether synchronization switched the device to a
            // different POS card.
            Guid PrevioustPosCardGuid = Guid.Empty;
            if (InMemoryDataRepository.CurrentPosCard != null)
                PrevioustPosCardGuid = InMemoryDataRepository.CurrentPosCard.Guid;

            IsRefreshImageEnable = false; IsDoneEnabled = false;
            SetConfiguration();
            IList<PosEmployee> users = UsersService.GetPosUsers();
            //Only allow one sync run to run at a time.
            try
            {
                // When the lock is not obtained, the body is skipped and only the finally block
                // runs.
                if (this.AcquireTapLock(2))
                {
                    if (!await IsValid())
                        return;

                    // Internal syncs skip registration and go straight to fetching data.
                    if (!IsInternalSync)
                    {

                        var isRegistered = await RegisterDevice();
                        if (!isRegistered)
                            return;
                    }
                    //Let Register Device to respond
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    // Uses the values SetConfiguration just wrote to Common.Configuration, not the
                    // page's own properties.
                    bool isSuccess = await InMemoryDataRepository.FetchPosCardInfo(Common.Configuration.DeviceId,
                      Common.Configuration.ServerName, Common.Configuration.Port, SynchronizationOptions);
                    if (isSuccess)
                    {
                        if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                            ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Success, AppResources.DataSynchronizationMsgTitel,
                                AppResources.DataSynchronizationMsgSucess, TimeSpan.FromSeconds(2));

                        // The ticket is discarded further down, so its serial numbers are deleted
                        // through SNCheckDuplicateService first.
                        if (InMemoryDataRepository.CurrentTicket != null)
                            SNCheckDuplicateService.DeleteTicketSerialNumbers(InMemoryDataRepository.CurrentTicket);

                        //  Initialize memory for lookups : Materials, CrossSales,..
                        MaterialsService.Initialize();
                        MaterialBarcodesService.Initialize();
                        CrossSaleMaterialService.Initialize();
                        UpSaleMaterialService.Initialize();
                        CurrenciesService.Initialize();
                        BankCardsService.Initialize();
                        CollectiveGroupsService.Initialize();

                        // The special-offer toast is skipped only on UWP, while the success toast
                        // above appears only on Android and iOS.
                        if (InMemoryDataRepository.SpecialOfferAdded && !Device.RuntimePlatform.Equals("UWP"))
                        {
                            ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Info,
                                AppResources.DataSynchronizationNewSpecialOfferMsgTitle, AppResources.DataSynchronizationNewSpecialOfferMsgSuccess,
                                TimeSpan.FromSeconds(2));
                        }

                        //Start a new ticket for the current user after sync.
                        InMemoryDataRepository.CurrentTicket = null;
                        InMemoryDataRepository.ExchangeTransaction = null;

                        // Raised only after a successful fetch; a failed fetch leaves the ticket
                        // and lookups untouched and shows no message here.
                        Done();
                    }

                    // For a normal sync, once InMemoryDataRepository reports that the data sync is
                    // complete, an offline device is marked active for the current POS card and
                    // the app restarts from LaunchPage.
                    if (!IsInternalSync)
                    {
                        if (InMemoryDataRepository.CurrentDeviceInfo == null)
                            InMemoryDataRepository.GetCurrentDeviceInfo();

                        if (InMemoryDataRepository.CurrentDeviceInfo.IsDataSyncCompleted)
                        {
                            if (!CurrentDeviceInfo.OnlineMode)
                                await DataRepository.DeviceInfoService.SetDeviceIsActive(CurrentDeviceInfo.DeviceIdentifier, InMemoryDataRepository.CurrentPosCard.Guid);

                            Application.Current.MainPage = new LaunchPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, registration, fetching or navigation is shown as
                // its raw message.
                ErrorMessageRequest(ex.Message);
            }
            finally
            {

                // When synchronization replaced a known POS card with a different one, the first
                // MaterialView on the navigation stack is removed. Each navigation object is
                // null-checked first.
                if (!PrevioustPosCardGuid.IsNullOrEmpty() &&
                    InMemoryDataRepository.CurrentPosCard != null &&
                    PrevioustPosCardGuid != InMemoryDataRepository.CurrentPosCard.Guid)
                {
                    if (App.Navigator != null &&
                        App.Navigator.Navigation != null &&
                        App.Navigator.Navigation.NavigationStack != null)
                    {
                        var temp = App.Navigator.Navigation.NavigationStack.FirstOrDefault(p => p is Pages.MaterialView);
                        if (temp != null)
                            App.Navigator.Navigation.RemovePage(temp);
                    }
                }


                IsDoneEnabled = true; IsRefreshImageEnable = true;
            }
        }

        /// <summary>
        /// Copies the four entry values into the static Common.Configuration and sets the language
        /// code through PlatformCulture from the current UI culture's two-letter ISO name, for
        /// example "de" for a German UI.
        /// </summary>
        private void SetConfiguration()
        {
            Common.Configuration.DeviceId = DeviceId;
            Common.Configuration.ServerName = ServerIP;
            Common.Configuration.ServiceConnectionType = ConnectionType;
            Common.Configuration.Port = Port;
            Common.Configuration.PlatformCultureLangCode = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).LanguageCode;
            
        }
    }
}
