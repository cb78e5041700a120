using System;
using System.Threading.Tasks;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using PosSmartDevices.PageModels.Base;
using System.Linq;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Represents a view model for the launch page.
    /// </summary>
    public class LaunchPageViewModel : ViewModelBase
    {
        bool showUI;
        public bool ShowUI
        {
            get { return showUI; }
            set
            {
                SetProperty(ref showUI, value);
            }
        }
        string imagePath;
        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                SetProperty(ref imagePath, value);
            }
        }
        string _password;
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value);
                // Visibility of the settings button depends on CurrentUser, which a successful
                // login sets, so the view is told to re-read it whenever the password changes.
                OnPropertyChanged(nameof(IsSettingButtonVisible));
            }
        }

        bool _isLoginButtonEnable;
        /// <summary>
        /// Gets or sets a value indicating whether login button enable
        /// </summary>
        public bool IsLoginButtonEnable
        {
            get { return _isLoginButtonEnable; }
            set
            {
                SetProperty(ref _isLoginButtonEnable, value);
            }
        }

        /// <summary>
        /// The login button and the page both start enabled and visible; OnLogin turns the button
        /// off only while a login is running.
        /// </summary>
        public LaunchPageViewModel()
        {
            LoginCommand = new Command(OnLogin);
            IsLoginButtonEnable = true;
            ShowUI = true;
        }

        /// <summary>
        /// Gets or sets the login command.
        /// </summary>
        public Command LoginCommand { get; set; }

        /// <summary>
        /// Gets or sets the settings command.
        /// </summary>
        public Command SettingCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether the settings button is visible.
        /// </summary>
        public bool IsSettingButtonVisible => CurrentUser != null && (InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.BackToConnectionSettings) || PosSmartDevices.Common.Supervisor.IsStationContainsSupervisors());

        /// <summary>
        /// Gets the name of the POS.
        /// </summary>
        public string POSName
        {
            get
            {
                return InMemoryDataRepository.CurrentPosCard?.POSNameLocale;
            }
        }

        /// <summary>
        /// Handles the login operation.
        /// </summary>
        public async void OnLogin()
        {
            // Stays null on the path back from native print, so the catch block hides the progress
            // bar only if one was actually shown.
            ProgressBarManger _progressBarManager = null;
            try
            {
                // Coming back from native print logs in again without a progress bar and without
                // touching the login button.
                if (App.IsNavigateBackFromNativePrint)
                {
                    await Login();
                }
                else
                {
                    _progressBarManager = new ProgressBarManger();
                    _progressBarManager.ShowProgressBar(AppResources.Login);
                    IsLoginButtonEnable = false;
                    await Login();
                    IsLoginButtonEnable = true;
                    _progressBarManager.HideProgressBar();
                }
            }
            catch (Exception)
            {
                IsLoginButtonEnable = true;
                if (_progressBarManager != null)
                    _progressBarManager.HideProgressBar();
            }
        }

        /// <summary>
        /// Performs the login operation.
        /// </summary>
        protected virtual async Task Login()
        {
            // An empty or whitespace password stops before any sync or lookup, so none of the
            // later steps run.
            if (string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessageRequest(AppResources.EnterPassword);
                return;
            }
            // A failed sync patch blocks login until a station info sync succeeds. If there is no
            // internet connection or the sync fails, login stops without an error message from
            // this method.
            var isThereFailedSyncPatch = SyncPatchService.IsThereFailedSyncPatch();
            if (isThereFailedSyncPatch)
                isThereFailedSyncPatch = !await SyncStationInfo();
            if (isThereFailedSyncPatch)
                return;

            if (!IsValidUserPassword())
            {
                ErrorMessageRequest(AppResources.LoginFailedMsg);
                return;
            }

            // The password is stored only for a fresh login; a re-login after native print keeps
            // the value already stored.
            if (!App.IsNavigateBackFromNativePrint)
            {
                IPropertiesDictionary _properties = InMemoryDataRepository.Properties;
                _properties.Update(Constants.CurrentLoginPassword, Password);
            }

            if (App.IsNavigateBackFromNativePrint)
            {
                // The flag is cleared before navigating so the next login goes through the full
                // online checks again.
                App.IsNavigateBackFromNativePrint = false;
                await LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus.ShiftWithSameUserSameDevice);
                return;
            }

            await LoginWithInternetConnection();
        }

        /// <summary>
        /// Performs the login operation with internet connection.
        /// </summary>
        protected virtual async Task LoginWithInternetConnection()
        {
            // Properties are held in memory before the connectivity check, so they are loaded even
            // when the method returns early for lack of internet.
            InMemoryDataRepository.KeepProprtiesInMemory();
            if (!await IsInternetConnected(false))
                return;
            App.CurrentApp.Login();
            Configuration.PlatformCultureLangCode = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).LanguageCode;

            //Set Current Shift
            InMemoryDataRepository.CurrentShift = await GetCurrentShift();

            // An open shift for this employee on another POS is rejected before the shift status
            // of this device is checked.
            var isThereOpenedShiftForThisUserOnAnotherPos = await IsThereOpenedShiftForEmployeeOnAnotherPosAsync();
            if(isThereOpenedShiftForThisUserOnAnotherPos)
            {
                ErrorMessageRequest(AppResources.ThereOpenedShiftWithSameUserAnotherPOS);
                return;
            }
            // The outcomes handled here are UserIsNotWorking, NoShift,
            // ShiftWithSameUserAnotherDevice and ShiftWithSameUserSameDevice. Any other status
            // returns with no navigation and no message.
            var result = await CheckUserOpenedShift(Configuration.DeviceId);

            if (result == OpenShiftStatus.UserIsNotWorking) //The employee is not available to work in any station
            {
                ErrorMessageRequest(AppResources.YouDoNotHaveAccessPOS);
                return;
            }
            else if (result == OpenShiftStatus.NoShift)//The station is empty, so registering a new shift
            {
                // After RegisterNewShift, result is still NoShift, so neither branch below runs.
                await RegisterNewShift(result);
            }

            if (result == OpenShiftStatus.ShiftWithSameUserAnotherDevice) //the station contains opened shift belongs to the user on another device
            {
                HandelShiftWithSameUserAnotherDevice();
                return;
            }
            else if (result == OpenShiftStatus.ShiftWithSameUserSameDevice)//the station contains opened shift belongs to the user on the same device
            {
                await LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus.ShiftWithSameUserSameDevice);
                return;
            }
        }

        /// <summary>
        /// Registers a new shift.
        /// </summary>
        /// <param name="result">The result of the shift status.</param>
        protected virtual async Task RegisterNewShift(OpenShiftStatus result)
        {
            // A new shift is not started while the POS already has an open shift; the user sees an
            // error and stays on the login page.
            var isThereOpenedShiftForAnotherUser= await IsThereOpenedShiftForPosAsync();
            if (isThereOpenedShiftForAnotherUser)
            {
                ErrorMessageRequest(AppResources.ThereOpenedShiftForAnotherUser);
                return;
            }
            await SetDeviceIsActive();
            NavigateToRootPage();
        }

        /// <summary>
        /// Performs the login operation without checking internet connection.
        /// </summary>
        protected virtual async Task LoginWithOutCheckInternetConnection()
        {
            InMemoryDataRepository.KeepProprtiesInMemory();
            App.CurrentApp.Login();
            Configuration.PlatformCultureLangCode = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).LanguageCode;

            //Set Current Shift
            InMemoryDataRepository.CurrentShift = await GetCurrentShift();
            // Every login through this path is treated as the same user on the same device, with
            // no server-side shift status check.
            await LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus.ShiftWithSameUserSameDevice);
        }

        /// <summary>
        /// Logins to the local shift with the same user and device.
        /// </summary>
        /// <param name="result">The result of the shift status.</param>
        protected virtual async Task LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus result = OpenShiftStatus.ShiftWithSameUserSameDevice)
        {
            // The return value is ignored, so navigation goes ahead even when the serial-number
            // service is unavailable.
            await GetUsedSerialNumbers();
            PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().StartSyncExchangeRateRegular();
            await SetDeviceIsActive();
            NavigateToRootPage();
        }

        private RootPage GetCurrentRootPage()
        {
            if(App.Master == null)
                return null;
            else if(App.Master != null)
                return App.Master;
            else
                return null;
        }
        /// <summary>
        /// Navigates to the root page.
        /// </summary>
        protected void NavigateToRootPage()
        {
            // An existing RootPage is reset rather than replaced. Otherwise App.Master is reused,
            // and a new RootPage is created only when that is null.
            if (Application.Current.MainPage != null && Application.Current.MainPage is RootPage)
            {
                var currentRootPage = Application.Current.MainPage as RootPage;                
                currentRootPage.ResetRootPage();
            }
            else
            {
                var rootPage = GetCurrentRootPage();
                if (rootPage != null)
                {
                    Application.Current.MainPage = rootPage;
                    rootPage.ResetRootPage();
                }
                else
                    Application.Current.MainPage = new RootPage();
            }
        }

        /// <summary>
        /// Handles the case where the shift is with the same user on another device.
        /// </summary>
        protected virtual void HandelShiftWithSameUserAnotherDevice()
        {
            ErrorMessageRequest(AppResources.AnotherOpenedShift);
        }

        /// <summary>
        /// Synchronizes the station information.
        /// </summary>
        /// <returns>True if synchronization is successful, false otherwise.</returns>
        protected async Task<bool> SyncStationInfo()
        {
            // Properties are fetched before the connectivity check, so they are loaded even when
            // the sync is skipped.
            InMemoryDataRepository.FetchProperties02();
            if (!await IsInternetConnected(false))
                return false;
            SynchronizationOptions synchronizationOptions = new SynchronizationOptions();
            return await Synchronizer.SyncStationInfo(synchronizationOptions);
        }

        /// <summary>
        /// Checks if the user password is valid.
        /// </summary>
        /// <returns>True if the password is valid, false otherwise.</returns>
        protected virtual bool IsValidUserPassword()
        {
            InMemoryDataRepository.KeepProprtiesInMemory();
            int test = 0;
            // The password is normalized to Western digits and written back to Password, which
            // raises change notifications. Input that still does not parse as an int fails,
            // including values past int range such as "99999999999".
            Password = Password.ConvertToWesternArabicNumerals();
            if (!int.TryParse(Password, out test))
                return false;
            else
                return InMemoryDataRepository.LogIn(Password);
        }

        /// <summary>
        /// Gets the current shift.
        /// </summary>
        /// <returns>The current shift.</returns>
        protected virtual async Task<Shift> GetCurrentShift()
        {
            return await PosSmartDevices.Data.DataRepository.ShiftService.GetCurrentShift(InMemoryDataRepository.CurrentPosCard.Guid, CurrentUser.Guid);
        }

        /// <summary>
        /// Inserts shift details.
        /// </summary>
        /// <param name="deviceId">The device ID.</param>
        /// <returns>True if the insertion is successful, false otherwise.</returns>
        protected virtual async Task<bool> InsertShiftDetails(string deviceId)
        {
            return await PosSmartDevices.Data.DataRepository.ShiftService.InsertShiftDetails(InMemoryDataRepository.CurrentShift.GUID, deviceId, CurrentUser.Guid);
        }       

        /// <summary>
        /// Sets the device as active.
        /// </summary>
        /// <returns>True if the device is set as active, false otherwise.</returns>
        protected async Task<bool> SetDeviceIsActive()
        {
            return await PosSmartDevices.Data.DataRepository.DeviceInfoService.SetDeviceIsActive(PosSmartDevices.Common.Configuration.DeviceId, InMemoryDataRepository.CurrentPosCard.Guid);
        }

        /// <summary>
        /// Checks if there is an opened shift for the POS.
        /// </summary>
        /// <returns>True if there is an opened shift for the POS, false otherwise.</returns>
        protected virtual async Task<bool> IsThereOpenedShiftForPosAsync()
        {
            return await PosSmartDevices.Data.DataRepository.ShiftService.IsThereOpenedShiftForPosAsync(InMemoryDataRepository.CurrentPosCard.Guid);
        }

        /// <summary>
        /// Gets the current user's local shift status.
        /// </summary>
        /// <returns>The current user's local shift status.</returns>
        protected async Task<OpenShiftStatus> GetCurrentUserLocalShiftStatus()
        {
            Shift localShift = await PosSmartDevices.Data.SqlLiteDataRepository.ShiftService.GetLocalShift();

            if (localShift == null)
                return OpenShiftStatus.NoShift;

            Shift currentUserShift = await PosSmartDevices.Data.SqlLiteDataRepository.ShiftService.GetCurrentUserShift();

            if (currentUserShift != null && currentUserShift.IsOpenedShift && currentUserShift.StationGUID == PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid)
                return OpenShiftStatus.ShiftWithSameUserSameDevice;

            else if (currentUserShift != null && localShift.IsOpenedShift && localShift.StationGUID != PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid)
                return OpenShiftStatus.ShiftWithSameUserAnotherDevice;

            else if(currentUserShift == null && localShift.IsOpenedShift && localShift.StationGUID == PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid)
                return OpenShiftStatus.ShiftWithAnotherUserSameDevice;

            return OpenShiftStatus.NoShift;
        }

        /// <summary>
        /// Checks the user's opened shift status.
        /// </summary>
        /// <param name="deviceId">The device ID.</param>
        /// <returns>The user's opened shift status.</returns>
        protected virtual async Task<OpenShiftStatus> CheckUserOpenedShift(string deviceId)
        {
            return await PosSmartDevices.Data.DataRepository.ShiftService.CheckUserOpenedShift(deviceId, CurrentUser.Guid);
        }

        /// <summary>
        /// Checks if there is an opened shift for the employee on another POS.
        /// </summary>
        /// <returns>True if there is an opened shift for the employee on another POS, false otherwise.</returns>
        protected virtual async Task<bool> IsThereOpenedShiftForEmployeeOnAnotherPosAsync()
        {
            return await PosSmartDevices.Data.DataRepository.ShiftService.IsThereOpenedShiftForEmployeeOnAnotherPosAsync(InMemoryDataRepository.CurrentPosCard.Guid);
        }

        /// <summary>
        /// Handles the settings button click event.
        /// </summary>
        public void OnSettingsClicked()
        {
            if (!InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.BackToConnectionSettings))
            {
                // Guid.Empty and 0 are passed as they stand. The result comes back through
                // OnSupervisorApprovalDone, not as a return value.
                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorApprovalDone, new EmployeePermissionType[] { EmployeePermissionType.BackToConnectionSettings });
            }
            else
                OpenConnectionSettingsPage();
        }

        private void OnSupervisorApprovalDone(System.Collections.Generic.Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // The indexer throws KeyNotFoundException when the dictionary is non-empty but lacks
            // BackToConnectionSettings.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[EmployeePermissionType.BackToConnectionSettings])
            {
                ErrorMessageRequest(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
            }
            else
                OpenConnectionSettingsPage();
        }

        private void OpenConnectionSettingsPage()
        {
            // This replaces MainPage entirely, so the login page is not left on a back stack.
            Application.Current.MainPage = new NavigationPage(new ConnectionSettings(null));
        }

        /// <summary>
        /// Gets used serial numbers from the server and stores them in the local database.
        /// </summary>
        /// <returns>True if the operation is successful, false otherwise.</returns>
        protected async Task<bool> GetUsedSerialNumbers()
        {
            bool result = true;
            // Serial numbers are refreshed only for an open current shift when local items with
            // serial numbers exist; otherwise this returns true.
            if (InMemoryDataRepository.CurrentShift != null && !InMemoryDataRepository.CurrentShift.CloseDate.HasValue
                && PosSmartDevices.Data.SqlLiteDataRepository.MaterialsService.HasSerialNumberItems())
            {
                // An unavailable service only sets result to false; the fetch below still runs.
                if (!await IsServiceAvailable(false))
                    result = false;
                var usedSerialNumbers = await CheckSerialNumbersService.GetUsedSerialNumbersInShift(InMemoryDataRepository.CurrentShift.GUID);
                // An empty or null reply keeps the existing local duplicate-check data. Otherwise
                // that data is fully replaced.
                if (usedSerialNumbers != null && usedSerialNumbers.Count > 0)
                {
                    SNCheckDuplicateService.DeleteAll();
                    SNCheckDuplicateService.Insert(usedSerialNumbers);
                }
            }
            return result;
        }
    }
}
