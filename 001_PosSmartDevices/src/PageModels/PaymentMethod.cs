/*
 * Base view model for one payment option on the payment screen. An amount typed into
 * PaymentValueText is parsed to PaymentValueDecimal and then to the double PaymentValue. The
 * PaymentValue setter updates TotalRecieved and ExpectedChange in local money and raises
 * notifications for every derived display text. Copy makes an editing copy primed with the
 * outstanding amount, and UpdatePaymentValue loads values from outside. OnDoneCommand and
 * OnCancelCommand report the outcome through the OnPaymentMethodDone and OnPaymentMethodCancel
 * events, and ClearCurrentTicket strips a ticket view model of its items and payment lists.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Plugin.Toasts;
using PosSmartDevices.Interfaces;
using System.Linq.Expressions;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;

namespace PosSmartDevices.PageModels
{
    public class PaymentMethod : ViewCellViewModel
    {
        private CurrencyItem _currencyItem;
        private string _currencyValueText;
        private string _backgroundImageUrl;
        private string _paymentMethodName;
        private string _paymentValueText;
        /// <summary>
        /// Holds the amount at the time Copy ran; IsOkButtonEnalbe compares against it, so OK is
        /// enabled only after the amount changes.
        /// </summary>
        public double StoredPaymentValue;
        private decimal _paymentValueDecimal;
        private double _paymentValue;
        public double _expectedChange;
        public Command OnDoneCommand { get; set; }
        public Command OnCancelCommand { get; set; }
        private double _totalRecieved;
        private double _totalExpectedChange;
        /// <summary>
        /// Read from the in-memory repository when each instance is created, and assigned as the
        /// initial CurrencyItem by the constructor.
        /// </summary>
        public CurrencyItem _defaultCurrency = InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem;
        /// <summary>
        /// Read once per instance; it decides whether a Currencies payment may hold a negative
        /// amount in the PaymentValue setter.
        /// </summary>
        public bool _canReturnInForiegnCurrency = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.AllowReturnByCurr);
        private string _checkNumberText;
        public CouponType _couponType;
        public int _expireDaysCount;
        public DateTime _expireDate;
        public double _customerBalance;


        /// <summary>
        /// The arguments are the method's Guid, PaymentValue, ExpectedChange, CheckNumberText and
        /// the currency rate, in that order, as passed by OnDone.
        /// </summary>
        public event Action<Guid, double, double, string, double> OnPaymentMethodDone;
        public event Action OnPaymentMethodCancel;

        private bool _isOkButtonEnalbe = false;
        public PaymentMethod()
        {
            Guid = Guid.NewGuid();
            // CurrencyItem is still null here, so the setter uses a rate of 1, and a value of 0
            // leaves TotalRecieved and ExpectedChange at 0.
            PaymentValue = 0;
            // A sales TicketViewModel built with null arguments, so CurrentTicket is not null when
            // PaymentMethodText or RefundLabelText read it before a real ticket is set.
            CurrentTicket = new TicketViewModel(null, null, null, TicketType.Sales, null);
            CurrencyItem = _defaultCurrency;
            // The image is written to the field directly, so no change notification is raised
            // during construction.
            if (CurrencyItem != null && !string.IsNullOrEmpty(CurrencyItem.BackgroundImage))
                _backgroundImageUrl = CurrencyItem.BackgroundImage;
            TotalRecieved = TicketNet = 0;
            TotalExpectedChange = 0;
            // Empty handlers let OnDone and OnCancel invoke the events without a null check.
            OnPaymentMethodDone += (a, c, d, e, f) => { };
            OnPaymentMethodCancel += () => { };
            OnDoneCommand = new Command(OnDone);
            OnCancelCommand = new Command(OnCancel);
            Reset();
        }

        public Guid Guid { get; set; }
        public CurrencyItem CurrencyItem
        {
            get => _currencyItem;
            set { SetProperty(ref _currencyItem, value, true); }
        }

        public string CurrencyValueText
        {
            get => _currencyValueText;
            set
            {
                // Null or empty text is ignored. Otherwise the parsed rate is written into
                // CurrencyItem.CurrencyVal without re-running the PaymentValue setter, so totals
                // are not recomputed.
                if (!String.IsNullOrEmpty(value))
                {
                    SetProperty(ref _currencyValueText, value);
                    double currencyValue = _currencyValueText.ConvertToDouble();
                    CurrencyItem.CurrencyVal = currencyValue;
                }

            }
        }
        public TicketViewModel CurrentTicket { get; set; }
        public string BackgroundImageUrl
        {
            get => _backgroundImageUrl;
            set { SetProperty(ref _backgroundImageUrl, value, true); }
        }
    
        public PaymentMethods PaymentMethodType { get; set; }
        public string PaymentMethodName
        {
            get => _paymentMethodName;
            set { SetProperty(ref _paymentMethodName, value); OnPropertyChanged(nameof(PaymentMethodText)); }
        }

        public string PaymentValueText
        {
            get => _paymentValueText;
            set
            {
                // Null or empty text is ignored, so clearing the entry keeps the previous amount.
                if (!String.IsNullOrEmpty(value))
                {
                    SetProperty(ref _paymentValueText, value);
                    decimal paymentValueDecimal = _paymentValueText.ConvertToDecimal();
                    PaymentValueDecimal = paymentValueDecimal;
                }
            }
        }
        public decimal PaymentValueDecimal
        {
            get => _paymentValueDecimal;
            set
            {
                SetProperty(ref _paymentValueDecimal, value);
                // The decimal is converted to double through its G17 string form; for example,
                // 12.5m becomes "12.5" and then 12.5.
                PaymentValue = Convert.ToDouble(value.ToString("G17"));
            }

        }
        public double PaymentValue
        {
            get => _paymentValue;
            set
            {
                // A negative value is forced to 0 for every type except store credit, bank cards,
                // return card, return coupon and foreign currency; foreign currency is still forced
                // to 0 when the user lacks the return-by-currency permission.
                if (value < 0 && ((PaymentMethodType != PaymentMethods.StoreCredit && PaymentMethodType != PaymentMethods.BankCards && PaymentMethodType != PaymentMethods.ReturnCard && PaymentMethodType != PaymentMethods.ReturnCoupon && PaymentMethodType != PaymentMethods.Currencies) || (PaymentMethodType == PaymentMethods.Currencies && !_canReturnInForiegnCurrency)))
                {
                    // This clamped branch leaves TotalRecieved and ExpectedChange as they were.
                    SetProperty(ref _paymentValue, 0, true);
                }
                else
                {
                    // A missing currency counts as rate 1. TotalRecieved runs before SetProperty
                    // so that PaymentValue still holds the old amount, and its old local
                    // contribution is swapped for the new one. Change is TempRemain minus the new
                    // local amount, expressed in this currency. For example, rate 3.75, TempRemain
                    // 100, old 0 and new 30 add 112.5 to TotalRecieved and give ExpectedChange
                    // (100 - 112.5) / 3.75 = -3.33.
                    double currencyValue = CurrencyItem == null ? 1 : CurrencyItem.CurrencyVal;
                    TotalRecieved = TotalRecieved - PaymentValue * currencyValue + (value * currencyValue);
                    ExpectedChange = (TempRemain - (value * currencyValue)) / currencyValue;
                    SetProperty(ref _paymentValue, value);
                }
                OnPropertyChanged(nameof(IsOkButtonEnalbe));
                OnPropertyChanged(nameof(Equivalent));
                OnPropertyChanged(nameof(EquivalentText));
                OnPropertyChanged(nameof(TotalExpectedChange));
                OnPropertyChanged(nameof(ExpectedChange));
                OnPropertyChanged(nameof(ExpectedChangetText));
                OnPropertyChanged(nameof(Refund));
                OnPropertyChanged(nameof(RefundtText));
            }
        }

        public double ExpectedChange
        {
            get => _expectedChange;
            set
            {
                SetProperty(ref _expectedChange, value);
                OnPropertyChanged(nameof(TotalExpectedChange));
                OnPropertyChanged(nameof(ExpectedChangetText));
                OnPropertyChanged(nameof(Refund));
                OnPropertyChanged(nameof(RefundtText));
                OnPropertyChanged(nameof(Equivalent));
                OnPropertyChanged(nameof(EquivalentText));
            }
        }
        /// <summary>
        /// Zero when change is zero or positive; otherwise it is the negative ExpectedChange
        /// itself, and RefundtText shows its absolute value.
        /// </summary>
        public double Refund
        {
            get => ExpectedChange >= 0 ? 0 : ExpectedChange;
        }
        /// <summary>
        /// PaymentValue converted to local money, so 20 at rate 3.75 gives 75.
        /// </summary>
        public double Equivalent
        {
            get => PaymentValue * CurrencyItem.CurrencyVal;
        }
        /// <summary>
        /// Each read recomputes the flag: it is true only when PaymentValue differs from
        /// StoredPaymentValue and is zero or more. The setter only stores the value and notifies.
        /// </summary>
        public bool IsOkButtonEnalbe
        {
            get
            {
                _isOkButtonEnalbe = !Equals(PaymentValue, StoredPaymentValue) && PaymentValue >= 0;
                return _isOkButtonEnalbe;
            }
            set
            {
                SetProperty(ref _isOkButtonEnalbe, value);
                OnPropertyChanged(nameof(IsOkButtonEnalbe));
            }
        }
        /// <summary>
        /// Builds the label with the currency name in parentheses. Return coupon and return card
        /// use fixed texts, and store credit shows the ticket's customer name, or nothing when no
        /// customer is set. Every other type shows PaymentMethodName.
        /// </summary>
        public virtual string PaymentMethodText
        {
            get => PaymentMethodType == PaymentMethods.ReturnCoupon ? AppResources.ReturnCouponText + " (" + CurrencyItem.LocalizedName + ")" :
                (PaymentMethodType == PaymentMethods.ReturnCard ? AppResources.ReturnCardText + " (" + CurrencyItem.LocalizedName + ")" :
                (PaymentMethodType == PaymentMethods.StoreCredit ? ((CurrentTicket.CustomerGuid != null && CurrentTicket.CustomerGuid != Guid.Empty) ? CurrentTicket.CustomerName : string.Empty) : PaymentMethodName) + " (" + CurrencyItem.LocalizedName + ")");
        }
        public string ExpectedChangetText
        {
            // Blank unless change is positive.
            get => ExpectedChange <= 0 ? string.Empty : ExpectedChange.ToPrice();
        }
        public string RefundtText
        {
            get => Refund >= 0 ? string.Empty : (Math.Abs(Refund).ToPrice());
        }
        public string RefundLabelText
        {
            // Shows Restore for returned-sales tickets and for exchange tickets with a negative
            // exchange net; otherwise it shows Refund.
            get => (CurrentTicket.IsExchangeSaleTicket && CurrentTicket.ExchangeSaleTicketNet < 0) || CurrentTicket.Type == (int)TicketType.ReturnedSales ? AppResources.Restore : AppResources.Refund;
        }
        public string EquivalentText
        {
            // Shown only for a rate other than 1 and a non-zero amount.
            get => CurrencyItem.CurrencyVal != 1 && PaymentValue != 0 ? Equivalent.ToPrice() : string.Empty;
        }
        public double TicketNet { get; set; }
        public double TotalRecieved
        {
            get => _totalRecieved;
            set
            {
                SetProperty(ref _totalRecieved, value);
                OnPropertyChanged(nameof(TotalExpectedChange));
                OnPropertyChanged(nameof(ExpectedChange));
                OnPropertyChanged(nameof(ExpectedChangetText));
                OnPropertyChanged(nameof(Refund));
                OnPropertyChanged(nameof(RefundtText));
            }
        }
        public double TempRemain { get; set; }
        public double TotalExpectedChange
        {
            // Computed on every read from TicketNet, TotalRecieved and the rate, not from the
            // stored field; for example, net 200, received 125 and rate 2.5 give (200 - 125) / 2.5
            // = 30.
            get => (TicketNet - TotalRecieved) / CurrencyItem.CurrencyVal;
            set
            {
                SetProperty(ref _totalExpectedChange, value);
                OnPropertyChanged(nameof(ExpectedChange));
                OnPropertyChanged(nameof(ExpectedChangetText));
                OnPropertyChanged(nameof(Refund));
                OnPropertyChanged(nameof(RefundtText));
                OnPropertyChanged(nameof(EquivalentText));
            }
        }
        public string CheckNumberText
        {
            get => _checkNumberText;
            set
            {
                SetProperty(ref _checkNumberText,value);
            }
        }

        public CouponType CouponType
        {
            get => _couponType;
            set
            {
                SetProperty(ref _couponType, value);
                OnPropertyChanged(nameof(PaymentMethodText));
            }
        }

        public int ExpireDaysCount
        {
            get => _expireDaysCount;
            set
            {
                SetProperty(ref _expireDaysCount, value);
                OnPropertyChanged(nameof(ExpireDaysCountText));
            }
        }
        public string ExpireDaysCountText
        {
            get => ExpireDaysCount.ToQty();
        }

        public DateTime ExpireDate
        {
            get => _expireDate;
            set
            {
                SetProperty(ref _expireDate, value);
                OnPropertyChanged(nameof(ExpireDateText));
            }
        }

        public string ExpireDateText
        {
            // Blank when no date is set (DateTime.MinValue) or the day count is zero; otherwise it
            // is dd/MM/yyyy passed through ToLocalizedString.
            get => DateTime.MinValue == ExpireDate ? "" : (ExpireDaysCount == 0 ? string.Empty : ExpireDate.ToString("dd/MM/yyyy").ToLocalizedString());

        }

        public int CheckNumber { get; set; }
        public double LabelFontSize { get => ApplicationResourceDictionary.XLargeFontSize; }
        public bool IsCustomerBalanceVisible { get; set; }
        public double CustomerBalance
        {
            get => _customerBalance;
            set
            {
                SetProperty(ref _customerBalance, value);
            }
        }
        public string CustomerBalanceText
        {
            // Shows the absolute balance in this method's currency, tagged Debit when positive,
            // Creditor when negative and untagged when zero; -150 at rate 1.5 shows 100
            // (Creditor).
            get => (Math.Abs(CustomerBalance / CurrencyItem.CurrencyVal)).ToPrice() + " " + (CustomerBalance==0 ? string.Empty : "(" + (CustomerBalance > 0 ? AppResources.Debit : AppResources.Creditor) + ")");
        }

     

        protected void OnDone()
        {

            // The rate travels with the amount, so the receiver can convert PaymentValue and
            // ExpectedChange to local money.
            OnPaymentMethodDone(Guid, PaymentValue, ExpectedChange, CheckNumberText, CurrencyItem.CurrencyVal);
        }
        private void OnCancel()
        {
            OnPaymentMethodCancel();
        }

        /// <summary>
        /// The rate must be set before PaymentValue, because its setter uses it.
        /// ExpectedChange then overrides the change that the PaymentValue setter computed.
        /// </summary>
        public bool UpdatePaymentValue(double paymentValue, double recievedTotal, double remain, string checkNumber, double currencyVal, double ticketNet)
        {
            TicketNet = ticketNet;
            CheckNumberText = checkNumber;
            CurrencyItem.CurrencyVal = currencyVal;
            // The PaymentValue setter below then moves TotalRecieved by the change in this
            // method's amount: recievedTotal 100, old value 20 and new 30 at rate 1 end at 110.
            TotalRecieved = recievedTotal;
            PaymentValue = paymentValue;
            ExpectedChange = remain;
            OnPropertyChanged(nameof(TotalExpectedChange));
            OnPropertyChanged(nameof(ExpectedChange));
            // Raises the OK-button notification; the getter still recomputes the real state on
            // each read.
            IsOkButtonEnalbe = false;
            return true;
        }
        /// <summary>
        /// Recomputes change for a new rate without touching TotalRecieved; TempRemain 100, value
        /// 20 and rate 4 give (100 - 80) / 4 = 5.
        /// </summary>
        public void RecalculateValues(double currencyValue)
        {
            ExpectedChange = (TempRemain - (PaymentValue * currencyValue)) / currencyValue;
        }
        /// <summary>
        /// Restores the default text and background colours; the constructor calls it too.
        /// </summary>
        public override void Reset()
        {
            TextColor = Color.Black;
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
        }
        /// <summary>
        /// Makes an editing copy for the given totals. TempRemain adds this method's own local
        /// contribution back to the outstanding amount, so the copy sees what is left before this
        /// payment. For example, net 200, received 150 and value 20 at rate 2.5 give 50 + 50 = 100.
        /// </summary>
        public PaymentMethod Copy(double totalRecieved, double ticketNet)
        {
            // Initializer order matters. CurrencyItem is copied before CurrencyValueText writes
            // the rate into it, and the type and TempRemain are set before PaymentValue runs its
            // setter. TotalRecieved then replaces the setter's running total, and
            // StoredPaymentValue is set last so OK starts disabled.
            return new PaymentMethod()
            {
                Guid = Guid,
                CurrencyItem = CurrencyItem.Copy(),
                CurrentTicket = CurrentTicket,
                CurrencyValueText = CurrencyItem.CurrencyVal.ToPrice(),
                CheckNumberText = CheckNumberText,
                PaymentMethodName = PaymentMethodName,
                PaymentMethodType = PaymentMethodType,
                CouponType = CouponType,
                BackgroundImageUrl = BackgroundImageUrl,
                TempRemain = (ticketNet - totalRecieved) + (PaymentValue * CurrencyItem.CurrencyVal),
                PaymentValue = PaymentValue,
                TicketNet = ticketNet,
                TotalRecieved = totalRecieved,
                ExpireDaysCount= ExpireDaysCount,
                ExpireDate=ExpireDate,
                IsCustomerBalanceVisible=IsCustomerBalanceVisible,
                CustomerBalance=CustomerBalance,
                StoredPaymentValue = PaymentValue
            };
        }
        /// <summary>
        /// Items are taken from the end of model.TicketItems and passed to deleteTicketItem, which
        /// removes them from CurrentTicket's lists. Payment lists are then emptied, items and the
        /// ticket model are dropped, and a full garbage collection is forced.
        /// </summary>
        public void ClearCurrentTicket(TicketViewModel model)
        {
            if (model == null)
                return;
            if (model.TicketItems != null)
            {
                int count = model.TicketItems.Count;
                int i = 0;
                bool escape = false;
                // Count >= 0 is always true, so the loop ends only through the escape flag, which
                // is set once the last index reaches -1.
                while (model.TicketItems.Count >= 0 && !escape)
                {
                    i = model.TicketItems.Count - 1;
                    if (i >= 0)
                    {
                        TicketItemViewModel offer = model.TicketItems[i];
                        deleteTicketItem(offer);
                        offer.TicketItemModel = null;
                        offer = null;
                    }
                    else
                        escape = true;
          
                }
            }

            // Each payment list is cleared and set to null only when it has entries; an empty list
            // is left in place.
            if (model.CurrencyPaymentMethods != null && model.CurrencyPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.CurrencyPaymentMethods.Count; i++)
                {
                    CurrencyPaymentMethodModel currencyPaymentMethod = model.CurrencyPaymentMethods[i];
                    currencyPaymentMethod = null;
                }
                model.CurrencyPaymentMethods.Clear();
                model.CurrencyPaymentMethods = null;
            }

            if (model.BankCardPaymentMethods != null && model.BankCardPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.BankCardPaymentMethods.Count; i++)
                {
                    BankCardPaymentMethodModel bankCardPaymentMethod = model.BankCardPaymentMethods[i];
                    bankCardPaymentMethod = null;
                }
                model.BankCardPaymentMethods.Clear();
                model.BankCardPaymentMethods = null;
            }

            if (model.ReturnCouponPaymentMethods != null && model.ReturnCouponPaymentMethods.Count > 0)
            {
                for (int i = 0; i < model.ReturnCouponPaymentMethods.Count; i++)
                {
                    POSSDTicketReturnCoupon returnCouponPaymentMethod = model.ReturnCouponPaymentMethods[i];
                    returnCouponPaymentMethod = null;
                }
                model.ReturnCouponPaymentMethods.Clear();
                model.ReturnCouponPaymentMethods = null;
            }
            if (model.TicketItems!=null)
            {
                model.TicketItems.Clear();
                model.TicketItems = null;
            }
            model.TicketModel = null;
            model = null;
            GC.Collect();
        }
        /// <summary>
        /// Removes the item from CurrentTicket's view-model list and from its TicketModel list,
        /// then unsubscribes the item's events; CurrentTicket and its TicketModel must both be set.
        /// </summary>
        private void deleteTicketItem(TicketItemViewModel ticketItemToDelete)
        {
            CurrentTicket.TicketItems.Remove(ticketItemToDelete);
            CurrentTicket.TicketModel.TicketItems.Remove(ticketItemToDelete.TicketItemModel);

            ticketItemToDelete.EventsUnSubscribe();
            ticketItemToDelete = null;

        }



    }
}
