/*
 * Drives a point-of-sale payment screen for one ticket. It builds the payment methods that can
 * settle the ticket, keeps the received total and the remaining or change amount in step as the
 * cashier enters values, and writes each entered value back into the ticket's own payment
 * collections. Initialize reads station flags and coupon settings, then InitializePaymentMethods
 * chooses a receive flow for sales or a pay-out flow for returned sales and negative exchange
 * tickets. Every method passes through AddPaymentMethod, which subscribes to it; a later
 * PaymentValue change runs UpdateExpectedChange, which re-sums the methods, sets ExpectedChange
 * (re-evaluating MarkAsPaidCommand) and pushes the totals back into each method. Amounts already
 * stored on the ticket are copied into the matching methods once those methods exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.DeviceInfo;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.PageModels.PaymentMethodsViewModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using PosSmartDevices.Extenstions;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using static PosSmartDevices.Data.SqlLiteDataRepository;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// View model for the payment page; SetProperty and OnPropertyChanged from ViewModelBase raise
    /// the binding notifications, and the inherited IsOnBackground flag feeds IsSalesmanEnable.
    /// </summary>
    public class PaymentPageModel : ViewModelBase
    {
        /// <summary>
        /// Set once in Initialize; ShowRecieveWindow and ShowPaymentWindow read these flags to
        /// decide which kinds of payment method to add.
        /// </summary>
        private bool _hasCashPaymentMethod;
        private bool _hasStoreCreditPaymentMethod;
        private bool _hasReturnCouponPaymentMethod;
        private bool _hasReturnCardPaymentMethod;
        private ExchangeTransactionViewModel ExchangeTransaction = null;
        #region Command

        /// <summary>
        /// Created in Initialize with CanMarkAsPaid as its can-execute check; it must exist before
        /// ExpectedChange is first assigned, because that setter calls ChangeCanExecute on it.
        /// </summary>
        private Command _markAsPaidCommand;

        public Command MarkAsPaidCommand
        {
            get { return _markAsPaidCommand; }
            set { SetProperty(ref _markAsPaidCommand, value); }
        }

        #endregion

        private TicketViewModel _currentTicket;

        public TicketViewModel CurrentTicket
        {
            get { return _currentTicket; }
            set { SetProperty(ref _currentTicket, value); }
        }

        /// <summary>
        /// Reads CurrentTicket without a null check, so it only gives a value once a ticket has
        /// been supplied.
        /// </summary>
        public string TicketNetText => CurrentTicket.Net.ToPrice();

        private ObservableCollection<PaymentMethod> _paymentMethods;

        public ObservableCollection<PaymentMethod> PaymentMethods
        {
            get { return _paymentMethods; }
            set { SetProperty(ref _paymentMethods, value); }
        }

        /// <summary>
        /// Ticket net minus the summed equivalents: positive means an amount is still due, negative
        /// means the payments exceed the net and the difference is owed back.
        /// </summary>
        private double _expectedChange;

        public double ExpectedChange
        {
            // Only the getter rounds; the backing field keeps the raw value assigned by
            // UpdateExpectedChange or UpdatePaymentMethods.
            get { return _expectedChange.ToRoundedPrice(); }
            set
            {
                SetProperty(ref _expectedChange, value);
                // Re-evaluates the mark-as-paid button and the header text on every assignment,
                // including assignments of an unchanged value.
                MarkAsPaidCommand.ChangeCanExecute();
                OnPropertyChanged(nameof(ExpectedLabelHeaderText));
            }
        }

        /// <summary>
        /// Overwritten by each CalculatePaymentAmount call; it is still 0 when the first methods
        /// are built, so their TotalRecieved starts at 0.
        /// </summary>
        public double TotalPaymentAmount { get; set; }
        /// <summary>
        /// The absolute value is shown because the sign is already expressed by the label that
        /// ExpectedLabelHeaderText picks.
        /// </summary>
        public string ExpectedChangeText => Math.Abs(ExpectedChange).ToPrice();

        /// <summary>
        /// Each read recomputes the sum through CalculatePaymentAmount, which also updates
        /// TotalPaymentAmount and raises change notifications for the expected header and paid
        /// button text.
        /// </summary>
        public string ReceivedLabelHeaderText => ReceivedLabelText + ": " + 
            CalculatePaymentAmount().ToPrice();

        /// <summary>
        /// Example: net 100 and received 120 give ExpectedChange -20, so the header reads
        /// RefundLabelText followed by 20; net 100 and received 60 give Remain followed by 40.
        /// </summary>
        public string ExpectedLabelHeaderText => (ExpectedChange >= 0 ? AppResources.Remain : RefundLabelText) + ": " + 
            ExpectedChangeText;

        /// <summary>
        /// False while the page is in the background; SetEnableMode raises this property's change
        /// when that flag flips.
        /// </summary>
        public bool IsSalesmanEnable => CurrentTicket.IsSalesmanChangeable && !IsOnBackground;

        private string _receivedLabelText;

        public string ReceivedLabelText
        {
            get { return _receivedLabelText; }
            set { SetProperty(ref _receivedLabelText, value); }
        }

        private string _refundLabelText;

        public string RefundLabelText
        {
            get { return _refundLabelText; }
            set { SetProperty(ref _refundLabelText, value); }
        }

        /// <summary>
        /// True only when the station has salesmen and the ticket type is Sales or ReturnedSales;
        /// every other ticket type hides the salesman picker.
        /// </summary>
        public bool IsSalesmanVisible => SalesmenService.StationHasSalesmen() &&
            (CurrentTicket.Type == (int)TicketType.Sales || CurrentTicket.Type == (int)TicketType.ReturnedSales) 
            ? true : false;

        private string _paidButtonText;

        public string PaidButtonText
        {
            get { return _paidButtonText; }
            set { SetProperty(ref _paidButtonText, value); }
        }

        private bool _isTransactionViewVisible = true;

        public bool IsTransactionViewVisible
        {
            get { return _isTransactionViewVisible; }
            set { SetProperty(ref _isTransactionViewVisible, value); }
        }

        private bool _isPaymentMethodViewVisible = false;

        public bool IsPaymentMethodViewVisible
        {
            get { return _isPaymentMethodViewVisible; }
            set { SetProperty(ref _isPaymentMethodViewVisible, value); }
        }

        private bool _isReturnCouponPaymentMethodViewVisible = false;

        public bool IsReturnCouponPaymentMethodViewVisible
        {
            get { return _isReturnCouponPaymentMethodViewVisible; }
            set { SetProperty(ref _isReturnCouponPaymentMethodViewVisible, value); }
        }

        /// <summary>
        /// Showing the print settings view disables the payment list and the ask-before-printing
        /// option, so both dependent properties are announced from this setter.
        /// </summary>
        private bool _isPrintSettingViewVisible = false;

        public bool IsPrintSettingViewVisible
        {
            get { return _isPrintSettingViewVisible; }
            set
            {
                SetProperty(ref _isPrintSettingViewVisible, value);
                OnPropertyChanged(nameof(IsAskBeforePrinting));
                OnPropertyChanged(nameof(IsPaymentMethodsListViewEnable));
            }
        }

        /// <summary>
        /// The list accepts input only while none of the three overlay views is shown.
        /// </summary>
        public bool IsPaymentMethodsListViewEnable => !IsPrintSettingViewVisible &&
            !IsPaymentMethodViewVisible && !IsReturnCouponPaymentMethodViewVisible;

        public bool IsAskBeforePrinting {
            get {
                return !IsPrintSettingViewVisible;
            }
        }

        /// <summary>
        /// Requires an exchange-from-sale or return-from-sale ticket and a non-empty customer GUID.
        /// </summary>
        public bool IsCustomerBalanceVisible => (CurrentTicket.IsSaleTicketForExchangeFromSale || CurrentTicket.IsReturnTicketReturnedFromSale)
            && !CurrentTicket.CustomerGuid.IsNullOrEmpty();

        /// <summary>
        /// Filled by GetCustomerBalance before any payment method is built and copied into each
        /// method as it is created.
        /// </summary>
        public double CustomerBalance { get; set; }

        /// <summary>
        /// Both arguments are optional; without a ticket, Initialize still sets the flags and
        /// command but builds no payment methods, so PaymentMethods remains null.
        /// </summary>
        public PaymentPageModel(TicketViewModel ticket = null, 
            ExchangeTransactionViewModel exchangeTransaction = null)
        {
            Initialize(ticket, exchangeTransaction);
        }

        /// <summary>
        /// Assigns the ticket, replaces MarkAsPaidCommand, reads the station flags and, for a
        /// non-null ticket, rebuilds PaymentMethods from scratch.
        /// </summary>
        internal void Initialize(TicketViewModel ticket,
            ExchangeTransactionViewModel exchangeTransaction)
        {
            //init data
            CurrentTicket = ticket;
            ExchangeTransaction = exchangeTransaction;
            OnPropertyChanged(nameof(TicketNetText));
            // A null settings object leaves the matching coupon or card flag false, so that kind
            // of payment method is never offered.
            PosSmartDevices.Models.StationReturnCouponSetting returnedCoupunSettings = InMemoryDataRepository.ReturnCouponSettings;
            StationReturnCouponSetting returnedCardSettings = InMemoryDataRepository.ReturnCardSettings;
            // Built here, ahead of InitializePaymentMethods, because any later ExpectedChange
            // assignment calls ChangeCanExecute on this command.
            MarkAsPaidCommand = new Command(() =>
            {
            },
                CanMarkAsPaid);

            //set has cash payment method flag
            _hasCashPaymentMethod = (InMemoryDataRepository.CurrentPosCard.PaymentMethods & (int)PosSmartDevices.Enum.PaymentMethods.Cash) != 0;
            // The POS card's PaymentMethods value is a bit mask; a method is enabled when its enum
            // bit is set, so a card with both the Cash and StoreCredit bits makes both flags true.
            _hasStoreCreditPaymentMethod = (InMemoryDataRepository.CurrentPosCard.PaymentMethods & (int)PosSmartDevices.Enum.PaymentMethods.StoreCredit) != 0;
            // Return coupons and return cards must be configured and marked as usable in payment
            // to be offered.
            _hasReturnCouponPaymentMethod = returnedCoupunSettings != null && returnedCoupunSettings.IsUsedInPayment;
            _hasReturnCardPaymentMethod = returnedCardSettings != null && returnedCardSettings.IsUsedInPayment;

            // UWP gets the large font, every other platform the extra-large one.
            LabelFontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.XLargeFontSize : ApplicationResourceDictionary.LargeFontSize;
            // For a general exchange sale ticket whose net is rounded, the exchange sale net is
            // taken from the exchange transaction, which must be non-null in that case.
            if (ticket != null && ticket.NetIsRounded && ticket.IsSaleTicketForGeneralExchange)
                ticket.ExchangeSaleTicketNet = exchangeTransaction.GetSaleTicketNet();

            // Each builder reads CurrentTicket, so methods are only built when a ticket is
            // present.
            if (ticket != null)
            {
                InitializePaymentMethods();
            }
            // InitializePaymentMethods can return at its first await, so the labels may still be
            // unset when these notifications run; their own setters notify again once the window
            // builders assign them.
            OnPropertyChanged(nameof(ReceivedLabelText));
            OnPropertyChanged(nameof(ReceivedLabelHeaderText));
            OnPropertyChanged(nameof(PaidButtonText));
            OnPropertyChanged(nameof(RefundLabelText));
            OnPropertyChanged(nameof(IsSalesmanEnable));
        }

        public double LabelFontSize { get; set; }

        /// <summary>
        /// Async void, so callers cannot await it: it resets the collection, subscribes to ticket
        /// changes, awaits the customer balance and only then chooses a flow; ticket types other
        /// than the two handled here get an empty list.
        /// </summary>
        public async void InitializePaymentMethods()
        {
            PaymentMethods = new ObservableCollection<PaymentMethod>();
            CurrentTicket.PropertyChanged += OnCurrentTicketPropertyChanged;
            CustomerBalance = await GetCustomerBalance();
            // Example: a Sales ticket that is an exchange sale with ExchangeSaleTicketNet -30
            // takes the pay-out window, because money goes back to the customer; the same ticket
            // with a net of 30 takes the receive window.
            if (CurrentTicket.Type == (int)TicketType.ReturnedSales || 
                CurrentTicket.IsExchangeSaleTicket && CurrentTicket.ExchangeSaleTicketNet < 0)
            {
                ShowPaymentWindow();
            }
            else if (CurrentTicket.Type == (int)TicketType.Sales)
                ShowRecieveWindow();
        }

        /// <summary>
        /// Receive flow; the three labels follow the sign of ExchangeSaleTicketNet, so a net of -30
        /// shows Paid, Restore and PayReturnedSales, while 0 or more shows Received, Refund and
        /// Receive.
        /// </summary>
        public void ShowRecieveWindow()
        {
            ReceivedLabelText = CurrentTicket.ExchangeSaleTicketNet >= 0 ?
                AppResources.Received : AppResources.Paid;
            RefundLabelText = CurrentTicket.ExchangeSaleTicketNet >= 0 ?
                AppResources.Refund : AppResources.Restore;
            PaidButtonText = CurrentTicket.ExchangeSaleTicketNet >= 0 ?
                AppResources.Receive : AppResources.PayReturnedSales;

            // Here TicketNet is the signed ticket net, while the pay-out window passes its
            // absolute value.
            if (_hasCashPaymentMethod)
                AddPaymentMethod(new CashPaymentMethod
                {
                    CurrentTicket = CurrentTicket,
                    TicketNet = CurrentTicket.Net,
                    TotalRecieved = TotalPaymentAmount,
                    TotalExpectedChange = ExpectedChange,
                    TempRemain = ExpectedChange,
                    IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                    CustomerBalance = CustomerBalance
                });

            // Store credit needs both the card's bit and the current user's SaleOfInstallments
            // permission.
            if (_hasStoreCreditPaymentMethod &&
                InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.SaleOfInstallments))
                AddPaymentMethod(new StoreCreditPaymentMethod
                {
                    CustomerGuid = CurrentTicket.CustomerGuid,
                    CurrentTicket = CurrentTicket,
                    TicketNet = CurrentTicket.Net,
                    TotalRecieved = TotalPaymentAmount,
                    TotalExpectedChange = ExpectedChange,
                    TempRemain = ExpectedChange,
                    IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                    CustomerBalance = CustomerBalance
                });

            // Methods are added in a fixed order: cash, store credit, currencies, bank cards, then
            // coupons and cards, which fixes their order in the list.
            AddCurrenciesPaymentMethods();
            AddBankCardsPaymentMethods();
            // Redeeming an existing return coupon or card is not offered while the POS card is in
            // offline mode.
            if (_hasReturnCouponPaymentMethod && !InMemoryDataRepository.CurrentPosCard.IsOfflineMode)
                AddRecieveCouponPaymentMethod(PosSmartDevices.Enum.PaymentMethods.ReturnCoupon);
            if (_hasReturnCardPaymentMethod && !InMemoryDataRepository.CurrentPosCard.IsOfflineMode)
                AddRecieveCouponPaymentMethod(PosSmartDevices.Enum.PaymentMethods.ReturnCard);
        }
        
        /// <summary>
        /// Pay-out flow for returned sales and negative exchanges; TicketNet is the absolute net,
        /// so each method works with a positive amount to hand back.
        /// </summary>
        public void ShowPaymentWindow()
        {
            ReceivedLabelText = AppResources.Paid;
            RefundLabelText = AppResources.Restore;
            PaidButtonText = AppResources.PayReturnedSales;

            // The returned-sales options gate cash and foreign currencies; reading .Value throws
            // if either option has no value.
            ReturenedSalesOptions retrunSaleOptions = ReturnedSalesOptionsService.GetReturnedSalesOptions();
            bool paymentWithCash = _hasCashPaymentMethod && retrunSaleOptions.bCash.Value;
            bool paymentForeignCurrencies = retrunSaleOptions.bForeignCurrencies.Value;

            // Bank cards are not offered in this flow, and coupons and cards are issued here
            // whatever the offline mode.
            if (paymentWithCash)
                AddPaymentMethod(new CashPaymentMethod
                {
                    CurrentTicket = CurrentTicket,
                    TicketNet = Math.Abs(CurrentTicket.Net),
                    TotalRecieved = TotalPaymentAmount,
                    TotalExpectedChange = ExpectedChange,
                    TempRemain = ExpectedChange,
                    IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                    CustomerBalance = CustomerBalance
                });

            if (_hasStoreCreditPaymentMethod &&
                InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.SaleOfInstallments))
                AddPaymentMethod(new StoreCreditPaymentMethod
                {
                    CustomerGuid = CurrentTicket.CustomerGuid,
                    CurrentTicket = CurrentTicket,
                    TicketNet = Math.Abs(CurrentTicket.Net),
                    TotalRecieved = TotalPaymentAmount,
                    TotalExpectedChange = ExpectedChange,
                    TempRemain = ExpectedChange,
                    IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                    CustomerBalance = CustomerBalance
                });

            if (paymentForeignCurrencies)
                AddCurrenciesPaymentMethods();

            if (_hasReturnCouponPaymentMethod)
                AddDelieverCouponPaymentMethod(PosSmartDevices.Enum.PaymentMethods.ReturnCoupon);

            if (_hasReturnCardPaymentMethod)
                AddDelieverCouponPaymentMethod(PosSmartDevices.Enum.PaymentMethods.ReturnCard);
        }

        /// <summary>
        /// Adds one method for each related currency that is not the default, provided the current
        /// user holds the UseCurrInMatTrns permission, then restores amounts already stored on the
        /// ticket.
        /// </summary>
        public void AddCurrenciesPaymentMethods()
        {
            var currencyItems = CurrenciesService.GetRelatedCurrencies().Where(x => !x.IsDefault);
            // Returns when the only related currency is the default one, which also skips the
            // restore step below.
            if (currencyItems == null || currencyItems.Count() == 0) return;

            foreach (var item in currencyItems)
            {
                if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.IsHasPermission(EmployeePermissionType.UseCurrInMatTrns) || item.IsDefault)
                    AddPaymentMethod(new CurrenciesPaymentMethod
                    {
                        CurrentTicket = CurrentTicket,
                        TicketNet = Math.Abs(CurrentTicket.Net),
                        TotalRecieved = TotalPaymentAmount,
                        BackgroundImageUrl = item.BackgroundImage,
                        CurrencyItem = item,
                        TempRemain = ExpectedChange,
                        IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                        CustomerBalance = CustomerBalance
                    });
            }
            // The handler stores cash, store credit and currency entries in this one collection,
            // so this loop can restore any of those three kinds.
            if (CurrentTicket.CurrencyPaymentMethods != null &&
                CurrentTicket.CurrencyPaymentMethods.Any())
            {
                foreach (var item in CurrentTicket.CurrencyPaymentMethods)
                {
                    // An entry matches a method with the same pay type and the same currency GUID.
                    var paymentMethod = PaymentMethods.FirstOrDefault(m => (int)m.PaymentMethodType == item.PayType && m.CurrencyItem.CurGUID == item.CurrencyGUID);
                    if (paymentMethod != null)
                    {
                        if (paymentMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.StoreCredit)
                        {
                            // The store credit method is given its customer's image as background
                            // when its amount is restored.
                            var oem = PaymentMethods.FirstOrDefault(m => m.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.StoreCredit) as StoreCreditPaymentMethod;
                            paymentMethod.BackgroundImageUrl = oem.GetCustomerImagePath();
                        }
                        // Setting PaymentValue fires the method's change handler, so each restored
                        // amount also recomputes ExpectedChange and writes the rounded value back
                        // into the same ticket entry.
                        paymentMethod.PaymentValue = item.Value.ToRoundedPrice();
                        // Restores the exchange rate saved with the entry, so the method's amount
                        // is valued at that rate rather than the current one.
                        paymentMethod.CurrencyItem.CurrencyVal = item.CurrencyVal;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one method per bank card held in memory, with no permission check, then restores
        /// amounts and check numbers saved on the ticket.
        /// </summary>
        public void AddBankCardsPaymentMethods()
        {
            var bankCardItems = InMemoryDataRepository.Bankcards;
            if (bankCardItems == null || bankCardItems.Count == 0) return;


            foreach (var item in bankCardItems)
            {
                AddPaymentMethod(new BankCardPaymentMethod
                {
                    CurrentTicket = CurrentTicket,
                    TicketNet = CurrentTicket.Net,
                    TotalRecieved = TotalPaymentAmount,
                    PaymentMethodName = item.LocalizedName,
                    BackgroundImageUrl = item.BackgroundImage,
                    BankCard = item,
                    IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                    CustomerBalance = CustomerBalance
                });
            }

            if (CurrentTicket.BankCardPaymentMethods != null &&
                CurrentTicket.BankCardPaymentMethods.Any())
            {
                foreach (var item in CurrentTicket.BankCardPaymentMethods)
                {
                    // Methods carry the card's localized name, so ticket entries are matched
                    // through the card name returned for their bank card GUID.
                    var cardName = BankCardsService.GetCardName(item.BankCardGUID);
                    var paymentMethod = PaymentMethods.FirstOrDefault(m => m.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.BankCards && m.PaymentMethodName == cardName);
                    if (paymentMethod != null)
                    {
                        paymentMethod.PaymentValue = item.Value.ToRoundedPrice();
                        paymentMethod.CheckNumberText = item.CheckNumber;
                    }
                }
            }
        }
        
        /// <summary>
        /// Issues a return coupon or return card to the customer; the enum value selects both the
        /// displayed name and the CouponType used to find a saved amount.
        /// </summary>
        public void AddDelieverCouponPaymentMethod(PaymentMethods paymentMethodType)
        {
            string paymentMethodName = paymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? AppResources.ReturnCoupon : AppResources.ReturnCard;
            CouponType couponType = paymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? CouponType.Coupon : CouponType.Card;

            ReturnCouponPaymentMethod paymentMethod = new ReturnCouponPaymentMethod(paymentMethodType)
            {
                PaymentMethodName = paymentMethodName,
                CurrentTicket = CurrentTicket,
                TicketNet = Math.Abs(CurrentTicket.Net),
                TotalRecieved = TotalPaymentAmount,
                TotalExpectedChange = ExpectedChange,
                TempRemain = ExpectedChange,
                IsCustomerBalanceVisible = IsCustomerBalanceVisible,
                CustomerBalance = CustomerBalance
            };

            AddPaymentMethod(paymentMethod);

            if(CurrentTicket.ReturnCouponPaymentMethods != null)
            {
                POSSDTicketReturnCoupon ticketItem = CurrentTicket.ReturnCouponPaymentMethods
                                                                    .FirstOrDefault(c => c.Type == (int)couponType);
                // The lookup goes through PaymentMethods rather than the new instance, because
                // AddPaymentMethod ignores a duplicate and the already-listed method must then
                // receive the amount.
                ReturnCouponPaymentMethod paymentModel = PaymentMethods.FirstOrDefault(m => m.PaymentMethodType == paymentMethodType)
                                                                    as ReturnCouponPaymentMethod;

                if(paymentModel != null && ticketItem != null)
                {
                    // This assignment runs after subscription, so it also triggers
                    // UpdateExpectedChange.
                    paymentModel.PaymentValue= ticketItem.Amount.ToRoundedPrice();
                }
            }
        }

        /// <summary>
        /// Redeems an existing coupon or card; fields are copied from the ticket's ReturnCoupon or
        /// ReturnCard before AddPaymentMethod subscribes, so filling them here raises no
        /// recalculation.
        /// </summary>
        public void AddRecieveCouponPaymentMethod(PaymentMethods paymentMethodType)
        {
            string paymentMethodName = paymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? AppResources.ReturnCoupon : AppResources.ReturnCard;
            CouponType couponType = (int)paymentMethodType == (int)PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? CouponType.Coupon : CouponType.Card;

            RecieveReturnCouponPaymentMethod paymentMethod = new RecieveReturnCouponPaymentMethod
            {
                CouponType = couponType,
                PaymentMethodName = paymentMethodName,
            };


            if (CurrentTicket.ReturnCouponPaymentMethods != null &&
                CurrentTicket.ReturnCouponPaymentMethods.Any())
            {
                var coupon = couponType == CouponType.Coupon ? CurrentTicket.ReturnCoupon : CurrentTicket.ReturnCard;
                if(coupon != null)
                {
                    paymentMethod.Code = coupon.Code;
                    paymentMethod.ExpireDaysCount = coupon.ExpiryDays.Value;
                    // Example: a coupon with a 30-day expiry expires 30 days after its transaction
                    // date; either nullable value being null makes .Value throw.
                    paymentMethod.ExpireDate = coupon.TransactionDate.Value.AddDays(coupon.ExpiryDays.Value);
                    paymentMethod.CustomerNameText = coupon.CustomerName;
                }
                POSSDTicketReturnCoupon item = CurrentTicket.ReturnCouponPaymentMethods
                                                                .FirstOrDefault(c => c.Type == (int)couponType);
                
                if(item != null)
                {
                    // The amount is taken unrounded, and the coupon object is attached only when a
                    // saved entry of that type exists.
                    paymentMethod.PaymentValue = item.Amount;
                    paymentMethod.Coupon = coupon;
                }
            }
            AddPaymentMethod(paymentMethod);
        }

        /// <summary>
        /// Dispatches by ticket type: ReturnedSales issues a coupon or card, Sales redeems one, any
        /// other type adds nothing.
        /// </summary>
        public void AddReturnCouponPaymentMethods(PaymentMethods paymentMethodType)
        {
            string paymentMethodName = paymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? AppResources.ReturnCoupon : AppResources.ReturnCard;
            CouponType couponType = (int)paymentMethodType == (int)PosSmartDevices.Enum.PaymentMethods.ReturnCoupon ? CouponType.Coupon : CouponType.Card;

            if (CurrentTicket.Type == (int)TicketType.ReturnedSales)
            {
                AddDelieverCouponPaymentMethod(paymentMethodType);
            }
            else if (CurrentTicket.Type == (int)TicketType.Sales)
            {
                AddRecieveCouponPaymentMethod(paymentMethodType);
            }
        }
        /// <summary>
        /// For exchange-from-sale tickets the balance is requested whatever the customer GUID; for
        /// return-from-sale tickets only when a GUID is set; every other ticket gets 0.
        /// </summary>
        public async Task<double> GetCustomerBalance()
        {
            if(CurrentTicket.IsSaleTicketForExchangeFromSale || (CurrentTicket.IsReturnTicketReturnedFromSale && 
                !CurrentTicket.CustomerGuid.IsNullOrEmpty()))
            {
                return await DataRepository.CustomersService.GetCustomerBalanceAsync(CurrentTicket.CustomerGuid);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// True only while an amount is still due.
        /// </summary>
        private bool CanAddPaymentMethod()
        {
            return ExpectedChange > 0;
        }

        /// <summary>
        /// Needs a zero remaining plus either a nonzero received total or a net that rounds to
        /// zero. UpdatePaymentMethods forces ExpectedChange to 0 when nothing is received, so net
        /// 50 with nothing entered fails the first test and passes only if the net is 0.
        /// </summary>
        private bool CanMarkAsPaid()
        {
            return ExpectedChange.IsEqual(0) && CalculatePaymentAmount() != 0 ||
                    ExpectedChange.IsEqual(0) && CurrentTicket.Net.ToRoundedPrice() == 0;
        }

        /// <summary>
        /// Keeps the store credit method's customer in step when the ticket's customer GUID or name
        /// changes; any exception raised while doing so is caught and ignored.
        /// </summary>
        private void OnCurrentTicketPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(CurrentTicket.CustomerGuid) || e.PropertyName == nameof(CurrentTicket.CustomerName))
                {
                    var sotreCredit = (PaymentMethods.FirstOrDefault(p => p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.StoreCredit) as StoreCreditPaymentMethod);
                    if(sotreCredit != null)
                        sotreCredit.CustomerGuid = CurrentTicket.CustomerGuid;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums each method's Equivalent, not its PaymentValue, stores the result in
        /// TotalPaymentAmount and announces the dependent header and button texts first.
        /// </summary>
        public double CalculatePaymentAmount()
        {
            OnPropertyChanged(nameof(ExpectedLabelHeaderText));
            OnPropertyChanged(nameof(PaidButtonText));
            TotalPaymentAmount = PaymentMethods.Sum(p => p.Equivalent);
            return TotalPaymentAmount;
        }

        /// <summary>
        /// A method with the same name, type and currency name as one already listed is ignored and
        /// not subscribed; both methods are read through CurrencyItem.Name for this comparison.
        /// </summary>
        public void AddPaymentMethod(PaymentMethod paymentMethod)
        {
            var paymnetMethod = PaymentMethods.FirstOrDefault(p => p.PaymentMethodName == paymentMethod.PaymentMethodName
                && p.PaymentMethodType == paymentMethod.PaymentMethodType
                    && p.CurrencyItem.Name == paymentMethod.CurrencyItem.Name);
            if (paymnetMethod != null)
                return;

            // This subscription is what links a method's later PaymentValue edits to the totals
            // and to the ticket's payment collections.
            paymentMethod.PropertyChanged += OnPaymnetMethodValueChanged;
            PaymentMethods.Add(paymentMethod);
        }

        /// <summary>
        /// Reacts only to PaymentValue: it first recomputes the totals, then mirrors the value into
        /// the ticket collection for the method's family, where zero removes the entry, a nonzero
        /// value updates an existing entry and otherwise adds a new one.
        /// </summary>
        private void OnPaymnetMethodValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PaymentMethod.PaymentValue))
            {
                UpdateExpectedChange();
                PaymentMethod payMethod = sender as PaymentMethod;
                // Defaults to Coupon and is switched to Card below, so it labels a newly added
                // entry correctly.
                CouponType couponType = CouponType.Coupon;
                if (payMethod != null)
                {
                    if (payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon || payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCard)
                    {
                        POSSDTicketReturnCoupon item = null;
                        // The ticket collections are created on first use, so an empty ticket can
                        // still record its first payment.
                        if (CurrentTicket.ReturnCouponPaymentMethods == null)
                            CurrentTicket.ReturnCouponPaymentMethods = new ObservableCollection<POSSDTicketReturnCoupon>();

                        if(payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon)
                            item = CurrentTicket.ReturnCouponPaymentMethods.FirstOrDefault(p => p.Type == (int)CouponType.Coupon);
                        else
                        {
                            couponType = CouponType.Card;
                            item = CurrentTicket.ReturnCouponPaymentMethods.FirstOrDefault(p => p.Type == (int)CouponType.Card);
                        }

                        if (item != null)
                        {
                            if (payMethod.PaymentValue != 0)
                            {
                                item.Amount = payMethod.PaymentValue.ToRoundedPrice();
                            }
                            else
                            {
                                // Dropping the entry at zero means the ticket only keeps methods
                                // that carry an amount.
                                CurrentTicket.ReturnCouponPaymentMethods.Remove(item);
                            }
                        }
                        else if (payMethod.PaymentValue != 0)
                        {

                            // A new entry takes the payment method's Guid as its own GUID and is
                            // marked as not a receipt.
                            CurrentTicket.ReturnCouponPaymentMethods.Add(new POSSDTicketReturnCoupon
                            {
                                GUID = payMethod.Guid,
                                Amount = payMethod.PaymentValue,
                                IsReceipt = false,
                                Type = (int)couponType
                            });
                        }
                    }
                    else if ((payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.Cash || payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.StoreCredit) ||
                            payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.Currencies)
                    {
                        
                        if (CurrentTicket.CurrencyPaymentMethods == null)
                            CurrentTicket.CurrencyPaymentMethods = new ObservableCollection<CurrencyPaymentMethodModel>();

                        // Entries are keyed by currency GUID and pay type, so cash and a currency
                        // payment in the same currency remain separate entries.
                        var item = CurrentTicket.CurrencyPaymentMethods.FirstOrDefault(p => p.CurrencyGUID == payMethod.CurrencyItem.CurGUID
                                                                                        && p.PayType == (int)payMethod.PaymentMethodType);
                        if (item != null)
                        {
                            if (payMethod.PaymentValue != 0)
                            {
                                item.Value = payMethod.PaymentValue.ToRoundedPrice();
                                // The current exchange rate is stored next to the value so
                                // AddCurrenciesPaymentMethods can restore it later.
                                item.CurrencyVal = payMethod.CurrencyItem.CurrencyVal;
                            }
                            else
                            {
                                CurrentTicket.CurrencyPaymentMethods.Remove(item);
                            }
                        }
                        else if (payMethod.PaymentValue != 0)
                        {

                            CurrentTicket.CurrencyPaymentMethods.Add(new CurrencyPaymentMethodModel
                            {
                                GUID = payMethod.Guid,
                                Value = payMethod.PaymentValue,
                                CurrencyGUID = payMethod.CurrencyItem.CurGUID,
                                CurrencyVal = payMethod.CurrencyItem.CurrencyVal,
                                PayType = (int)payMethod.PaymentMethodType
                            });
                        }
                    }
                    else if (payMethod.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.BankCards)
                    {
                        // A method of type BankCards is expected to be a BankCardPaymentMethod;
                        // the cast throws for any other class.
                        var bankCardMethod = (BankCardPaymentMethod)payMethod;

                        if (CurrentTicket.BankCardPaymentMethods == null)
                            CurrentTicket.BankCardPaymentMethods = new ObservableCollection<BankCardPaymentMethodModel>();

                        if (CurrentTicket.BankCardPaymentMethods != null)
                        {
                            // Bank card entries are keyed by the card's GUID, and the check number
                            // is kept with each value.
                            var item = CurrentTicket.BankCardPaymentMethods.FirstOrDefault(m => m.BankCardGUID == bankCardMethod.BankCard.GUID);
                            if (item != null)
                            {
                                if (payMethod.PaymentValue != 0)
                                {
                                    item.Value = payMethod.PaymentValue.ToRoundedPrice();
                                    item.CheckNumber = bankCardMethod.CheckNumberText;
                                }
                                else
                                    CurrentTicket.BankCardPaymentMethods.Remove(item);
                            }
                            else if (payMethod.PaymentValue != 0)
                                CurrentTicket.BankCardPaymentMethods.Add(new BankCardPaymentMethodModel
                                {
                                    GUID = payMethod.Guid,
                                    Value = payMethod.PaymentValue,
                                    BankCardGUID = bankCardMethod.BankCard.GUID,
                                    CheckNumber = bankCardMethod.CheckNumberText
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both sides are rounded before subtracting and near-zero results are snapped to 0;
        /// example: net 100 and received 60 give 40 still due.
        /// </summary>
        public void UpdateExpectedChange()
        {
            var change = CurrentTicket.Net.ToRoundedPrice() - CalculatePaymentAmount().ToRoundedPrice();
            ExpectedChange = change.IsEqual(0) ? 0 : change;
            UpdatePaymentMethods();
            // The received header is announced last so it shows the total computed for this
            // update.
            OnPropertyChanged(nameof(ReceivedLabelHeaderText));
        }
        
        /// <summary>
        /// Pushes the current net, the received total and a per-currency change into each method;
        /// example: 30 still due with a CurrencyVal of 1.5 gives that method an ExpectedChange of
        /// 20.
        /// </summary>
        public void UpdatePaymentMethods()
        {
            foreach (var paymentMethod in PaymentMethods)
            {
                paymentMethod.TicketNet = CurrentTicket.Net;
                // The sum is recomputed on each pass through the loop, and each call raises the
                // header notifications again.
                paymentMethod.TotalRecieved = CalculatePaymentAmount();
                if (paymentMethod.TotalRecieved == 0)
                {
                    // With nothing received the remaining amount is reset to 0, which also
                    // re-evaluates MarkAsPaidCommand through the setter.
                    ExpectedChange = 0;
                    paymentMethod.ExpectedChange = 0;
                }
                else
                    paymentMethod.ExpectedChange = ExpectedChange / paymentMethod.CurrencyItem.CurrencyVal;
            }
        }

        /// <summary>
        /// Virtual so it can be overridden; asks the shift service for the cash held in the current
        /// shift for the given currency.
        /// </summary>
        public async virtual Task<double> GetShiftCash(Guid currencyGuid)
        {
            return await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID, currencyGuid);
        }

        /// <summary>
        /// Money collected now: currencies, cash, bank cards and read-only return coupons, summed
        /// by Equivalent.
        /// </summary>
        public double GetCollectedValue()
        {
            return PaymentMethods.Where(p => p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.Currencies |
                                            p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.Cash |
                                            p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.BankCards |
                                            p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReadOnlyReturnCoupon).Sum(p => p.Equivalent);
        }

        /// <summary>
        /// Store credit settled later, summed by PaymentValue rather than Equivalent.
        /// </summary>
        public double GetLaterValue()
        {
            return PaymentMethods.Where(p => p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.StoreCredit).Sum(p => p.PaymentValue);
        }

        public double GetBankCardValue()
        {
            return PaymentMethods.Where(p => p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.BankCards).Sum(p => p.PaymentValue);
        }

        /// <summary>
        /// Return coupons, return cards and read-only return coupons, summed by PaymentValue.
        /// </summary>
        public double GetReturnCouponAndCardValue()
        {
            return PaymentMethods.Where(p => p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCard |
                                            p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReturnCoupon |
                                            p.PaymentMethodType == PosSmartDevices.Enum.PaymentMethods.ReadOnlyReturnCoupon).Sum(p => p.PaymentValue);
        }

        /// <summary>
        /// Passing false marks the page as in the background, which disables the salesman picker
        /// through IsSalesmanEnable.
        /// </summary>
        public void SetEnableMode(bool enable)
        {
            IsOnBackground = !enable;
            OnPropertyChanged(nameof(IsSalesmanEnable));
        }

        public void Dispose()
        {
        }
    }
}
