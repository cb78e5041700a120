/*
 * Drives the shift-opening screen. DoneCommand runs OnDone, which checks the device subscription
 * and syncs station info. It then rejects general returns or exchanges under GCC tax and asks the
 * shift service to open a shift, stopping at the first step that fails. On success the current
 * shift is reloaded and the local shift, permission and serial-number tables are emptied. The
 * current ticket is then cleared, exchange-rate syncing starts and Done is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using PosSmartDevices.Resources;
using PosSmartDevices.Common;

namespace PosSmartDevices.PageModels
{
    public class OpenShiftPageViewModel : Base.ViewModelBase
    {
        private IProgressBarManager _progressBarManager;
        private Shift _currentShift;
        private ObservableCollection<ShiftOpeningCashCurrency> _openingCashList;
        /// <summary>
        /// Resolved from the UserDialogs singleton on each access.
        /// </summary>
        private IUserDialogs Dialogs => UserDialogs.Instance;
        public double LabelFontSize { get; set; }
        public string UserName { get { return CurrentUser.ToString(); } }
        public Shift CurrentShift
        {
            get => _currentShift;
            set { SetProperty(ref _currentShift, value, true); }
        }

        public ObservableCollection<ShiftOpeningCashCurrency> OpeningCashList
        {
            get => _openingCashList;
            set { SetProperty(ref _openingCashList, value); }
        }

        /// <summary>
        /// Raised once a shift has opened; the constructor attaches an empty handler, so
        /// Done.Invoke in OnDone always has a subscriber.
        /// </summary>
        public event Action Done;
        public OpenShiftPageViewModel()
        {
            CurrentShift = new Shift();
            Done += () => { };
            DoneCommand = new Command(OnDone);
            // UWP gets the medium font size and every other platform gets the large one.
            LabelFontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.LargeFontSize : ApplicationResourceDictionary.MediumFontSize;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and OpeningCashList is replaced
        /// only after the service returns the entries for the current POS card's Guid.
        /// </summary>
        public virtual async void FetchInitialCash()
        {
            OpeningCashList = new ObservableCollection<ShiftOpeningCashCurrency>(
                    await DataRepository.ShiftService.GetShiftOpeningCash(InMemoryDataRepository.CurrentPosCard.Guid));

        }



        /// <summary>
        /// Empties the local SQLite shift and operation-permission tables after a shift opens;
        /// subclasses can override it to do more.
        /// </summary>
        protected virtual void SaveCurrentShift()
        {
            SqlLiteDataRepository.ShiftService.DeleteAll();
            SqlLiteDataRepository.OperationPermissionsService.DeleteAll();
            
        }

        /// <summary>
        /// Empties the local SNCheckDuplicateService table when a new shift opens.
        /// </summary>
        private void CleanSerialNumbers()
        {
            SqlLiteDataRepository.SNCheckDuplicateService.DeleteAll();
        }

        /// <summary>
        /// Each step returns false after showing its own message or failing, and the chain returns
        /// at the first false, so OpenShift runs only when every earlier check has passed.
        /// </summary>
        private async void OnDone()
        {
            bool ret = await CheckDeviceHasValidSubscription();
            if (!ret)
                return;
            ret = await SyncStationInfo();
            if (!ret)
                return;

            if (!CheckGeneralReturnForGCCTax())
                return;
            if (!CheckGeneralExchangeForGCCTax())
                return;

            ret = await OpenShift();
            if (!ret)
                return;

            Done.Invoke();




        }

        /// <summary>
        /// When the POS card has GCC tax enabled and general returns are allowed, the user gets an
        /// error and opening stops; the next method applies the same rule to general exchanges.
        /// </summary>
        private bool CheckGeneralReturnForGCCTax()
        {
            if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable && InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralReturn)
            {
                ErrorMessageRequest(AppResources.GeneralExchangeAndReturnWithGccTaxSystem);

                return false;
            }
            else
            {
                return true;
            }
        }
        private bool CheckGeneralExchangeForGCCTax()
        {
            if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable && InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralExchage)
            {
                ErrorMessageRequest(AppResources.GeneralExchangeAndReturnWithGccTaxSystem);

                return false;
            }
            else
            {
                return true;
            }
            
        }

        /// <summary>
        /// HideProgressBar sits in finally so the bar closes whether authentication returns or
        /// throws; the device is checked with the shift-open code and a null third argument.
        /// </summary>
        private async Task<bool> CheckDeviceHasValidSubscription()
        {
            try
            {
                _progressBarManager = new ProgressBarManger();
                _progressBarManager.ShowProgressBar(AppResources.DeviceAuthenticationProgMessage);

                DevicePOS devicePOS = new DevicePOS(Constants.ShiftOpenCode, this.InMemoryDataRepository, null);
                bool isDeviceValid = await this.IsDeviceAuthenticated(devicePOS);
                return isDeviceValid;
            }
            finally
            {
                _progressBarManager.HideProgressBar();
            }
        }

        /// <summary>
        /// Every SynchronizationOptions option is turned off with DisableAllOptions before the
        /// station-info sync runs; a false result stops OnDone.
        /// </summary>
        private async Task<bool> SyncStationInfo()
        {
            SynchronizationOptions synchronizationOptions = new SynchronizationOptions();
            synchronizationOptions.DisableAllOptions();

            return await Synchronizer.SyncStationInfo(synchronizationOptions);

        }
        /// <summary>
        /// The parameters take device, user, POS card and bill type from the in-memory repository;
        /// only the note comes from CurrentShift.
        /// </summary>
        private async Task<bool> OpenShift()
        {
            OpenShiftParameters openShiftParameters = new OpenShiftParameters
            {
                OpenShiftNote = this.CurrentShift.OpenShiftNote,
            };
            try
            {
                OpenShiftStatus OpenedShiftStatus = await DataRepository.ShiftService.OpenShiftsAsync(openShiftParameters);

                // An already open shift for the same user on this device counts as success, so the
                // current shift is re-read and local state reset just as for a new one.
                if (OpenedShiftStatus == OpenShiftStatus.Success || OpenedShiftStatus == OpenShiftStatus.ShiftWithSameUserSameDevice)
                {
                    this.CurrentShift = await DataRepository.ShiftService.GetCurrentShift(openShiftParameters.PosGuid, openShiftParameters.EmployeeId);
                    SaveCurrentShift();
                    CleanSerialNumbers();
                    // Drops any ticket held from before, then starts regular exchange-rate
                    // syncing.
                    InMemoryDataRepository.CurrentTicket = null;
                    InMemoryDataRepository.StartSyncExchangeRateRegular();

                    OnPropertyChanged("OpenDate");
                    return true;
                }


                if (OpenedShiftStatus == OpenShiftStatus.ShiftWithSameUserAnotherDevice)
                    ErrorMessageRequest(AppResources.ThereOpenedShiftWithSameUserAnotherPOS);

                else if (OpenedShiftStatus == OpenShiftStatus.UserIsNotWorking)
                    ErrorMessageRequest(AppResources.YouDoNotHaveAccessPOS);

                else if (OpenedShiftStatus == OpenShiftStatus.ShiftWithAnotherUserSameDevice)
                    ErrorMessageRequest(AppResources.ThereOpenedShiftWithAnotherUserSamePOS);

                else if (OpenedShiftStatus == OpenShiftStatus.Error)
                    ErrorMessageRequest(AppResources.ErrorInOpeningShift);
                else if (OpenedShiftStatus == OpenShiftStatus.SaleBillTypeNotMatched)
                    ErrorMessageRequest(AppResources.SaleBillTypeNotMatched);
                // Listed failures show their message, and any other status returns false silently,
                // so OnDone stops without raising Done.
                return false;
            }
            catch (Exception)
            {
                // Any exception from the service calls or from the local clean-up steps shows one
                // generic service error and counts as failure.
                ErrorMessageRequest(AppResources.ErrorInOpenShiftService);
                return false;
            }



        }







    }
}
