/*
 * Drives the close-shift screen: it holds per-currency cash figures, builds comparison texts for
 * the counted, expected and withdrawn cash, and lets a supervisor unlock money transfer when the
 * user lacks that permission. LoadExpectedCash must fill CurrencyItemsList before OnDone runs,
 * because OnDone and HandelCloseShift both enumerate it. OnDone either opens the receipt-number
 * popup or calls CloseShift directly. HandelCloseShift runs device authentication, an internet
 * check, TransferData and the service call, and turns each result code into a message. A
 * control-account mismatch can lead to a forced close, which calls CloseShift again with
 * IsForcedClose set.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using PosSmartDevices.Services;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels.MixModeViewModels;

namespace PosSmartDevices.PageModels
{
    public class CloseShiftPageViewModel : Base.ViewModelBase
    {
        /// <summary>
        /// Starts as an empty lambda so Done() never needs a null check; it is raised only after a
        /// successful close.
        /// </summary>
        public event Action Done = () => { };

        #region Fields

        /// <summary>
        /// Created fresh in HandelCloseShift; HandleWithShiftControlAccountIsNotMatched hides it,
        /// so that method relies on HandelCloseShift having run first.
        /// </summary>
        private IProgressBarManager _progressBarManager;

        private Shift _currentShift;
        public Shift CurrentShift
        {
            get => _currentShift;
            set => SetProperty(ref _currentShift, value);
        }

        private CurrencyItemViewModel _selectedCurrency;
        public CurrencyItemViewModel SelectedCurrency
        {
            get => _selectedCurrency;
            set => SetProperty(ref _selectedCurrency, value);
        }

        private ObservableCollection<CurrencyItemViewModel> _currencyItemsList;
        public ObservableCollection<CurrencyItemViewModel> CurrencyItemsList
        {

            get => _currencyItemsList;
            set => SetProperty(ref _currencyItemsList, value);
        }
        /// <summary>
        /// The public field and the property share storage, and the setter raises no change
        /// notification; GetCentralBoxReceiptId reads CurrentShift's list, not this one.
        /// </summary>
        public List<CentralBoxReceiptNumber> centralBoxReceipNumberList;
        public List<CentralBoxReceiptNumber> CentralBoxReceipNumberList
        {
            get => centralBoxReceipNumberList;
            set => centralBoxReceipNumberList = value;
        }

        private bool _isExpectedCashVisible;
        public bool IsExpectedCashVisible
        {
            get => _isExpectedCashVisible;
            set => SetProperty(ref _isExpectedCashVisible, value);
        }

        private bool _isDifferenceVisible;
        public bool IsDifferenceVisible
        {
            get => _isDifferenceVisible;
            set => SetProperty(ref _isDifferenceVisible, value);
        }

        public bool EnableFloatCashEntry
        {
            // False only when the shift forces counted cash into float cash and the POS card has
            // no central account; forced with an empty CentralAccGUID gives false, while forced
            // with an account set gives true.
            get => !CurrentShift.ForceCountedToFloatCash || !InMemoryDataRepository.CurrentPosCard.CentralAccGUID.IsNullOrEmpty();
        }

        public string ExpectedCashText
        {
            // Computed on every read from SelectedCurrency; the UI is told to refresh it when
            // ExpectedCash changes.
            get => string.Format(AppResources.ExpectedCashLabel + " {0}", SelectedCurrency.ExpectedCash.ToPrice());
        }

        public string ISCashMatchingText
        {
            get
            {
                // Counted 120 against expected 100 gives diff 20 and the "extra" label with 20;
                // counted 80 gives the "shortage" label with 20; diff 0 gives the matching label;
                // counted 0 gives an empty string whatever the expected amount.
                double diff = SelectedCurrency.CountedCash - SelectedCurrency.ExpectedCash;
                string diffTemplate = diff > 0 ? string.Format(AppResources.ExtraInCashLabel, diff.ToPrice()) : string.Format(AppResources.ShortageInCashLabel, Math.Abs(diff).ToPrice());
                return SelectedCurrency.CountedCash == 0 ? string.Empty : string.Format(diff == 0 ? AppResources.CashMatchingLabel : diffTemplate);
            }
        }

        public string WithdrownCashText
        {
            get => string.Format(AppResources.WithdrownCashLabel + "  {0}", SelectedCurrency.WithdrawnCash.ToPrice());
        }

        public bool HasPermissionForShowRecieptNoWindow => CurrentUser.IsHasPermission(EmployeePermissionType.ShowRecieptNoWindow);

        private bool _isTransferShiftMoneyEnabled;
        public bool IsTransferShiftMoneyEnabled
        {
            get => _isTransferShiftMoneyEnabled;
            set => SetProperty(ref _isTransferShiftMoneyEnabled, value);
        }

        private bool _iTransferShiftMoneyBlockBoxVisible;
        public bool IsTransferShiftMoneyBlockBoxVisible
        {
            get => _iTransferShiftMoneyBlockBoxVisible;
            set => SetProperty(ref _iTransferShiftMoneyBlockBoxVisible, value);
        }

        private bool _isCloseShiftButtonEnable = true;
        public bool IsCloseShiftButtonEnable 
        {
            get => _isCloseShiftButtonEnable;
            set => SetProperty(ref _isCloseShiftButtonEnable, value);
        }
        #endregion Fields



        public Command OnGetSupervisorApprovalCommand { get; set;}
        public CloseShiftPageViewModel(Shift shift)
        {
            CurrentShift = shift;
            // Placeholder so the text properties can be read before LoadExpectedCash replaces it
            // with the first loaded currency.
            SelectedCurrency = new CurrencyItemViewModel();
            DoneCommand = new Command(async () => await OnDone());
            OnGetSupervisorApprovalCommand = new Command(OnGetSupervisorApproval);
            // One permission controls both the expected-cash and difference displays.
            IsDifferenceVisible = IsExpectedCashVisible = CurrentUser.IsHasPermission(EmployeePermissionType.PreviewCalcMoney);
            IsTransferShiftMoneyEnabled = CurrentUser.IsHasPermission(EmployeePermissionType.TransferShiftMoney);
            // The approval box appears only when the user lacks the transfer permission but the
            // station has supervisors who could grant it.
            IsTransferShiftMoneyBlockBoxVisible = !IsTransferShiftMoneyEnabled && Supervisor.IsStationContainsSupervisors();
        }

        private void OnGetSupervisorApproval(object obj)
        {
            // The command does nothing unless the approval box is showing.
            if (!IsTransferShiftMoneyBlockBoxVisible) return;
            Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorApprovalDone,
                EmployeePermissionType.TransferShiftMoney);
        }

        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // Transfer is unlocked only when the returned map marks TransferShiftMoney as granted;
            // otherwise an error is shown and both flags stay as they were.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 ||
                !supervisorHasPermissions[EmployeePermissionType.TransferShiftMoney])
            {
                ErrorMessageRequest(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
                return;
            }

            // Once granted, transfer stays enabled for the life of this view model.
            IsTransferShiftMoneyEnabled = true;
            IsTransferShiftMoneyBlockBoxVisible = false;
        }

        /// <summary>
        /// Has the PropertyChanged signature so it can be attached to a currency item. Any property
        /// change refreshes the matching and withdrawn texts; only ExpectedCash also refreshes
        /// ExpectedCashText.
        /// </summary>
        public void SelectedCurrency_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("ISCashMatchingText");
            OnPropertyChanged("WithdrownCashText");
            if (e.PropertyName == "CountedCash")
            {
                OnPropertyChanged("ISCashMatchingText");
                OnPropertyChanged("WithdrownCashText");
            }

            if (e.PropertyName == "FloatCash")
                OnPropertyChanged("WithdrownCashText");

            if (e.PropertyName == "ExpectedCash")
            {
                OnPropertyChanged("ExpectedCashText");
                OnPropertyChanged("ISCashMatchingText");
            }
        }
        async Task OnDone()
        {
            // Disabled first to block repeated taps; only CloseShift's failure path turns it back
            // on.
            IsCloseShiftButtonEnable = false;

            // The popup is used only when some currency has withdrawn cash and either the user may
            // see the receipt window or supervisors exist; the popup receives this view model.
            if ((CurrentUser.IsHasPermission(EmployeePermissionType.ShowRecieptNoWindow) 
                || Supervisor.IsStationContainsSupervisors())
                && CurrencyItemsList.Any(c => c.WithdrawnCash > 0))
                await ShowPopupPageAsync(new CentralBoxReceiptNumberPage(this));
            else
                await CloseShift();
        } 

       string GetCentralBoxReceiptId(Guid currGuid)
        {
            // Returns an empty string when the shift has no receipt list or no entry for this
            // currency.
            var id = CurrentShift.CentralBoxReceipNumberList?.FirstOrDefault(cb => cb.CurrencyGuid == currGuid)?.CentralBoxReceiptID;
            if (id == null)
            {
                id = "";
            }
            return id;
        }

        public async Task CloseShift()
        {
            // On failure the button is re-enabled for a retry; on success it stays disabled and
            // Done is raised.
            if (!await HandelCloseShift())
            {
                IsCloseShiftButtonEnable = true;
                return;
            }

            Done();
        }

        async Task<bool> HandelCloseShift()
        {
            // Each failure branch below hides this bar before returning false.
            _progressBarManager = new ProgressBarManger();
            _progressBarManager.ShowProgressBar(AppResources.DeviceAuthenticationProgMessage);

            // The factory chooses among three digest view model types; the digest is fetched first
            // because DevicePOS is built from it.
            var shiftDigestPageMode = Factory.CreateViewModel<ShiftDigestPageViewModel, SqlLiteShiftDigestPageViewModel, MixModeShiftDigestPageViewModel>();
            var shiftSummaryList = await shiftDigestPageMode.GetShiftDigestInfo();

            // The finally hides the bar whether authentication passes, fails or throws.
            try
            {
                var devicePOS = new DevicePOS(Constants.ShiftCloseCode, InMemoryDataRepository, shiftSummaryList);
                var isDeviceValid = await IsDeviceAuthenticated(devicePOS);
                if (!isDeviceValid)
                    return false;
            }
            finally
            {
                _progressBarManager.HideProgressBar();
            }

            // The progress bar is already hidden here, so this early return needs no cleanup.
            if (!await IsInternetConnected(false))
                return false;

            _progressBarManager.ShowProgressBar("");
            // The base TransferData always succeeds; subclasses may override it to do real work
            // and report failure.
            var isTransferDataSucceed = await TransferData();
            if (!isTransferDataSucceed)
            {
                _progressBarManager.HideProgressBar();
                return false;
            }

            // Replaced on every attempt, so a forced-close rerun rebuilds the items from the
            // current list without duplicates.
            CurrentShift.CurrencyItems = new List<POSSDShiftCashCurrency>();

            foreach (var item in CurrencyItemsList)
                CurrentShift.CurrencyItems.Add(
                    new POSSDShiftCashCurrency
                    {
                        ShiftGUID = CurrentShift.GUID,
                        CurrencyGUID = item.CurrGUID,
                        FloatCash = item.FloatCash,
                        FloatCashCurVal = item.ExchangeAverage,
                        CountedCash = item.CountedCash,
                        CentralBoxReceiptId = GetCentralBoxReceiptId(item.CurrGUID)
                    });

            CloseShiftResult closedShift;

            try
            {
                // Any exception from the service is reported as a generic error and ends the
                // attempt.
                closedShift = await DataRepository.ShiftService.CloseShiftsAsync(CurrentShift);
            }
            catch
            {
                ErrorMessageRequest("Error in Service");
                _progressBarManager.HideProgressBar();
                return false;
            }

            // The Result -1 will come when closing shift service is faulty
            // The Billzero=0 will come when closing shift service not closing bill of the shift

            if (closedShift == null || closedShift.Result == -1 || closedShift.Result == -2)
            {
                // Result codes: null, -1 and -2 mean failure; 0 means bills were not closed; 2 and
                // 4 warn but still count as success; 3 means a control-account mismatch; 5 and 6
                // are configuration errors. Any other value, such as 1, is plain success.
                ErrorMessageRequest("Error in Close Shift");
                _progressBarManager.HideProgressBar();
                return false;
            }
            else if (closedShift.Result == 0)
            {
                ErrorMessageRequest(AppResources.UnableToCloseShiftErrorInBillGenerate);
                _progressBarManager.HideProgressBar();
                return false;
            }
            else if (closedShift.Result == 2)
            {
                WarningMessageRequest(AppResources.AccountsMoveOutsidePos);
            }
            else if (closedShift.Result == 3)
            {
                // Stores the differences account and amount on the shift so that a forced close
                // sends them with the retry.
                CurrentShift.CloseShiftDifferencesAccGUID = InMemoryDataRepository.CurrentPosCard.CloseShiftDifferencesAccGUID.Value;
                CurrentShift.CloseDifferenceAmount = closedShift.CloseDifferenceAmount;
               
                HandleWithShiftControlAccountIsNotMatched();
                // Returns false so that CloseShift re-enables the button; any forced close
                // continues later through the message callback.
                return false;
            }
            else if (closedShift.Result == 4)
            {
                WarningMessageRequest(AppResources.BillNotPostNegativeSerialNumbers);
            }
            else if (closedShift.Result == 5)
            {
                ErrorMessageRequest(AppResources.GCCNotAssignDefaultCustomer);
               
                _progressBarManager.HideProgressBar();
                return false;
            }
            else if (closedShift.Result == 6)
            {
                ErrorMessageRequest(AppResources.DeliveryFeeAccountIsNotSet);
               
                _progressBarManager.HideProgressBar();
                return false;
            }

            _progressBarManager.HideProgressBar();
            // The close date is copied only on the success path.
            CurrentShift.CloseDate = closedShift.CloseDate;
            return true;

        }

        private async Task FourceCloseShift()
        {
            // The flag is set only for the nested CloseShift call and cleared once it returns, so
            // later attempts are normal closes.
            CurrentShift.IsForcedClose = true;
            await CloseShift();
            CurrentShift.IsForcedClose = false;
        }

        /// <summary>
        /// async void because it is started from the message-box callback. Users with the
        /// permission force the close directly; everyone else needs a supervisor's approval.
        /// </summary>
        private async void CheckCanFourceCloseShift()
        {
            if (CurrentUser.IsHasPermission(EmployeePermissionType.ForcedCloseShift))
            {
                await FourceCloseShift();
                return;
            }

            Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorForcedCloseShiftApprovalDone,
                EmployeePermissionType.ForcedCloseShift);
        }

        private async void OnSupervisorForcedCloseShiftApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // A null map, a missing key or a false value ends silently, with no message.
            if (supervisorHasPermissions == null ||
                !supervisorHasPermissions.TryGetValue(EmployeePermissionType.ForcedCloseShift, out var granted) || !granted) return;
            await FourceCloseShift();
        }

        private void HandleWithShiftControlAccountIsNotMatched()
        {
            // The forced-close choice is offered only when it could be authorized, either by the
            // user's own permission or by a supervisor; otherwise only an error is shown.
            if (CurrentUser.IsHasPermission(EmployeePermissionType.ForcedCloseShift) ||
                 Supervisor.IsStationContainsSupervisors())
                AcceptCancelMessageRequest(AppResources.ShiftControlAccountIsNotMatch, () => CheckCanFourceCloseShift(),
                    AppResources.ForcedCloseShift, AppResources.Cancel, AppResources.Warning);
            else
                ErrorMessageRequest(AppResources.ShiftControlAccountIsNotMatch);
            _progressBarManager.HideProgressBar();
        }
        /// <summary>
        /// Base behaviour: nothing to transfer, reported as success.
        /// </summary>
        protected virtual Task<bool> TransferData()
        {
            return Task.FromResult(true);
        }

        public virtual async Task LoadExpectedCash(Guid shiftGuid)
        {
            // Any exception, including one from indexing an empty result, ends in the catch.
            try
            {
                CurrencyItemsList = new ObservableCollection<CurrencyItemViewModel>(await DataRepository.ShiftService.GetCurrenciesExchangRate());
                if (CurrencyItemsList != null)
                    SelectedCurrency = CurrencyItemsList[0];
            }
            catch (Exception)
            {
                // An empty list keeps OnDone's Any() call working, while the disabled button stops
                // the close from going ahead.
                CurrencyItemsList = new ObservableCollection<CurrencyItemViewModel>();
                IsCloseShiftButtonEnable = false;
                ErrorMessageRequest("Error in Service");
            }
        }
    }
}
