/*
 * Backs a screen that records a cash movement between the current shift's control account and
 * another account, in one of five kinds: client receivables, vendor payables, expenses, revenues
 * or the central box. The constructor builds the five-entry transaction list and replaces an
 * operation type the user may not use with the first allowed one. It also loads the currency list
 * and, for an existing operation, picks out the selected account. The Done command checks
 * connectivity, validates account, amount and shift cash, and collects permissions the user lacks;
 * if there are any, a supervisor is asked and saving resumes in OnSupervisorApprovalDone,
 * otherwise saving runs at once. Saving resolves the debit and credit sides, copies edit state and
 * currency onto the stored model, saves it, pushes recorded operation permissions and then raises
 * Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Common;
using System.Threading.Tasks;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using PosSmartDevices.PageModels.Base;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Screen model whose selection setters write straight into CurrentExternalOperation, so that
    /// object carries the chosen transaction type and currency; the three overlay visibility flags
    /// decide whether the main form is shown.
    /// </summary>
    public class ExternalOperationPageViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Set from the constructor's second argument; null when none is passed.
        /// </summary>
        protected internal Action _onDataTransferSuccessCallback = null;

        /// <summary>
        /// field storing reference to default currency
        /// </summary>
        private CurrencyItem _defaultCurrency;

        /// <summary>
        /// Field storing transactions visibility status
        /// </summary>
        private bool _isTranscationsVisible;

        /// <summary>
        /// Field storing accounts list visibility status
        /// </summary>
        private bool _isAccountListVisible;

        /// <summary>
        /// Field storing currencies list visibility status
        /// </summary>
        private bool _isCurrenciesVisible;
        /// <summary>
        /// Field storing customer balance
        /// </summary>
        private string _customerBalanceText;

        /// <summary>
        /// Field storing selected transaction
        /// </summary>
        private int _selectedTransaction;

        /// <summary>
        /// Field storing external operation
        /// </summary>
        private ExternalOperationViewModel _currentExternalOperation;

        /// <summary>
        /// Field storing transactions
        /// </summary>
        private Dictionary<int, string> _transactions;

        /// <summary>
        /// Field storing currencies as key (<see cref="CurrencyItem"/>) and name text
        /// </summary>
        private Dictionary<CurrencyItem, string> _currencies;

        /// <summary>
        /// Field strong the index of selected currency
        /// </summary>
        private int _selectedCurrencyIndex;

        /// <summary>
        /// Field storing selected currency value text
        /// </summary>
        private string _selectedcurrencyValueText;

        /// <summary>
        /// Filed used to store List of permissions id used in screen process
        /// </summary>
        private List<EmployeePermissionType> PermissionIdList = new List<EmployeePermissionType>();

        /// <summary>
        /// Permission that FillUsedPermissionsIdList last asked a supervisor for on behalf of the
        /// transaction type; OnSupervisorApprovalDone compares result keys against it to spot a
        /// denied transaction. It is only overwritten when a supervisor is needed, so otherwise it
        /// keeps its earlier value.
        /// </summary>
        private EmployeePermissionType TransactionPermissionType;

        /// <summary>
        /// Fetches the repository instance through GetInMemoryDataRepository on every read rather
        /// than caching it.
        /// </summary>
        private InMemoryDataRepository inMemoryDataRepository
        {
            get => InMemoryDataRepository.GetInMemoryDataRepository();
        }
        #endregion

        #region Events
        /// <summary>
        /// Starts with an empty handler so HandelSavingExternalOperation can raise it without a
        /// null check; it fires only after a successful save.
        /// </summary>
        public event Action Done = () => { };
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters: Transactions must exist before SelectedTransaction is set, because its
        /// setter maps the index back to a type through that dictionary, and Currencies must be
        /// loaded before SelectedCurrencyIndex, which reads a key by position. Passing null starts
        /// a fresh operation, and then the selected account and customer stay Guid.Empty unless set
        /// from outside.
        /// </summary>
        public ExternalOperationPageViewModel(ExternalOperationViewModel externalOperation = null, Action onDataTransferSuccessCallback = null)
        {

            // init
            CurrentExternalOperation = externalOperation ?? new ExternalOperationViewModel();
            _onDataTransferSuccessCallback = onDataTransferSuccessCallback;

            // get standard transactions list
            Transactions = new Dictionary<int, string>();
            // Keys 0 to 4 are the positions GetSelectedTransaction, IsItemEnabled and
            // GetTransactionPermissions use; the text values are matched back to types in
            // GetExternalOperationTypeFromName.
            Transactions.Add(0, AppResources.AccountsReceivables);
            Transactions.Add(1, AppResources.AccountsPayables);
            Transactions.Add(2, AppResources.Expenses);
            Transactions.Add(3, AppResources.Revenues);
            Transactions.Add(4, AppResources.CentralBox);

            // A None type, or one whose card account is missing or not permitted for this user, is
            // replaced by the first type GetFirstEnabledTransaction allows; that result can still
            // be None when no type qualifies.
            if (!IsExternalOperationTypeValid(CurrentExternalOperation.Type))
            {
                CurrentExternalOperation.Type = GetFirstEnabledTransaction();
            }

            // Setting the index runs the setter, which writes the type back from the index. A None
            // type gives -1, which has no entry, so the type stays None and TransactionText shows
            // the choose-transaction prompt.
            SelectedTransaction = GetSelectedTransaction(CurrentExternalOperation.Type);
            
            // set start values
            IsTranscationsVisible = false;
            if (CurrentExternalOperation != null)
            {
                Currencies = GetCurrenciesList();
                // The index is a position in Currencies.Keys, and an unknown currency GUID falls
                // back to 0. The setter only loads a currency when the new index differs from the
                // field's current value, which starts at 0, so a result of 0 leaves the
                // operation's Currency as it came in.
                SelectedCurrencyIndex = GetCurrencyIndex(CurrentExternalOperation.ExternalOperationModel.CurrencyGUID);
                // Runs after the index, so this text shows the stored model's rate rather than the
                // rate a change of index loaded from the list; the setter also pushes the parsed
                // number into CurrentExternalOperation.CurrencyValue.
                SelectedCurrencyValueText = CurrentExternalOperation.ExternalOperationModel.CurrencyValue.ToPrice();
                CurrentExternalOperation.AmountValueText = CurrentExternalOperation.Amount.ToPrice();
                // Not awaited: the balance text fills in later, once the lookup in
                // GetCustomerBalance completes.
                GetCustomerBalance();
            }
            IsCurrenciesVisible = false;

            // init button commands
            TransactionCommand = new Command(() => { IsTranscationsVisible = true; });
            CurrencyCommand = new Command(() => { IsCurrenciesVisible = true; });
            // DoneCommand goes through OnDone, which starts the whole validate, approve and save
            // path.
            DoneCommand = new Command(OnDone);

            // selecte account guid
            PosCard card = InMemoryDataRepository.CurrentPosCard;
            // For an existing operation, the account that is not the shift control account is
            // taken as the user's account, because DebitCreditResolution puts the shift control
            // account on the opposite side. Example: credit = shift control and debit = A gives A;
            // credit = B and debit = shift control gives B.
            if (externalOperation != null)
            {
                SelectedAccountGuid = externalOperation.CreditAccount == card.ShiftControlGUID ? externalOperation.DebitAccount : externalOperation.CreditAccount;
                CustomerGuid = externalOperation.CustomerGUID;
            }
            // Assigned last; DefaultCurrencyCode reads this field, so that property only has a
            // currency once the constructor has finished.
            _defaultCurrency = inMemoryDataRepository.DefaultCurrencyItem;
        }
        #endregion
        #region >Methods

        #region >Action-like methods
        /// <summary>
        /// Hides every open overlay list at once; each setter also raises IsMainOperationVisible,
        /// which becomes true once all three flags are false.
        /// </summary>
        public void OnBack()
        {
            if (IsTranscationsVisible)
                IsTranscationsVisible = false;
            if (IsAccountListVisible)
                IsAccountListVisible = false;
            if (IsCurrenciesVisible)
                IsCurrenciesVisible = false;
        }

        /// <summary>
        /// Builds the currency choices; their key order fixes the positions used by
        /// SelectedCurrencyIndex. Without the UseCurrInOutTrns permission and with no supervisor at
        /// the station, only the default currency is offered; otherwise every related currency from
        /// the local store is listed. Dictionary.Add throws if two related currencies are equal as
        /// keys.
        /// </summary>
        private Dictionary<CurrencyItem, string> GetCurrenciesList()
        {
            Dictionary<CurrencyItem, string> currenciesDictionary = new Dictionary<CurrencyItem, string>();
            var relatedCurrencies = new List<CurrencyItem>(SqlLiteDataRepository.CurrenciesService.GetRelatedCurrencies());
            // if permission not allowed to change currency and no supervisor,
            // return only default currency
            if (!InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.UseCurrInOutTrns) &&
               !Supervisor.IsStationContainsSupervisors())
            {
                // The value stored for each key is the currency code, here for the single default
                // entry.
                CurrencyItem currencyItem = InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem;
                currenciesDictionary.Add(currencyItem, currencyItem.Code);
                return currenciesDictionary;

            }

            // set related currencies
            foreach (var item in relatedCurrencies)
            {
                currenciesDictionary.Add(item, item.Code);
            }
            return currenciesDictionary;
        }

        /// <summary>
        /// Method used to return the index of given currency guid in ViewModel currencies list
        /// </summary>
        /// <param name="currencyGuid">target currency guid</param>
        /// <returns> index of target currency in ViewModel currencies list</returns>
        private int GetCurrencyIndex(Guid currencyGuid)
        {
            if (Currencies == null)
                return 0;
            var currenciesKeys = Currencies.Keys.ToList();
            // Matches on CurGUID, so a currency object that is not itself one of these keys is
            // still found; no match returns 0, which selects the first listed currency.
            var targetCurrency = currenciesKeys.Where(c => c.CurGUID == currencyGuid).FirstOrDefault();
            if (targetCurrency == null)
                return 0;
            return currenciesKeys.IndexOf(targetCurrency);

        }

        /// <summary>
        /// async void because it is the Done command's handler, so nothing awaits it and exceptions
        /// from the save path do not reach a caller. When IsInternetConnected(false) returns false
        /// it stops before any validation.
        /// </summary>
        protected virtual async void OnDone()
        {
            if (!await IsInternetConnected(false))
                return;
            await AddExternalOperation();
        }

        /// <summary>
        /// Validation failures end here with their message already shown. When
        /// FillUsedPermissionsIdList finds permissions the user lacks, the save is handed to the
        /// supervisor flow and this method returns, leaving OnSupervisorApprovalDone to continue;
        /// otherwise the save runs directly.
        /// </summary>
        protected async Task AddExternalOperation()
        {
            if (!await IsValid())
                return;

            //----------check supervisor approval needed----------//
            FillUsedPermissionsIdList();
            // An empty list means the user holds every permission this operation needs.
            if (PermissionIdList.Count > 0)
            {
                // The operation's GUID is passed along with the permission list;
                // SaveExternalOperationPermissions later looks up permissions stored under that
                // same GUID.
                Supervisor.GetPermission(CurrentExternalOperation.Guid, 0, OnSupervisorApprovalDone,PermissionIdList.ToArray());
                return;
            }
            //----------------------------------------------------//
            await HandelSavingExternalOperation();
        }
        #endregion >Action-like methods

        #region >Functions-like methods
        /// <summary>
        /// Runs only after validation and approval. Account sides are resolved first, so the model
        /// gets its final debit and credit accounts and account name before edit state, previous
        /// amount and currency are copied onto it and it is saved. A failed save shows an error and
        /// skips the permission push, the edit-mode reset and Done.
        /// </summary>
        private async Task HandelSavingExternalOperation()
        {
            DebitCreditResolution();
            CurrentExternalOperation.ExternalOperationModel.IsEdit = CurrentExternalOperation.IsEditMode;
            CurrentExternalOperation.ExternalOperationModel.WasItPayment = CurrentExternalOperation.WasItPayment;
            
            // set new values
            CurrentExternalOperation.ExternalOperationModel.PrevAmount = CurrentExternalOperation.PrevAmount;
            // Both currency values come from CurrentExternalOperation.Currency, the object chosen
            // through SelectedCurrencyIndex or passed in with the operation.
            CurrentExternalOperation.ExternalOperationModel.CurrencyGUID = CurrentExternalOperation.Currency.CurGUID;
            CurrentExternalOperation.ExternalOperationModel.CurrencyValue = CurrentExternalOperation.Currency.CurrencyVal;
            // save external opertaion
            if (!await SaveExternalOperation())
            {
                //invoke error call back
                ErrorMessageRequest(AppResources.UnableToSaveExternalOperaion);
                return;
            }

            //save Operation permission
            await SaveExternalOperationPermissions();

            // on next request data is created so it view will be considered as a new data
            CurrentExternalOperation.ExternalOperationModel.ResetEditMode();
            // invoke done function
            Done();
        }

        /// <summary>
        /// Checks in order: an account is selected, the amount is above zero, then shift cash. The
        /// cash check calls a service, so it runs only when the cheap checks pass, and each failure
        /// shows its own message. Example: amount 0 fails with the greater-than-zero message and no
        /// cash is fetched.
        /// </summary>
        protected async Task<bool> IsValid()
        {

            if (SelectedAccountGuid == Guid.Empty)
            {
                ErrorMessageRequest(AppResources.AcccountMustBeSelected);
                return false;
            }

            if (CurrentExternalOperation.Amount <= 0)
            {
                ErrorMessageRequest(AppResources.AmountMustBeGreaterThanZero);
                return false;
            }
            // validate there is enough money
            if (!await IsThereEnoughCash())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Virtual so a subclass can supply the cash figure; by default it asks the shift service
        /// for the current shift's cash in the given currency.
        /// </summary>
        protected virtual async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            return await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID,currencyGuid);
        }

        /// <summary>
        /// Virtual hook for the save; the default passes the model with true to the external
        /// operation service and returns its success flag.
        /// </summary>
        protected virtual async Task<bool> SaveExternalOperation()
        {
            return await DataRepository.ExternalOperationService.SaveExternalOperation(CurrentExternalOperation.ExternalOperationModel, true);
        }

        /// <summary>
        /// When an edited operation moves from one currency to another, the old amount must come
        /// back out of the old currency's cash, so that is checked first against the previous
        /// currency's shift cash, then the amount against the current currency's cash. Example: a
        /// move from A to B is checked once against A via IsPrevAmountCanBeRemoved and once against
        /// B via IsValidAmount; with no previous currency, or the same one, only the second check
        /// runs.
        /// </summary>
        private async Task<bool> IsThereEnoughCash()
        {
            string errMsg;

            // we should see if we need to validate the amount in the prev currency
            if (CurrentExternalOperation.PrevCurrency != null && CurrentExternalOperation.PrevCurrency.CurGUID != CurrentExternalOperation.Currency.CurGUID)
            {
                // Shift cash of the currency the operation held before this edit.
                double prevCurrencyShiftCash = await FetchShiftCash(CurrentExternalOperation.PrevCurrency.CurGUID);
                if (!CurrentExternalOperation.IsPrevAmountCanBeRemoved(prevCurrencyShiftCash))
                {
                    errMsg = AppResources.AmountMustBeLessThanCash;
                    ErrorMessageRequest(errMsg);
                    return false;
                }
            }

            double currentCurrencyShiftCash = await FetchShiftCash(CurrentExternalOperation.Currency.CurGUID);
            if (!CurrentExternalOperation.IsValidAmount(currentCurrencyShiftCash))
            {
                // The message appends the lower-cased balance label and the current cash,
                // formatted with the currency's localized name, in the shape "<must-be-less text>,
                // <balance label> : <formatted balance>".
                errMsg = AppResources.AmountMustBeLessThanCash + ", " + AppResources.CurrentCashBalance.ToLower() + " : " + currentCurrencyShiftCash.GetFormattedCurrencyBalanceString(CurrentExternalOperation.Currency.LocalizedName);
                ErrorMessageRequest(errMsg);
                return false;
            }

            return true;
        }
        #endregion >Functions-like methods
        #endregion >Methods

        #region Commands
        public Command TransactionCommand { get; set; }
        public Command CurrencyCommand { get; set; }
        public Command BackCommand { get; set; }
        #endregion Commands

        #region Properties
        /// <summary>
        /// Property storing transactions visibility status
        /// </summary>
        public bool IsTranscationsVisible
        {
            get
            {
                return _isTranscationsVisible;
            }
            set
            {
                SetProperty(ref _isTranscationsVisible, value);
                // IsMainOperationVisible is computed from all three flags, so each visibility
                // setter raises it too.
                OnPropertyChanged(nameof(IsMainOperationVisible));
            }
        }

        /// <summary>
        /// Property storing accounts list visibility status
        /// </summary>
        public bool IsAccountListVisible
        {
            get
            {
                return _isAccountListVisible;
            }
            set
            {
                SetProperty(ref _isAccountListVisible, value);
                OnPropertyChanged(nameof(IsMainOperationVisible));
            }
        }

        /// <summary>
        /// Property storing currencies list visibility status
        /// </summary>
        public bool IsCurrenciesVisible
        {
            get
            {
                return _isCurrenciesVisible;
            }
            set
            {
                SetProperty(ref _isCurrenciesVisible, value);
                OnPropertyChanged(nameof(IsMainOperationVisible));
            }
        }
        /// <summary>
        /// Property storing customer balance 
        /// </summary>
        public string CustomerBalanceText
        {
            get
            {
                return _customerBalanceText;
            }
            set
            {
                SetProperty(ref _customerBalanceText, value);
            }
        }
        /// <summary>
        /// Property used to fetch if main operation layout is visible
        /// </summary>
        public bool IsMainOperationVisible
        {
            // True only when no overlay list is open.
            get => !IsAccountListVisible && !IsTranscationsVisible && !IsCurrenciesVisible;
        }
        
        /// <summary>
        /// Property used to fetch if use currentcy In/Out permission is allowed
        /// </summary>
        public bool AllowChangeCurrency
        {
            get => CurrentUser.IsHasPermission(EmployeePermissionType.UseCurrInOutTrns);
        }
        /// <summary>
        /// Property used to fetch change currency button enable status based on using change currency permission
        /// or contain supervisors
        /// </summary>
        public bool IsChangeCurrencyButtonEnable
        {
            // With supervisors present the button is enabled even without the permission;
            // FillUsedPermissionsIdList then requests UseCurrInOutTrns from a supervisor at save
            // time when a non-default currency is chosen.
            get => AllowChangeCurrency || Supervisor.IsStationContainsSupervisors();
        }

        /// <summary>
        /// Property storing selected transactions
        /// </summary>
        public int SelectedTransaction
        {
            get
            {
                return _selectedTransaction;
            }
            set
            {
                // The code after SetProperty runs on every assignment, even with an unchanged
                // index, so the operation's type is recomputed each time.
                SetProperty(ref _selectedTransaction, value);
                // An index outside 0 to 4 yields None.
                CurrentExternalOperation.Type = GetExternalOperationType();
                OnPropertyChanged(nameof(TransactionText));
                
            }

        }
        /// <summary>
        /// Property storing selected transaction text value
        /// </summary>
        public string TransactionText
        {
            get => GetTransactionText();
        }
        /// <summary>
        /// Property storing selected currency text value
        /// </summary>
        public string CurrencyText
        {
            get => GetCurrencyText();
        }

        /// <summary>
        /// Property storing selected account guid
        /// </summary>
        public Guid SelectedAccountGuid { get; set; }

        /// <summary>
        /// Property storing customer guid
        /// </summary>
        public Guid CustomerGuid { get; set; }
        /// <summary>
        /// Property storing current external operation
        /// </summary>
        public ExternalOperationViewModel CurrentExternalOperation
        {
            get
            {
                return _currentExternalOperation;
            }
            set
            {
                SetProperty(ref _currentExternalOperation, value, true);
            }
        }

        /// <summary>
        /// Property storing transactions
        /// </summary>
        public Dictionary<int, string> Transactions
        {
            get
            {
                return _transactions;
            }
            set
            {
                SetProperty(ref _transactions, value);
            }
        }

        /// <summary>
        ///  Property storing currencies as key (<see cref="CurrencyItem"/>) and name text
        /// </summary>
        public Dictionary<CurrencyItem, string> Currencies
        {
            get => _currencies;
            set => SetProperty(ref _currencies, value);
        }

        /// <summary>
        /// Property storing selected currency index
        /// </summary>
        public int SelectedCurrencyIndex
        {
            get
            {
                return _selectedCurrencyIndex;
            }
            set
            {
                // The previous index is captured before SetProperty so the follow-up work runs
                // only on a real change.
                int prevIndex = _selectedCurrencyIndex;
                SetProperty(ref _selectedCurrencyIndex, value);
                if (prevIndex != value)
                {
                    // Loads the newly chosen currency and its rate before the dependent properties
                    // are raised, so bindings read the new values.
                    UpdateCurrentExternalOperationCurrency();
                    OnPropertyChanged(nameof(CurrencyText));
                    OnPropertyChanged(nameof(SelectedCurrencyValueText));
                    OnPropertyChanged(nameof(CurrencyValueEnabled));
                    OnPropertyChanged(nameof(CurrencyValueDisabled));
                    OnPropertyChanged(nameof(RateTitleRowHeight));
                    OnPropertyChanged(nameof(RateFieldRowHeight));
                    OnPropertyChanged(nameof(RateSeparatorSpaceRowHeight));
                    OnPropertyChanged(nameof(visibleee));
                    // For central box operations the target account depends on the currency, so
                    // the account and debit/credit sides are recomputed last.
                    UpdateCentralCashData();
                }
            }
        }

        /// <summary>
        /// Property storing selected currency value text
        /// </summary>
        public string SelectedCurrencyValueText
        {
            get
            {
                return _selectedcurrencyValueText;
            }
            set
            {
                // Null or empty input is ignored, keeping the last text and rate. Text that fails
                // CanConvertToDouble is still stored for display but leaves
                // CurrentExternalOperation.CurrencyValue at its previous value, e.g. a partly
                // typed entry.
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _selectedcurrencyValueText, value);
                    if (_selectedcurrencyValueText.CanConvertToDouble())
                    {
                        Double currencyValueDouble = _selectedcurrencyValueText.ConvertToDouble();
                        CurrentExternalOperation.CurrencyValue = currencyValueDouble;
                    }
                }
            }
        }

        /// <summary>
        /// Property used to determine if currency value is changeable
        /// </summary>
        public bool CurrencyValueEnabled
        {
            // Editable only for a non-default currency, and only when the user has the permission
            // or a supervisor at the station can grant it; the default currency's rate cannot be
            // edited here.
            get => CurrentExternalOperation.Currency.IsNotDefault && (CurrentUser.IsHasPermission(EmployeePermissionType.ChangeExternalOperationsCurrVal) || Supervisor.IsStationContainsSupervisors()); 
        }
        /// <summary>
        /// Property used to fetch if change currency value permission is allowed
        /// </summary>
        public bool AllowChangeExternalOperationsCurrVal
        {
            get => CurrentUser.IsHasPermission(EmployeePermissionType.ChangeExternalOperationsCurrVal);
        }

        /// <summary>
        /// Property storing selected externalOperationType short name
        /// </summary>
        public string ExternalOperationTypeShortName
        {
            get => GetExternalOperationTypeShortName();
        }

        /// <summary>
        /// Property storing selected AccountName
        /// </summary>
        public string SelectedAccountName
        {
            get => GetSelectedAccountName();
        }

        /// <summary>
        /// Property storing Amount Title text that summaries
        /// account Name, transaction type and amount payment or recieve
        /// </summary>
        public FormattedString AmountTitleText
        {
            get => GetTitleFormattedString();
        }

        /// <summary>
        /// Property storing External Operation Color based on operation type
        /// </summary>
        public Color ExternalOperationTypeColor
        {
            get => GetExternalOperationTypeColor();
        }

        /// <summary>
        /// Inverse of CurrencyValueEnabled; SelectedCurrencyIndex raises both together.
        /// </summary>
        public bool CurrencyValueDisabled
        {
            get => !CurrencyValueEnabled;
        }

        public string DefaultCurrencyCode
        {
            // Reads _defaultCurrency, which the constructor assigns as its last step.
            get => _defaultCurrency.Code;
        }

        /// <summary>
        /// The three rate rows share one condition: for a non-default currency they take 0.7, 1 and
        /// 0.3 star shares of the grid, and for the default currency all collapse to zero height,
        /// hiding the rate entry.
        /// </summary>
        public GridLength RateTitleRowHeight {
            get => CurrentExternalOperation.Currency.IsNotDefault ? new GridLength(0.7, GridUnitType.Star) : new GridLength(0);
        }

        public GridLength RateFieldRowHeight
        {
            get => CurrentExternalOperation.Currency.IsNotDefault ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        public GridLength RateSeparatorSpaceRowHeight
        {
            get => CurrentExternalOperation.Currency.IsNotDefault ? new GridLength(0.3, GridUnitType.Star) : new GridLength(0);
        }
        /// <summary>
        /// Same condition as the rate rows, exposed as a boolean; SelectedCurrencyIndex raises it
        /// on a currency change.
        /// </summary>
        public bool visibleee
        {
            get=>CurrentExternalOperation.Currency.IsNotDefault;
         }
        #endregion Properties

        #region Operations
        /// <summary>
        /// Maps the chosen transaction type to the POS card's account for that type; None returns
        /// Guid.Empty. Value throws when that card account is null; IsItemEnabled and
        /// IsExternalOperationTypeValid only admit a type once its card account passes
        /// IsNullOrEmpty.
        /// </summary>
        public Guid GetParentAccountGuid()
        {
            ExternalOperationType externalOperationType = GetExternalOperationType();
            var posCard = InMemoryDataRepository.CurrentPosCard;
            switch (externalOperationType)
            {
                case ExternalOperationType.Debit:
                    return posCard.DebitAccGUID.Value;
                case ExternalOperationType.Credit:
                    return posCard.CreditAccGUID.Value;
                case ExternalOperationType.CentralCash:
                    return posCard.CentralAccGUID.Value;
                case ExternalOperationType.Expense:
                    return posCard.ExpenseAccGUID.Value;
                case ExternalOperationType.Income:
                    return posCard.IncomeAccGUID.Value;
                default:
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Derived from the type alone: client receivables (Debit) and revenues (Income) count as
        /// receipts, and every other type, None included, as payment. This is separate from
        /// CurrentExternalOperation.IsPayment, which the save and permission logic read.
        /// </summary>
        public bool IsPayment()
        {
            ExternalOperationType externalOperationType = GetExternalOperationType();
            if (externalOperationType == ExternalOperationType.Debit || externalOperationType == ExternalOperationType.Income)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Method used to return transaction type based on selected options
        /// </summary>
        private ExternalOperationType GetExternalOperationType()
        {
            // Two-step lookup, index to display text and then text to type. Example: index 3 gives
            // the Revenues text, which maps to Income.
            if (Transactions.TryGetValue(SelectedTransaction, out string name))
                return GetExternalOperationTypeFromName(name);
            return ExternalOperationType.None;

        }
        /// <summary>
        /// Method used to return external operation type from given name
        /// </summary>
        /// <param name="operationName">target name to return equivalent external operation type </param>
        /// <returns> equivalent external operation method</returns>
        private ExternalOperationType GetExternalOperationTypeFromName(string operationName)
        {
            // Compares against the same resource strings used to fill Transactions, so the mapping
            // follows whatever language those resources are loaded in; unmatched text gives None.
            if (operationName == AppResources.AccountsReceivables)
                return ExternalOperationType.Debit;
            if (operationName == AppResources.AccountsPayables)
                return ExternalOperationType.Credit;
            if (operationName == AppResources.Expenses)
                return ExternalOperationType.Expense;
            if (operationName == AppResources.Revenues)
                return ExternalOperationType.Income;
            if (operationName == AppResources.CentralBox)
                return ExternalOperationType.CentralCash;

            return ExternalOperationType.None;
        }

        /// <summary>
        /// Method used to fetch Title text color based on operation type and payment status
        /// </summary>
        /// <returns>equivelant color with given title type and payment status</returns>
        private Color GetExternalOperationTypeColor()
        {
            // Dark blue until an account is chosen, then red for a payment and green for a
            // receipt, matching the second span of AmountTitleText.
            return SelectedAccountName.IsNullOrEmpty() ? ApplicationResourceDictionary.DarkBlue : CurrentExternalOperation.IsPayment ? Color.Red : Color.Green;
        }

        /// <summary>
        /// Method used to fetch Title formatted string
        /// </summary>
        /// <returns>Title Formatted string based on values of operation type, account name and payment type</returns>
        private FormattedString GetTitleFormattedString()
        {
            // Builds two spans: the "amount to" text in dark blue followed by a space, then the
            // pay or receive word in red or green. With no account chosen the second span's text
            // is empty, so only the first part shows.
            FormattedString titleFormattedString = new FormattedString();
            string amountToPart = AppResources.ExternalOperationAmountTo;
            string paymentTypePart = SelectedAccountName.IsNullOrEmpty() ? string.Empty : CurrentExternalOperation.IsPayment ? AppResources.ExternalOperationPay : AppResources.ExternalOperationReceive;
            Color paymentColor = CurrentExternalOperation.IsPayment ? Color.Red : Color.Green;

            titleFormattedString.Spans.Add(new Xamarin.Forms.Span
            {
                Text = $"{amountToPart} ",
                ForegroundColor = ApplicationResourceDictionary.DarkBlue,
                FontSize = ApplicationResourceDictionary.MediumFontSize
            });
            titleFormattedString.Spans.Add(new Xamarin.Forms.Span
            {
                Text = $"{paymentTypePart}",
                ForegroundColor = paymentColor,
                FontSize = ApplicationResourceDictionary.MediumFontSize
            });
            return titleFormattedString;
        }
        /// <summary>
        /// Method used to fetch External operation type short name text
        /// </summary>
        /// <returns>External operation type short name as string</returns>
        private string GetExternalOperationTypeShortName()
        {
            // None and any value not listed give an empty name.
            switch (CurrentExternalOperation.Type)
            {
                case ExternalOperationType.Debit:
                    return AppResources.ExternalOperationTypeShortNameDebit;
                case ExternalOperationType.Credit:
                    return AppResources.ExternalOperationTypeShortNameCredit;
                case ExternalOperationType.CentralCash:
                    return AppResources.ExternalOperationTypeShortNameCentralCash;
                case ExternalOperationType.Expense:
                    return AppResources.ExternalOperationTypeShortNameExpense;
                case ExternalOperationType.Income:
                    return AppResources.ExternalOperationTypeShortNameIncome;
                case ExternalOperationType.None:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Method to fetch First enabled transaction based on permission or supervisor
        /// </summary>
        /// <returns>First enabled transaction</returns>
        private ExternalOperationType GetFirstEnabledTransaction()
        {
            // Tries types in the list's order: Debit, Credit, Expense, Income, CentralCash. Each
            // of the first four needs its card account and either the pay or receive permission
            // for that type, or supervisors at the station, and Debit also needs AllowDebitAcc;
            // CentralCash needs only its account. Example: a user holding only PayExpense, on a
            // card with an expense account but no debit or credit account, gets Expense.
            var posCard = InMemoryDataRepository.CurrentPosCard;
            var posEmployee = InMemoryDataRepository.CurrentUser;
            if (!posCard.DebitAccGUID.IsNullOrEmpty() && posCard.AllowDebitAcc && ((posEmployee.IsHasPermission(EmployeePermissionType.PayToClient) 
                || posEmployee.IsHasPermission(EmployeePermissionType.RecieveFromClient))|| Supervisor.IsStationContainsSupervisors()))
            {
                return ExternalOperationType.Debit;
            }
            if (!posCard.CreditAccGUID.IsNullOrEmpty() && (posEmployee.IsHasPermission(EmployeePermissionType.PayToVendor)
                || posEmployee.IsHasPermission(EmployeePermissionType.RecieveFromVendor) || Supervisor.IsStationContainsSupervisors()))
            {
                return ExternalOperationType.Credit;
            }
            if (!posCard.ExpenseAccGUID.IsNullOrEmpty() && (posEmployee.IsHasPermission(EmployeePermissionType.PayExpense)
                || posEmployee.IsHasPermission(EmployeePermissionType.RecieveExpense) || Supervisor.IsStationContainsSupervisors()))
            {
                return ExternalOperationType.Expense;
            }
            if (!posCard.IncomeAccGUID.IsNullOrEmpty() && (posEmployee.IsHasPermission(EmployeePermissionType.PayIncome)
                || posEmployee.IsHasPermission(EmployeePermissionType.RecieveIncome) || Supervisor.IsStationContainsSupervisors()))
            {
                return ExternalOperationType.Income;
            }
            if (!posCard.CentralAccGUID.IsNullOrEmpty())
            {
                return ExternalOperationType.CentralCash;
            }
            return ExternalOperationType.None;

        }

        /// <summary>
        /// Method to check passed externalOperationType if it is valid
        /// based on permission or supervisor
        /// </summary>
        /// <param name="externalOperationType"> target external operation type to check </param>
        /// <returns>True if valid and Fals if not valid</returns>
        private bool IsExternalOperationTypeValid(ExternalOperationType externalOperationType)
        {
            // Applies the same per-type conditions as GetFirstEnabledTransaction and
            // IsItemEnabled, so the three must change together; None and any other value return
            // false.
            var posCard = InMemoryDataRepository.CurrentPosCard;
            var posEmployee = InMemoryDataRepository.CurrentUser;
            if (externalOperationType == ExternalOperationType.Debit && !posCard.DebitAccGUID.IsNullOrEmpty() && posCard.AllowDebitAcc
                && (posEmployee.IsHasPermission(EmployeePermissionType.PayToClient) || posEmployee.IsHasPermission(EmployeePermissionType.RecieveFromClient)
                || Supervisor.IsStationContainsSupervisors()))
            {
                return true;
            }
            if (externalOperationType == ExternalOperationType.Credit && !posCard.CreditAccGUID.IsNullOrEmpty()
                && (posEmployee.IsHasPermission(EmployeePermissionType.PayToVendor) || posEmployee.IsHasPermission(EmployeePermissionType.RecieveFromVendor)
                || Supervisor.IsStationContainsSupervisors()))
            {
                return true;
            }
            if (externalOperationType == ExternalOperationType.Expense && !posCard.ExpenseAccGUID.IsNullOrEmpty()
                && (posEmployee.IsHasPermission(EmployeePermissionType.PayExpense) || posEmployee.IsHasPermission(EmployeePermissionType.RecieveExpense)
                || Supervisor.IsStationContainsSupervisors()))
            {
                return true;
            }
            if (externalOperationType == ExternalOperationType.Income && !posCard.IncomeAccGUID.IsNullOrEmpty()
                && (posEmployee.IsHasPermission(EmployeePermissionType.PayIncome) || posEmployee.IsHasPermission(EmployeePermissionType.RecieveIncome)
                || Supervisor.IsStationContainsSupervisors()))
            {
                return true;
            }
            if (externalOperationType == ExternalOperationType.CentralCash && !posCard.CentralAccGUID.IsNullOrEmpty())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to return selected transaction index
        /// based on external operation type
        /// </summary>
        /// <param name="externalOperationType">target external operation type</param>
        /// <returns>index of selected transaction</returns>
        private int GetSelectedTransaction(ExternalOperationType externalOperationType)
        {
            // Inverse of the Transactions keys; None gives -1, which GetExternalOperationType
            // resolves back to None.
            if(externalOperationType == ExternalOperationType.Debit)
                return  0;
            if(externalOperationType == ExternalOperationType.Credit)
                return 1;
            if(externalOperationType == ExternalOperationType.Expense)
                return 2;
            if(externalOperationType == ExternalOperationType.Income)
                return 3;
            if(externalOperationType == ExternalOperationType.CentralCash)
                return 4;
            return-1;

        }

        private string GetTransactionText()
        {
            string transactionTextPart;

            // The text follows the type recomputed from the index, not
            // CurrentExternalOperation.Type, and is followed by " >".
            switch (GetExternalOperationType())
            {
                case ExternalOperationType.Debit:
                    transactionTextPart = AppResources.AccountsReceivables;
                    break;
                case ExternalOperationType.Credit:
                    transactionTextPart = AppResources.AccountsPayables;
                    break;
                case ExternalOperationType.CentralCash:
                    transactionTextPart = AppResources.CentralBox;
                    break;
                case ExternalOperationType.Expense:
                    transactionTextPart = AppResources.Expenses;
                    break;
                case ExternalOperationType.Income:
                    transactionTextPart = AppResources.Revenues;
                    break;
                default:
                    transactionTextPart = AppResources.ChooseTransaction;
                    break;
            }
            return $"{transactionTextPart} >";
        }

        private string GetCurrencyText()
        {
            // Shows the localized name of the operation's current currency followed by " >"; it
            // reads CurrentExternalOperation.Currency directly.
            return $"{CurrentExternalOperation.Currency.LocalizedName} >";
        }

        /// <summary>
        /// Every type follows one rule: a receipt credits the selected account and debits the shift
        /// control account, and a payment does the reverse. Example: receiving from a client gives
        /// credit = client account, debit = shift control and IsDebit true; paying an expense gives
        /// credit = shift control, debit = expense account and IsDebit false. When no branch
        /// matches (type None, or neither IsReceive nor IsPayment set), the accounts keep their
        /// earlier values.
        /// </summary>
        public void DebitCreditResolution()
        {
            ExternalOperationType externalOperationType = GetExternalOperationType();
            Guid currentPosCardShiftControlGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID;
            // CustomerGuid is filled by the constructor only for an existing operation; otherwise
            // it stays Guid.Empty unless set from outside.
            CurrentExternalOperation.CustomerGUID = CustomerGuid;

            if (externalOperationType == ExternalOperationType.Debit && CurrentExternalOperation.IsReceive)
            {
                CurrentExternalOperation.CreditAccount = SelectedAccountGuid;
                CurrentExternalOperation.DebitAccount = currentPosCardShiftControlGUID;

            }
            else if (externalOperationType == ExternalOperationType.Debit && CurrentExternalOperation.IsPayment)
            {
                CurrentExternalOperation.CreditAccount = currentPosCardShiftControlGUID;
                CurrentExternalOperation.DebitAccount = SelectedAccountGuid;
            }
            else if (externalOperationType == ExternalOperationType.Credit && CurrentExternalOperation.IsReceive)
            {
                CurrentExternalOperation.CreditAccount = SelectedAccountGuid;
                CurrentExternalOperation.DebitAccount = currentPosCardShiftControlGUID;
            }
            else if (externalOperationType == ExternalOperationType.Credit && CurrentExternalOperation.IsPayment)
            {
                CurrentExternalOperation.CreditAccount = currentPosCardShiftControlGUID;
                CurrentExternalOperation.DebitAccount = SelectedAccountGuid;
            }
            else if (externalOperationType == ExternalOperationType.Expense && CurrentExternalOperation.IsReceive)
            {
                CurrentExternalOperation.CreditAccount = SelectedAccountGuid;
                CurrentExternalOperation.DebitAccount = currentPosCardShiftControlGUID;
            }
            else if (externalOperationType == ExternalOperationType.Expense && CurrentExternalOperation.IsPayment)
            {
                CurrentExternalOperation.CreditAccount = currentPosCardShiftControlGUID;
                CurrentExternalOperation.DebitAccount = SelectedAccountGuid;
            }
            else if (externalOperationType == ExternalOperationType.Income && CurrentExternalOperation.IsReceive)
            {
                CurrentExternalOperation.CreditAccount = SelectedAccountGuid;
                CurrentExternalOperation.DebitAccount = currentPosCardShiftControlGUID;
            }
            else if (externalOperationType == ExternalOperationType.Income && CurrentExternalOperation.IsPayment)
            {
                CurrentExternalOperation.CreditAccount = currentPosCardShiftControlGUID;
                CurrentExternalOperation.DebitAccount = SelectedAccountGuid;
            }
            else if (externalOperationType == ExternalOperationType.CentralCash && CurrentExternalOperation.IsReceive)
            {
                CurrentExternalOperation.CreditAccount = SelectedAccountGuid;
                CurrentExternalOperation.DebitAccount = currentPosCardShiftControlGUID;
            }
            else if (externalOperationType == ExternalOperationType.CentralCash && CurrentExternalOperation.IsPayment)
            {
                CurrentExternalOperation.CreditAccount = currentPosCardShiftControlGUID;
                CurrentExternalOperation.DebitAccount = SelectedAccountGuid;
            }



            // The account name is written to whichever side holds the selected account, so the
            // model carries it next to that account.
            if (CurrentExternalOperation.CreditAccount == SelectedAccountGuid)
                CurrentExternalOperation.ExternalOperationModel.CreditAccountName = CurrentExternalOperation.AccountNameText;
            else
                CurrentExternalOperation.ExternalOperationModel.DebitAccountName = CurrentExternalOperation.AccountNameText;

            // True exactly when the shift control account sits on the debit side, which the
            // branches above set up for receipts.
            CurrentExternalOperation.IsDebit = CurrentExternalOperation.DebitAccount == currentPosCardShiftControlGUID;
        }
        public string GetSelectedAccountName()
        {

            if (SelectedAccountGuid == Guid.Empty)
                return string.Empty;

            return CurrentExternalOperation.AccountNameText;
        }

        /// <summary>
        /// async void and not awaited by the constructor. Clears the text when there is no customer
        /// or when the lookup throws. Otherwise shows the price, then the Debit label in brackets
        /// for a positive balance, the Creditor label for a negative one and nothing after the
        /// price for zero; e.g. -20 gives the price of -20 followed by the creditor label in
        /// brackets.
        /// </summary>
        public async void GetCustomerBalance()
        {
            if (CurrentExternalOperation == null || CurrentExternalOperation.CustomerGUID == Guid.Empty)
            {
                CustomerBalanceText = string.Empty;
                return;
            }

            try
            {
                double customerBalance = await DataRepository.CustomersService.GetCustomerBalanceAsync(CurrentExternalOperation.CustomerGUID);
                CustomerBalanceText = $"{customerBalance.ToPrice()} {(customerBalance == 0 ? string.Empty : $"({(customerBalance > 0 ? AppResources.Debit : AppResources.Creditor)})")}";
            }
            catch (Exception)
            {
                CustomerBalanceText = string.Empty;
               
            }
        }


        /// <summary>
        /// Method to handel transaction item visibility based on permission or supervisor
        /// </summary>
        /// <param name="index">index of transaction item to handel visibility</param>
        /// <returns>True Or false based on item visibility status</returns>
        public bool IsItemEnabled(int index)
        {
            // Indices follow Transactions and the conditions match IsExternalOperationTypeValid,
            // but here the CurrentUser property is read rather than
            // InMemoryDataRepository.CurrentUser. Any index outside 0 to 4 returns false.
            var posCard = InMemoryDataRepository.CurrentPosCard;
            if (index == 0)
                return !posCard.DebitAccGUID.IsNullOrEmpty() && posCard.AllowDebitAcc && (CurrentUser.IsHasPermission(EmployeePermissionType.PayToClient) 
                    || CurrentUser.IsHasPermission(EmployeePermissionType.RecieveFromClient) || Supervisor.IsStationContainsSupervisors());
            else if (index == 1)
                return !posCard.CreditAccGUID.IsNullOrEmpty() && (CurrentUser.IsHasPermission(EmployeePermissionType.PayToVendor) 
                    || CurrentUser.IsHasPermission(EmployeePermissionType.RecieveFromVendor) || Supervisor.IsStationContainsSupervisors());
            else if (index == 2)
                return !posCard.ExpenseAccGUID.IsNullOrEmpty() && (CurrentUser.IsHasPermission(EmployeePermissionType.PayExpense) 
                    || CurrentUser.IsHasPermission(EmployeePermissionType.RecieveExpense) || Supervisor.IsStationContainsSupervisors());
            else if (index == 3)
                return !posCard.IncomeAccGUID.IsNullOrEmpty() && (CurrentUser.IsHasPermission(EmployeePermissionType.PayIncome) 
                    || CurrentUser.IsHasPermission(EmployeePermissionType.RecieveIncome) || Supervisor.IsStationContainsSupervisors());
            else if (index == 4)
                return !posCard.CentralAccGUID.IsNullOrEmpty();
            return false;
        }

        /// <summary>
        /// Method to fetch TransactionPermissions with it is details based on selected transaction
        /// </summary>
        /// <param name="selectedTransaction"> target seelcted transaction</param>
        /// <returns> target TransactionPermissions with it is details</returns>
        public TransactionPermissions GetTransactionPermissions(int selectedTransaction)
        {
            // For indices 0 to 3 both pay and receive rights are recorded, but the supervisor need
            // and PermissionType follow the direction chosen on the operation. Example: index 2 as
            // a payment by a user with RecieveExpense but not PayExpense needs a supervisor for
            // PayExpense. Index 4 never needs one and leaves PermissionType unset; other indices
            // return the object as constructed.
            TransactionPermissions transactionPermissions = new TransactionPermissions();
            switch (selectedTransaction)
            {
                case 0:
                    transactionPermissions.IsHasPayPermission = CurrentUser.IsHasPermission(EmployeePermissionType.PayToClient);
                    transactionPermissions.IsHasRecievePermission = CurrentUser.IsHasPermission(EmployeePermissionType.RecieveFromClient);
                    // A supervisor is needed exactly when the user lacks the right for the chosen
                    // direction; the same pattern repeats for each index.
                    transactionPermissions.IsNeedSupervisorPermission = CurrentExternalOperation.IsPayment ? !transactionPermissions.IsHasPayPermission : !transactionPermissions.IsHasRecievePermission;
                    transactionPermissions.PermissionType = CurrentExternalOperation.IsPayment ? EmployeePermissionType.PayToClient : EmployeePermissionType.RecieveFromClient;
                    break;
                case 1:
                    transactionPermissions.IsHasPayPermission = CurrentUser.IsHasPermission(EmployeePermissionType.PayToVendor);
                    transactionPermissions.IsHasRecievePermission = CurrentUser.IsHasPermission(EmployeePermissionType.RecieveFromVendor);
                    transactionPermissions.IsNeedSupervisorPermission = CurrentExternalOperation.IsPayment ? !transactionPermissions.IsHasPayPermission : !transactionPermissions.IsHasRecievePermission;
                    transactionPermissions.PermissionType = CurrentExternalOperation.IsPayment ? EmployeePermissionType.PayToVendor : EmployeePermissionType.RecieveFromVendor;
                    break;
                case 2:
                    transactionPermissions.IsHasPayPermission = CurrentUser.IsHasPermission(EmployeePermissionType.PayExpense);
                    transactionPermissions.IsHasRecievePermission = CurrentUser.IsHasPermission(EmployeePermissionType.RecieveExpense);
                    transactionPermissions.IsNeedSupervisorPermission = CurrentExternalOperation.IsPayment ? !transactionPermissions.IsHasPayPermission : !transactionPermissions.IsHasRecievePermission;
                    transactionPermissions.PermissionType = CurrentExternalOperation.IsPayment ? EmployeePermissionType.PayExpense : EmployeePermissionType.RecieveExpense;
                    break;
                case 3:
                    transactionPermissions.IsHasPayPermission = CurrentUser.IsHasPermission(EmployeePermissionType.PayIncome);
                    transactionPermissions.IsHasRecievePermission = CurrentUser.IsHasPermission(EmployeePermissionType.RecieveIncome);
                    transactionPermissions.IsNeedSupervisorPermission = CurrentExternalOperation.IsPayment ? !transactionPermissions.IsHasPayPermission : !transactionPermissions.IsHasRecievePermission;
                    transactionPermissions.PermissionType = CurrentExternalOperation.IsPayment ? EmployeePermissionType.PayIncome : EmployeePermissionType.RecieveIncome;
                    break;
                case 4:
                    transactionPermissions.IsHasPayPermission = true;
                    transactionPermissions.IsHasRecievePermission = true;
                    transactionPermissions.IsNeedSupervisorPermission = false;
                    break;
            }
            return transactionPermissions;
        }

        private void UpdateCurrentExternalOperationCurrency()
        {
            // Does nothing before the list is loaded. ElementAt throws if the index is past the
            // last key.
            if(Currencies==null)
                return;
            var currenciesKeys = Currencies.Keys.ToList();
            // Stores the result of Copy rather than the key itself; GetInitialCurrencyValue reads
            // the rate from the key, and IsExternalOperationCurrencyValueChanged uses that as its
            // baseline.
            CurrentExternalOperation.Currency = currenciesKeys.ElementAt(SelectedCurrencyIndex).Copy();
            CurrentExternalOperation.ExternalOperationModel.CurrencyGUID = CurrentExternalOperation.Currency.CurGUID;
            // Resets the rate text to the new currency's rate; through its setter this also
            // updates CurrentExternalOperation.CurrencyValue.
            SelectedCurrencyValueText = CurrentExternalOperation.Currency.CurrencyVal.ToPrice();
        }

        private void UpdateCentralCashData()
        {
            // Only central box operations have an account that depends on the currency.
            if (CurrentExternalOperation.Type != ExternalOperationType.CentralCash)
                return;
            // The default currency, or a currency with no central box account, uses the POS card's
            // central account through GetParentAccountGuid; otherwise the currency's own central
            // box account is used.
            SelectedAccountGuid = CurrentExternalOperation.Currency.IsDefault || CurrentExternalOperation.Currency.CentralBoxAccGUID.IsNullOrEmpty() ? GetParentAccountGuid() : CurrentExternalOperation.Currency.CentralBoxAccGUID.Value;
            CurrentExternalOperation.AccountNameText = SqlLiteDataRepository.AccountsService.GetAccountName(SelectedAccountGuid);
            OnPropertyChanged(nameof(SelectedAccountName));
            // Recomputed because the selected account has just changed.
            DebitCreditResolution();
        }

        /// <summary>
        /// Rate of the currently selected list entry, read from the currency list rather than from
        /// the operation.
        /// </summary>
        public double InitialExternalOperationCurrencyValue => GetInitialCurrencyValue();
        
        /// <summary>
        /// Exact double comparison: any difference in the rate, however small, counts as a change
        /// and makes FillUsedPermissionsIdList request ChangeExternalOperationsCurrVal when the
        /// user lacks it and supervisors exist.
        /// </summary>
        public bool IsExternalOperationCurrencyValueChanged => CurrentExternalOperation.CurrencyValue != InitialExternalOperationCurrencyValue;
         
        /// <summary>
        /// Callback from the supervisor request with each requested permission and whether it was
        /// granted. A denied rate change does not stop the save: the rate text is reset to the
        /// model's stored rate and the loop goes on. A denied currency use or a denied transaction
        /// permission shows a message and stops without saving, and each entry takes only its first
        /// matching branch.
        /// </summary>
        private async void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType,bool> supervisorHasPermissions)
        {
            foreach (var Permission in supervisorHasPermissions)
            {
                if (Permission.Key == EmployeePermissionType.ChangeExternalOperationsCurrVal && !Permission.Value)
                {
                    // reset external operation currency value to original value
                    SelectedCurrencyValueText = CurrentExternalOperation.ExternalOperationModel.CurrencyValue.ToPrice();
                }
                else if(Permission.Key == EmployeePermissionType.UseCurrInOutTrns && !Permission.Value)
                {
                    ErrorMessageRequest(string.Format(AppResources.SuperVisorApprovalPriceUnitText,AppResources.ExternalOperationsCurrency,""));
                    return;
                }
                else if (Permission.Key == TransactionPermissionType && !Permission.Value)
                {
                    // show message that employee has not the authority and there is no supervisor
                    ErrorMessageRequest(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
                    return;
                }
            }
            // we reach here then the permission is ok and we can save transaction.
            CurrentExternalOperation.IsSupervisorApprovalUsed = supervisorHasPermissions.Count(p => p.Value == true) > 0;
            // Reached only when no blocking denial occurred; IsSupervisorApprovalUsed was just set
            // to true if at least one permission was granted.
            await HandelSavingExternalOperation();
        }

        private async Task SaveExternalOperationPermissions()
        {
            // Reads the permissions stored locally under this operation's GUID and sends them
            // through the remote service only when there is at least one.
            var externalOperationPermissions = SqlLiteDataRepository.OperationPermissionsService.GetOperationPermissions(CurrentExternalOperation.Guid);
            if(externalOperationPermissions!=null && externalOperationPermissions.Count>0)
                await DataRepository.OperationPermissionsService.SetOperationPermissions(externalOperationPermissions);
        }

        private void FillUsedPermissionsIdList()
        {
            // Cleared first so repeated Done presses do not keep permissions from an earlier
            // attempt.
            PermissionIdList.Clear();

            TransactionPermissions transactionPermissions = GetTransactionPermissions(SelectedTransaction);
            // Added whenever the user lacks the transaction permission, whether or not the station
            // has supervisors; the two currency permissions below are requested only when
            // supervisors exist.
            if (transactionPermissions.IsNeedSupervisorPermission)
            {
                TransactionPermissionType = transactionPermissions.PermissionType;
                PermissionIdList.Add(transactionPermissions.PermissionType);
            }
            // Using a non-default currency without UseCurrInOutTrns needs approval.
            if (!CurrentExternalOperation.Currency.IsDefault && !AllowChangeCurrency && Supervisor.IsStationContainsSupervisors())
                PermissionIdList.Add(EmployeePermissionType.UseCurrInOutTrns);
            if (IsExternalOperationCurrencyValueChanged && !AllowChangeExternalOperationsCurrVal && Supervisor.IsStationContainsSupervisors())
                PermissionIdList.Add(EmployeePermissionType.ChangeExternalOperationsCurrVal);
        }

        /// <summary>
        /// Needs Currencies to be loaded, which the constructor does; uses the same positional
        /// lookup as UpdateCurrentExternalOperationCurrency.
        /// </summary>
        private double GetInitialCurrencyValue()
        {
            var currencyKeys = Currencies.Keys.ToList();
            return currencyKeys.ElementAt(SelectedCurrencyIndex).Copy().CurrencyVal;
        }
        #endregion Operations
    }
}
