/*
 * Presents one external cash operation as a list-cell view model and supports editing it. Most
 * properties read and write straight through to the wrapped ExternalOperationModel and raise
 * change events for the display texts that depend on them. The constructor fills in the currency,
 * account name, debit side and supervisor flag from the in-memory repository and lookup services.
 * Copy records the current amount, direction and currency as the Prev snapshot, which
 * IsValidAmount and IsPrevAmountCanBeRemoved compare against shift cash. The delete command raises
 * OnExternalOperationCanceled with the operation's GUID.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using PosSmartDevices.Controls;

namespace PosSmartDevices.PageModels
{
    public class ExternalOperationViewModel : ViewCellViewModel
    {
        public Command OnDeleteCommand { get; set; }
        /// <summary>
        /// Starting with an empty delegate means OnDelete can invoke the event even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<Guid> OnExternalOperationCanceled = delegate { };
        /// <summary>
        /// Set by OnDelete to true on every platform except Android, where it is set to false.
        /// </summary>
        public bool isDeleteCalled = false;

        string _roundLocalizedNote = string.Empty;
        Color _accountTextColor = Color.Black;

        string _amountValueText;
        CurrencyItem _currency;
        double _equivalent;
        double _currencyValue;

        /// <summary>
        /// Edit snapshot: PrevAmount, WasItPayment and PrevCurrency hold the amount, direction and
        /// currency from before an edit. Copy fills them from the current Amount, IsPayment and
        /// Currency.
        /// </summary>
        bool _isEditMode = false;
        double _prevAmount;
        bool _wasItPayment;
        CurrencyItem _prevCurrency;

        string _selectedEquivalentText;

        public ExternalOperationModel ExternalOperationModel { get; private set; }

        public ExternalOperationViewModel(ExternalOperationModel externalOperationModel = null)
        {
                // A null argument is replaced with a fresh model, so every pass-through property
                // below always has a model to read and write.
                ExternalOperationModel = externalOperationModel == null ? new ExternalOperationModel() : externalOperationModel;

                var g = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.ShiftControlGUID;

            if (externalOperationModel != null)
            {
                // When no related currency matches the model's currency GUID, a copy of the
                // default currency is used instead.
                Currency = CurrenciesService.GetRelatedCurrencies().Where(c => c.CurGUID == externalOperationModel.CurrencyGUID).FirstOrDefault() ?? InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.Copy();
                // This must come after Currency. The Currency setter first copies the currency's
                // own rate into CurrencyValue, and this line then replaces it with the rate stored
                // on the operation. For example, a currency rate of 1.5 and a stored rate of 1.4
                // leave both CurrencyValue and Currency.CurrencyVal at 1.4.
                CurrencyValue = externalOperationModel.CurrencyValue;
                // Shows an account name when there is no customer, when the type is Expense, or
                // when the type is CentralCash; otherwise shows a customer or supplier name.
                if (!(!externalOperationModel.CustomerGUID.IsNullOrEmpty() && externalOperationModel.Type != (int)ExternalOperationType.Expense) ||
                    externalOperationModel.Type == (int)ExternalOperationType.CentralCash)
                {
                    // CreditAccount already reads from the model assigned above. When the shift's
                    // control account is the credit side, the other side, the debit account, is
                    // the name shown.
                    if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.ShiftControlGUID == CreditAccount)
                        AccountNameText = externalOperationModel.GetDebitAccountName();
                    else
                        AccountNameText = externalOperationModel.GetCreditAccountName();
                }
                else
                {

                    // The customer lookup comes first. A GUID with no customer is tried as a
                    // supplier, and the name is empty when neither is found.
                    if ((CustomersService.GetCustomer(externalOperationModel.CustomerGUID) == null))
                    {
                        Customer s = CustomersService.GetSupplier(externalOperationModel.CustomerGUID);
                        AccountNameText = s == null ? string.Empty : s.ToString();
                    }
                    else
                        AccountNameText = CustomersService.GetCustomer(externalOperationModel.CustomerGUID).ToString();
                }
                // True only when the shift's control account is on the debit side of this
                // operation.
                IsDebit = DebitAccount == InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.ShiftControlGUID;
            }
            else
            {
                // The Currency setter also pushes this item's rate into CurrencyValue.
                Currency = InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem;
            }
            // The flag is true only when at least one permission exists for this operation's GUID;
            // a null or empty result gives false.
            var permissions= OperationPermissionsService.GetOperationPermissions(ExternalOperationModel.GUID);
            IsSupervisorApprovalUsed = permissions!=null&& permissions.Count>0;
            OnDeleteCommand = new Command(OnDelete);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this fails when a payment exceeds the
        /// available cash, or when a receipt would leave the total negative. For example, with cash
        /// 100 a payment of 120 fails, and with cash 20 a receipt of -30 gives -10 and fails.
        /// </summary>
        public bool IsValidAmount(double currCurrencyShiftCash)
        {
            double cash = GetActualCash(currCurrencyShiftCash);
            if (IsPayment && cash < Amount || (!IsPayment && (Amount + cash) < 0))
                return false;
            return true;
        }

        /// <summary>
        /// Checks whether undoing the previous amount keeps shift cash at or above zero. For a
        /// payment, PrevAmount is added back; for a receipt it is
        /// subtracted. For example, cash 30 and receipt 50 gives -20.
        /// </summary>
        public bool IsPrevAmountCanBeRemoved(double prevCurrencyShiftCash)
        {
            double cash = 0;
            if (WasItPayment == false && PrevAmount > 0)
                cash = prevCurrencyShiftCash - PrevAmount;
            else
                cash = WasItPayment ? prevCurrencyShiftCash + PrevAmount : prevCurrencyShiftCash - PrevAmount;

            // Zero remaining cash passes; only a negative result fails.
            if (cash < 0)
                return false;
            return true;
        }

        /// <summary>
        /// In edit mode with an unchanged currency, this undoes the previous operation's effect on
        /// shift cash: a previous payment is added back and a previous receipt is subtracted. For
        /// example, shift cash 200 with a previous payment of 50 gives 250. Otherwise
        /// currentShiftCash is returned unchanged. PrevCurrency must be non-null whenever
        /// IsEditMode is true, because it is dereferenced here.
        /// </summary>
        private double GetActualCash(double currentShiftCash)
        {
            double amount = IsEditMode && PrevCurrency.CurGUID == Currency.CurGUID ? PrevAmount : Amount;
            double tempCash = WasItPayment ? currentShiftCash + amount : currentShiftCash - amount;
            double actualCash = IsEditMode && PrevCurrency.CurGUID == Currency.CurGUID ? tempCash : currentShiftCash;
            return actualCash;
        }

        /// <summary>
        /// The same Guid is passed to subscribers on every platform; only the isDeleteCalled value
        /// depends on the platform.
        /// </summary>
        void OnDelete()
        {
            isDeleteCalled = Device.RuntimePlatform != Device.Android;
            OnExternalOperationCanceled(Guid);
        }

        /// <summary>
        /// This property and the five identifier properties after it write straight to the model
        /// and raise no change event.
        /// </summary>
        public Guid Guid
        {
            get { return ExternalOperationModel.GUID; }
            set { ExternalOperationModel.GUID = value; }
        }

        public int Number
        {
            get { return ExternalOperationModel.Number; }
            set { ExternalOperationModel.Number = value; }
        }
        public Guid ShiftGuid
        {
            get { return ExternalOperationModel.ShiftGUID; }
            set { ExternalOperationModel.ShiftGUID = value; }
        }
        public Guid DebitAccount
        {
            get { return ExternalOperationModel.DebitAccountGUID; }
            set { ExternalOperationModel.DebitAccountGUID = value; }
        }
        public Guid CreditAccount
        {
            get { return ExternalOperationModel.CreditAccountGUID; }
            set { ExternalOperationModel.CreditAccountGUID = value; }
        }
        public Guid CustomerGUID
        {
            get { return ExternalOperationModel.CustomerGUID; }
            set { ExternalOperationModel.CustomerGUID = value; }
        }
        /// <summary>
        /// Equal values raise nothing. A change refreshes the derived texts but raises no event
        /// named Amount.
        /// </summary>
        public double Amount
        {
            get { return ExternalOperationModel.Amount; }
            set
            {
                if (ExternalOperationModel.Amount != value)
                {
                    ExternalOperationModel.Amount = value;
                    OnPropertyChanged("AmountText");
                    OnPropertyChanged("Equivalent");
                    OnPropertyChanged("SelectedEquivalentText");
                }
            }
        }
        public string AmountValueText
        {
            get
            {
                return _amountValueText;
            }
            set
            {
                // Null or empty text is ignored, so the previous text and Amount stay in place.
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _amountValueText, value);
                    double amount = _amountValueText.ConvertToDouble();
                    this.Amount = amount;
                }

            }
        }
        public DateTime Date
        {
            get { return ExternalOperationModel.Date; }
            set
            {
                if (ExternalOperationModel.Date != value)
                {
                    ExternalOperationModel.Date = value;
                    OnPropertyChanged("Date");
                }
            }
        }
        public string DateText
        {
            get
            {
                // hh is the 12-hour hour and the format has no AM/PM marker, so 14:05 shows as
                // 02:05.
                return string.Format("{0:hh:mm" + "    " + "dd/MM/yyyy}", Date).ToLocalizedString();
            }
        }
        public string Note
        {
            // The stored note is returned only for the None, OrderDownpayment and DriverCommission
            // generate states; other states read as empty. The setter writes to the model in every
            // state.
            get { return GenerateState.Equals(ExternalOperationGenerateState.None) || GenerateState.Equals(ExternalOperationGenerateState.OrderDownpayment) || GenerateState.Equals(ExternalOperationGenerateState.DriverCommission) ? ExternalOperationModel.Note : string.Empty; }
            set
            {
                if (ExternalOperationModel.Note != value)
                {
                    ExternalOperationModel.Note = value;
                    OnPropertyChanged("Note");
                }
            }
        }
        public string RoundLocalizedNote
        {
            // The getter works from the model's note with an argument of 60, not from the field
            // the setter writes.
            get { return ExternalOperationModel.Note.GetRoundLocalizedString(60); }
            set
            {
                SetProperty(ref _roundLocalizedNote, value.GetRoundLocalizedString(60), true);
            }
        }
        public CurrencyItem Currency
        {
            get { return _currency; }
            set
            {
                // value must be non-null, since its rate is read next. Assigning CurrencyValue
                // writes that same rate back into the item.
                SetProperty(ref _currency, value);
                CurrencyValue = _currency.CurrencyVal;
                OnPropertyChanged("Equivalent");
                OnPropertyChanged("SelectedEquivalentText");
            }
        }
        public double Equivalent
        {
            get
            {
                // The result is the rate times the amount, for example 10 at rate 3.75 gives 37.5.
                // The getter does not read the backing field the setter stores.
                return Currency.CurrencyVal * Amount;
            }
            set
            {
                SetProperty(ref _equivalent, value, true);
                OnPropertyChanged("SelectedEquivalentText");
            }
        }

        public double CurrencyValue
        {
            get { return _currencyValue; }
            set
            {
                // This writes into the currency item itself, so Currency must already be set. Any
                // other holder of the same CurrencyItem instance sees the new rate.
                Currency.CurrencyVal = value;
                SetProperty(ref _currencyValue, value, true);
                OnPropertyChanged("Equivalent");
                OnPropertyChanged("SelectedEquivalentText");
            }
        }

        public ExternalOperationState State
        {
            // The model stores enums as ints; the conversions here and in Type and GenerateState
            // are plain casts.
            get { return (ExternalOperationState)ExternalOperationModel.State; }
            set
            {
                if (ExternalOperationModel.State != (int)value)
                {
                    ExternalOperationModel.State = (int)value;
                    OnPropertyChanged("State");
                }
            }
        }
        public bool IsPayment
        {
            get { return ExternalOperationModel.IsPayment; }
            set
            {
                if (ExternalOperationModel.IsPayment != value)
                {
                    ExternalOperationModel.IsPayment = value;
                    OnPropertyChanged("IsPayment");
                }
            }
        }
        public ExternalOperationType Type
        {
            get { return (ExternalOperationType)ExternalOperationModel.Type; }
            set
            {
                if (ExternalOperationModel.Type != (int)value)
                {
                    ExternalOperationModel.Type = (int)value;
                    OnPropertyChanged("Type");
                }
            }
        }
        public ExternalOperationGenerateState GenerateState
        {
            get { return (ExternalOperationGenerateState)ExternalOperationModel.GenerateState; }
            set
            {
                if (ExternalOperationModel.GenerateState != (int)value)
                {
                    ExternalOperationModel.GenerateState = (int)value;
                    OnPropertyChanged("GenerateState");
                }
            }
        }
        [JsonIgnore]
        public string AccountNameText
        {
            get { return ExternalOperationModel.AccountNameText; }
            set
            {
                if (ExternalOperationModel.AccountNameText != value)
                {
                    ExternalOperationModel.AccountNameText = value;
                    OnPropertyChanged("AccountNameText");
                }
            }
        }
        [JsonIgnore]
        public bool IsDebit
        {
            get { return ExternalOperationModel.IsDebit; }
            set
            {
                if (ExternalOperationModel.IsDebit != value)
                {
                    ExternalOperationModel.IsDebit = value;
                    OnPropertyChanged("IsDebit");
                }
            }
        }
        [JsonIgnore]
        public bool IsReceive
        {
            get { return !IsPayment; }
        }

        #region Calculated properties
        [JsonIgnore]
        public double Equivelant { get { return (Amount * Currency.CurrencyVal); } }
        [JsonIgnore]
        public FormattedString AmountText { get { return Equivelant.GetFormattedDebitString(IsDebit); } }
        [JsonIgnore]
        public FormattedString CurrencyAmountText { get { return Currency.CurrencyVal == 1 ? string.Empty : Amount.GetFormattedCurrencyAmnountString(Currency.LocalizedName, Currency.CurrencyVal); } }
        [JsonIgnore]
        public string NumberText { get { return (GenerateState == ExternalOperationGenerateState.Closed || (int)GenerateState == 0) ? string.Format("{0}*", Number).ToLocalizedString() : Number.ToString().ToLocalizedString(); } }
        [JsonIgnore]
        public string GenerateStateNote { get { return (GenerateState == ExternalOperationGenerateState.Closed) ? RoundLocalizedNote : (int)GenerateState == 0 ? AppResources.OpenShiftTitle : string.Empty; } }
        #endregion



        [JsonIgnore]
        public Color AccountTextColor
        {
            get
            {
                return _accountTextColor;
            }
            set
            {
                SetProperty(ref _accountTextColor, value);
            }
        }
        [JsonIgnore]
        public bool IsEditMode
        {
            get
            {
                return _isEditMode;
            }
            set
            {
                SetProperty(ref _isEditMode, value);
            }
        }
        [JsonIgnore]
        public double PrevAmount
        {
            get
            {
                return _prevAmount;
            }
            set
            {
                SetProperty(ref _prevAmount, value);
            }
        }
        [JsonIgnore]
        public bool WasItPayment
        {
            get
            {
                return _wasItPayment;
            }
            set
            {
                SetProperty(ref _wasItPayment, value);
            }
        }
        [JsonIgnore]
        public CurrencyItem PrevCurrency
        {
            get
            {
                return _prevCurrency;
            }
            set
            {
                SetProperty(ref _prevCurrency, value);
            }
        }
        [JsonIgnore]
        public string SelectedEquivalentText
        {
            get
            {
                return Equivalent.ToPrice();
            }
            set
            {
                SetProperty(ref _selectedEquivalentText, value, true);
            }
        }

        /// <summary>
        /// This writes only to the model and raises no change event, so SupervisorText is not
        /// notified when it changes.
        /// </summary>
        [JsonIgnore]
        public bool IsSupervisorApprovalUsed { 
            get {
                return ExternalOperationModel.IsSupervisorApprovalUsed;
            }
            set
            {
                if (ExternalOperationModel.IsSupervisorApprovalUsed != value)
                {
                    ExternalOperationModel.IsSupervisorApprovalUsed = value;
                }
            }
        }

        [JsonIgnore]
        public string SupervisorText
        {
            get
            {
                return IsSupervisorApprovalUsed == true ? AppResources.SuperVisor : string.Empty;
            }
        }

        /// <summary>
        /// Restores the default cell look: gray text, black account text, the list background and
        /// the minus delete icon.
        /// </summary>
        public override void Reset()
        {
            TextColor = Color.Gray;
            AccountTextColor = Color.Black;
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            DeleteItemImageSource = ImageResourceExtension.GetImageSource("Minus.png");
        }

        /// <summary>
        /// The new instance starts from an empty model, and the initializer runs in order.
        /// ExternalOperationModel is assigned last, so it replaces the model that the earlier
        /// pass-through setters wrote into, and those values end up coming from the model copy.
        /// Currency, CurrencyValue, the colours and the edit snapshot stay in the view-model
        /// fields. PrevAmount, WasItPayment and PrevCurrency take the current values, ready for
        /// edit validation. The command and event subscribers are shared, and the command still
        /// calls the original instance's OnDelete.
        /// </summary>
        public ExternalOperationViewModel Copy()
        {
            return new ExternalOperationViewModel()
            {
                AccountNameText = AccountNameText,
                AccountTextColor = AccountTextColor,
                Amount = Amount,
                BackgroundColor = BackgroundColor,
                CreditAccount = CreditAccount,
                CustomerGUID = CustomerGUID,
                Date = Date,
                DebitAccount = DebitAccount,
                DeleteItemImageSource = DeleteItemImageSource,
                Guid = Guid,
                IsDebit = IsDebit,
                IsPayment = IsPayment,
                Note = Note,
                Number = Number,
                OnDeleteCommand = OnDeleteCommand,
                RoundLocalizedNote = RoundLocalizedNote,
                ShiftGuid = ShiftGuid,
                State = State,
                TextColor = TextColor,
                Type = Type,
                GenerateState = GenerateState,
                IsEditMode = IsEditMode,
                PrevAmount = Amount,
                WasItPayment = IsPayment,
                PrevCurrency = Currency.Copy(),
                OnExternalOperationCanceled = OnExternalOperationCanceled,
                isDeleteCalled = isDeleteCalled,
                Currency = Currency.Copy(),
                CurrencyValue = CurrencyValue,
                Equivalent = Equivalent,
                IsSupervisorApprovalUsed=IsSupervisorApprovalUsed,
                ExternalOperationModel = ExternalOperationModel.Copy()
            };
        }
    }
}
