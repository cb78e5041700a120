/*
 * Runs the payment step for one ticket. A transaction panel shows the ticket, and tapping an entry
 * in the payment methods list opens an editor on a copy of that method. When the editor reports
 * Done, IsPaymentValid checks the amount, the list entry and the ticket are updated, and the
 * transaction panel comes back. The Paid button requires zero expected change and a valid ticket,
 * then either opens the print settings panel, whose confirm calls back into this page, or pays at
 * once. Four visibility flags on the page model choose which panel is shown, and OnDisappearing
 * removes the event subscriptions only once the ticket is paid or the user has left through the
 * transaction view.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.PrintDesigns;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.PageModels.PaymentMethodsViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class PaymentPage : ContentPageBase
    {
        #region Properties And data Members
        /// <summary>
        /// Set only when payment succeeds. OnDisappearing uses it to decide whether to tear down,
        /// and it is passed to paymentMethodView.Dispose.
        /// </summary>
        private bool IsTicketPaid = false;
        public PaymentPageModel ViewModel { get; set; }
        private MaterialViewModel _materialViewModel;
        /// <summary>
        /// The list entry currently highlighted. It is kept so the next tap can restore its colours
        /// and detach the editor handlers before another entry is chosen.
        /// </summary>
        private PaymentMethod selected;
        private TicketViewModel CurrentTicket;
        private ExchangeTransactionViewModel ExchangeTransaction;
        #endregion

        #region Views
        private TransactionView transactionView;
        private PaymentMethodView paymentMethodView;
        private ListView _paymentMethodsListView;
        #endregion
        /// <summary>
        /// Shared repository that supplies the current POS card's salesman and the current user's
        /// permissions.
        /// </summary>
        private readonly InMemoryDataRepository _inMemoryRepository = InMemoryDataRepository.GetInMemoryDataRepository();
        #region Constructor
        public PaymentPage(MaterialViewModel materialViewModel, TicketViewModel ticket)
        {
            InitializeComponent();
            // All wiring is in ReInitialize, which is public, so the same setup can be run again
            // on this instance with another ticket.
            ReInitialize(materialViewModel, ticket);
        }
        #endregion
        public void ReInitialize(MaterialViewModel materialViewModel, TicketViewModel ticket)
        {
            _materialViewModel = materialViewModel;
            CurrentTicket = ticket;
            ExchangeTransaction = _materialViewModel.ExchangeTransaction;
            // Factory.CreateViewModel is given three page model types and returns one of them as
            // PaymentPageModel. The same instance becomes both BindingContext and ViewModel. The
            // NoInternetConnectionEvent subscription made here is removed in OnDisappearing.
            BindingContext = ViewModel = Factory.CreateViewModel<PaymentPageModel, SqlLitePaymentPageModel, MixModePaymentPageModel>(CurrentTicket, ExchangeTransaction);            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            // The print settings view raises OnPayCurrentTicket when the user confirms, and this
            // page then performs the payment.
            printSettingView.ViewModel.OnPayCurrentTicket += OnPayCurrentTicketEventHandler;
            // The list must be built before the next lines, because they read
            // _paymentMethodsListView.IsEnabled.
            BuildTransactionView(ticket);
            BuildPaymentMethodView(ticket);
            BuildPaymentMethodsListView();
            // Handlers set these flags as a group to pick the visible panel, and the page starts
            // on the transaction panel.
            ViewModel.IsTransactionViewVisible = true;
            ViewModel.IsPaymentMethodViewVisible = false;
            ViewModel.IsReturnCouponPaymentMethodViewVisible = false;
            ViewModel.IsPrintSettingViewVisible = false;
            // The list is enabled only while the transaction or payment method panel is showing,
            // so here it starts enabled. After that, a ticket that is not a return from sale and
            // has no salesman gets a default one.
            _paymentMethodsListView.IsEnabled = ViewModel.IsTransactionViewVisible || ViewModel.IsPaymentMethodViewVisible; if (!ViewModel.CurrentTicket.IsReturnTicketReturnedFromSale
                && ViewModel.CurrentTicket.SalesmanGuid.IsNullOrEmpty())
            {
                // The default salesman comes from the current POS card.
                ViewModel.CurrentTicket.SalesmanGuid = _inMemoryRepository.CurrentPosCard.SalesmanGUID;
            }
        }
        #region Salesman Methods

        private void OnAddSalesmanClicked(object sender, EventArgs e)
        {
            // Taps are ignored on tickets whose salesman cannot be changed.
            if (!ViewModel.CurrentTicket.IsSalesmanChangeable)
                return;
            // The page stays disabled while the popup is open, and OnSalesmanPageClosed enables it
            // again.
            ViewModel.SetEnableMode(false);
            var listPage = new SalesmanListPage(ViewModel.CurrentTicket.GetSalesmanName(), OnSalesmanSelected);
            listPage.OnClose += OnSalesmanPageClosed;
            ShowPopupPage(listPage);
        }

        private void OnSalesmanPageClosed()
        {
            ViewModel.SetEnableMode(true);
        }
        private void OnSalesmanSelected(Guid Guid, string Name)
        {
            ViewModel.CurrentTicket.SalesmanGuid = Guid;
            // Guid.Empty means the salesman was cleared, so the name is blanked whatever Name
            // holds. For example, (Guid.Empty, "A") stores an empty name.
            ViewModel.CurrentTicket.SalesmanName = Guid.Empty == Guid ? string.Empty : Name;
        }

        #endregion

        #region Ticket Methods


        private async Task<ReturnCouponResultStatus> PayTicket()
        {
            // When the print settings panel is visible, printing follows whether a printer name is
            // selected. In every other case, including a null ViewModel, printing defaults to
            // true. The && binds before the ?: operator.
            bool isPrinting = ViewModel != null && ViewModel.IsPrintSettingViewVisible ? printSettingView.ViewModel.IsSelectPrinterName : true;

            ReturnCouponResultStatus saveState = await _materialViewModel.PayCurrentTicket(isPrinting);

            switch (saveState)
            {
                // IsTicketPaid is set before the modal is popped so OnDisappearing does the full
                // cleanup.
                case ReturnCouponResultStatus.Success:
                    IsTicketPaid = true;
                    await App.Navigator.Navigation.PopModalAsync();
                    break;
                // The message depends on whether the ticket carries a return coupon or a return
                // card. Statuses other than these three only return the status.
                case ReturnCouponResultStatus.Used:
                    if (CurrentTicket.ReturnCoupon != null)
                        ShowErrorMessage(AppResources.UsedCopunCode);
                    else
                        ShowErrorMessage(AppResources.UsedCardCode);
                    break;
                case ReturnCouponResultStatus.Expired:
                    if (CurrentTicket.ReturnCoupon != null)
                        ShowErrorMessage(AppResources.ReturnCouponExpired);
                    else
                        ShowErrorMessage(AppResources.ReturnCardExpired);
                    break;
            }
            // The caller uses the status to return to the transaction panel when payment fails.
            return saveState;
        }
        #endregion

        #region EventHandlers

        private async void OnPayCurrentTicketEventHandler()
        {
            // IsNewTransactionEnabled guards against re-entry. It is off during the await so a
            // second confirm cannot pay twice, and it is turned back on whatever the result.
            if (!printSettingView.ViewModel.IsNewTransactionEnabled)
                return;
            printSettingView.ViewModel.IsNewTransactionEnabled = false;
            ReturnCouponResultStatus state = await PayTicket();
            printSettingView.ViewModel.IsNewTransactionEnabled = true;
            // On failure the user goes back to the transaction panel to adjust the payments.
            if (state != ReturnCouponResultStatus.Success)
            {
                ViewModel.IsPrintSettingViewVisible = false;
                ViewModel.IsTransactionViewVisible = true;
            }
        }

        /// <summary>
        /// When the customer changes, the store credit tile refreshes its image and the customer is
        /// passed to print settings.
        /// </summary>
        private void OnCurrentTicketPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "CustomerGuid" || e.PropertyName == "CustomerName")
                {
                    var method = ViewModel.PaymentMethods.FirstOrDefault(p => p.PaymentMethodType == PaymentMethods.StoreCredit) as StoreCreditPaymentMethod;
                    if (method != null)
                    {
                        method.BackgroundImageUrl = method.GetCustomerImagePath();
                        OnPropertyChanged("BackgroundImageUrl");
                    }
                    // Value throws on a null CustomerGuid, and the empty catch absorbs it, so
                    // clearing the customer leaves print settings unchanged.
                    printSettingView.ViewModel.CustomerGuid = transactionView.CurrentTicket.CustomerGuid.Value;
                }
            }
            catch (Exception) { }
        }
        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }
        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        #endregion
        #region Payment methods

        /// <summary>
        /// Tapping an entry opens one of two editors, depending on the method type.
        /// </summary>
        private void OnPaymentMethodSelected(object sender, ItemTappedEventArgs args)
        {
            // Every method is Reset before the new selection is handled.
            foreach (var method in ViewModel.PaymentMethods)
                method.Reset();
            // The previous selection loses its highlight and its handlers before selected is
            // replaced.
            if (selected != null)
            {
                selected.ErrorMessageEvent -= ShowErrorMessage;
                paymentMethodView.ViewModel.OnPaymentMethodDone -= Method_OnPaymentMethodDone;
                paymentMethodView.ViewModel.OnPaymentMethodCancel -= Method_OnPaymentMethodCancel;
                selected.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                selected.TextColor = ApplicationResourceDictionary.ListItemTextColor;
            }

            selected = _paymentMethodsListView.SelectedItem as PaymentMethod;
            if (selected != null)
            {
                selected.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                selected.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;

                // Every type except ReadOnlyReturnCoupon is edited in the general
                // paymentMethodView.
                if (selected.PaymentMethodType != PaymentMethods.ReadOnlyReturnCoupon)
                {
                    // The old editor model is disposed and unhooked first, so a stale copy cannot
                    // raise Done on this page.
                    paymentMethodView.DisposeViewModel(false);
                    paymentMethodView.ViewModel.OnPaymentMethodDone -= Method_OnPaymentMethodDone;
                    paymentMethodView.ViewModel.OnPaymentMethodCancel -= Method_OnPaymentMethodCancel;
                    paymentMethodView.ViewModel = null;
                    // The editor works on a copy built from the total received so far and the
                    // ticket net. The list entry changes only when Done passes validation.
                    paymentMethodView.BindingContext = paymentMethodView.ViewModel = selected.Copy(ViewModel.CalculatePaymentAmount(), ViewModel.CurrentTicket.Net);
                    if (paymentMethodView.ViewModel.PaymentMethodType == PaymentMethods.StoreCredit)
                    {
                        // Without a customer, the method returns before the Done and Cancel
                        // handlers are attached and before the panel switches, so the transaction
                        // panel stays visible.
                        if (!CheckCustomerIsAssigned())
                        {
                            ShowErrorMessage(AppResources.MustSpecifyCustomer);
                            return;
                        }
                        var method = ViewModel.PaymentMethods.FirstOrDefault(p => p.PaymentMethodType == PaymentMethods.StoreCredit) as StoreCreditPaymentMethod;
                        method.BackgroundImageUrl = method.GetCustomerImagePath();
                    }

                    // These subscriptions are removed on the next tap or on a UWP dispose.
                    paymentMethodView.ViewModel.OnPaymentMethodDone += Method_OnPaymentMethodDone;
                    paymentMethodView.ViewModel.OnPaymentMethodCancel += Method_OnPaymentMethodCancel;

                    ViewModel.IsTransactionViewVisible = false;
                    ViewModel.IsPaymentMethodViewVisible = true;
                    ViewModel.IsReturnCouponPaymentMethodViewVisible = false;
                    ViewModel.IsPrintSettingViewVisible = false;
                }
                else
                {
                    // An entry of type ReadOnlyReturnCoupon that is not a
                    // RecieveReturnCouponPaymentMethod is ignored.
                    var returnPaymentMethod = selected as RecieveReturnCouponPaymentMethod;
                    if (returnPaymentMethod == null)
                        return;

                    // The return coupon editor gets a clone built from the same total received and
                    // ticket net.
                    returnCouponPaymentMethodView.BindingContext = returnCouponPaymentMethodView.ViewModel = returnPaymentMethod.Clone(ViewModel.CalculatePaymentAmount(), ViewModel.CurrentTicket.Net);
                    // Each handler is removed and then added, so each one is attached once to the
                    // new clone.
                    returnCouponPaymentMethodView.ViewModel.OnPaymentMethodDone -= Method_OnPaymentMethodDone;
                    returnCouponPaymentMethodView.ViewModel.OnPaymentMethodCancel -= Method_OnPaymentMethodCancel;
                    returnCouponPaymentMethodView.ViewModel.NoInternetConnectionEvent -= Method_NoInternetConnectionEvent;
                    returnCouponPaymentMethodView.ViewModel.ErrorMessageEvent -= Method_ErrorMessageEventHandller;
                    returnCouponPaymentMethodView.ViewModel.OnPaymentMethodDone += Method_OnPaymentMethodDone;
                    returnCouponPaymentMethodView.ViewModel.OnPaymentMethodCancel += Method_OnPaymentMethodCancel;
                    returnCouponPaymentMethodView.ViewModel.NoInternetConnectionEvent += Method_NoInternetConnectionEvent;
                    returnCouponPaymentMethodView.ViewModel.ErrorMessageEvent += Method_ErrorMessageEventHandller;
                    ViewModel.IsTransactionViewVisible = false;
                    ViewModel.IsPaymentMethodViewVisible = false;
                    ViewModel.IsReturnCouponPaymentMethodViewVisible = true;
                    ViewModel.IsPrintSettingViewVisible = false;
                }
            }
        }


        private void Method_ErrorMessageEventHandller(string msg)
        {
            ShowErrorMessage(msg);
        }
        private void Method_NoInternetConnectionEvent()
        {
            ShowNoInternetConnectionAlert();
        }
        /// <summary>
        /// Handles Done from either editor: it validates the value, applies it to the list entry,
        /// syncs return coupon data onto the ticket, and returns to the transaction panel.
        /// </summary>
        private async void Method_OnPaymentMethodDone(Guid methodGuid, double paymentValue, double remain, string CheckNumber, double currencyVal)
        {
            // The total is read before the update, so it holds the payments made before this one.
            var totalRecieved = ViewModel.CalculatePaymentAmount();
            // The editor holds a copy, so the real list entry is found by Guid. An unknown Guid
            // does nothing.
            var paymentMethod = ViewModel.PaymentMethods.FirstOrDefault(m => m.Guid == methodGuid);
            if (paymentMethod != null)
            {
                if (await IsPaymentValid(paymentMethod, paymentValue, CheckNumber))
                {
                    paymentMethod.UpdatePaymentValue(paymentValue, totalRecieved, remain, CheckNumber, currencyVal, ViewModel.CurrentTicket.Net);
                    if (paymentMethod.PaymentMethodType == PaymentMethods.ReadOnlyReturnCoupon)
                    {
                        var inListPayMethod = ViewModel.PaymentMethods.FirstOrDefault(p => p.Guid == paymentMethod.Guid && p.PaymentMethodType == PaymentMethods.ReadOnlyReturnCoupon)
                            as RecieveReturnCouponPaymentMethod;
                        if (inListPayMethod != null)
                        {
                            // Coupon details are copied from the editor to the list entry so the
                            // tile shows them.
                            inListPayMethod.Code = returnCouponPaymentMethodView.ViewModel.Code;
                            inListPayMethod.CustomerNameText = returnCouponPaymentMethodView.ViewModel.CustomerNameText;
                            inListPayMethod.ExpireDaysCount = returnCouponPaymentMethodView.ViewModel.ExpireDaysCount;
                            inListPayMethod.ExpireDate = returnCouponPaymentMethodView.ViewModel.ExpireDate;

                            // A resolved coupon becomes a receipt line on the ticket, typed by
                            // coupon kind.
                            if (returnCouponPaymentMethodView.ViewModel.Coupon != null)
                            {
                                var returnCouponPaymentMethod = new POSSDTicketReturnCoupon
                                {
                                    Amount = returnCouponPaymentMethodView.ViewModel.PaymentValue,
                                    ReturnCouponGUID = returnCouponPaymentMethodView.ViewModel.Coupon.GUID,
                                    Type = (int)inListPayMethod.CouponType,
                                    IsReceipt = true
                                };
                                if (CurrentTicket.ReturnCouponPaymentMethods == null)
                                    CurrentTicket.ReturnCouponPaymentMethods = new System.Collections.ObjectModel.ObservableCollection<POSSDTicketReturnCoupon>();
                                // Each coupon type keeps at most one line. For example, a coupon
                                // paid at 50 and then edited to 30 loses the 50 line before the 30
                                // line is added.
                                var foundedReturnCoupon = CurrentTicket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)inListPayMethod.CouponType);
                                if (foundedReturnCoupon != null)
                                    CurrentTicket.ReturnCouponPaymentMethods.Remove(foundedReturnCoupon);
                                inListPayMethod.PaymentValue = returnCouponPaymentMethodView.ViewModel.PaymentValue;
                                // With a zero value, no line of this type remains, because the old
                                // one was already removed.
                                if (inListPayMethod.PaymentValue != 0)
                                    CurrentTicket.ReturnCouponPaymentMethods.Add(returnCouponPaymentMethod);
                                else
                                    CurrentTicket.ReturnCouponPaymentMethods.Remove(returnCouponPaymentMethod);
                                // ReturnCoupon and ReturnCard on the ticket also select the
                                // messages PayTicket shows for Used and Expired.
                                if (inListPayMethod.CouponType == CouponType.Coupon)
                                    CurrentTicket.ReturnCoupon = returnCouponPaymentMethodView.ViewModel.Coupon;
                                else
                                    CurrentTicket.ReturnCard = returnCouponPaymentMethodView.ViewModel.Coupon;
                            }
                            else
                            {
                                // With no coupon in the editor, the ticket's coupon or card of
                                // this type is cleared along with its receipt line.
                                if (CurrentTicket.ReturnCouponPaymentMethods != null)
                                {
                                    if (inListPayMethod.CouponType == CouponType.Coupon)
                                    {
                                        CurrentTicket.ReturnCoupon = null;
                                        var couponPayMethod = CurrentTicket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Coupon);
                                        CurrentTicket.ReturnCouponPaymentMethods.Remove(couponPayMethod);
                                    }
                                    else
                                    {
                                        CurrentTicket.ReturnCard = null;
                                        var cardPayMethod = CurrentTicket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Card);
                                        CurrentTicket.ReturnCouponPaymentMethods.Remove(cardPayMethod);
                                    }
                                }
                            }
                        }
                    }
                    // Expected change is recomputed because OnPaidClicked requires it to be zero.
                    ViewModel.UpdateExpectedChange();
                    ViewModel.IsTransactionViewVisible = true;
                    ViewModel.IsPaymentMethodViewVisible = false;
                    ViewModel.IsReturnCouponPaymentMethodViewVisible = false;
                    ViewModel.IsPrintSettingViewVisible = false;
                }
            }
        }
        /// <summary>
        /// Cancel drops the edited copy and leaves the list entry untouched.
        /// </summary>
        private void Method_OnPaymentMethodCancel()
        {
            ViewModel.IsTransactionViewVisible = true;
            ViewModel.IsPaymentMethodViewVisible = false;
            ViewModel.IsReturnCouponPaymentMethodViewVisible = false;
            ViewModel.IsPrintSettingViewVisible = false;
        }

        /// <summary>
        /// Shows a message and returns false for the first failed rule. A zero payment skips every
        /// check and is valid, and any combination without a matching rule passes.
        /// </summary>
        private async Task<bool> IsPaymentValid(PaymentMethod paymentMethod, double paymentValue, string CheckNumber)
        {
            var _canReturnInForiegnCurrency = _inMemoryRepository.CurrentUser.IsHasPermission(EmployeePermissionType.AllowReturnByCurr);
            // A ticket counts as a return when its type is ReturnedSales or its exchange net is
            // negative. That choice picks the over-limit message.
            var isReturnTicket = ViewModel.CurrentTicket.Type == (int)TicketType.ReturnedSales || ViewModel.CurrentTicket.ExchangeSaleTicketNet < 0;
            var defferedAmountMessege = isReturnTicket ? AppResources.ReturnDefferedAmountGreaterThanTicketNet : AppResources.DefferedAmountGreaterThanTicketNet;
            // Deferred means later, bank card and return coupon or card values. The checks below
            // subtract the method's current value and add the new one, so an edit replaces rather
            // than adds. For example, with net 100, deferred 80 and this method at 30, a new 50
            // gives 100 and is accepted, while 51 gives 101 and is rejected.
            var totalDefferdAmount = ViewModel.GetLaterValue() + ViewModel.GetBankCardValue() + ViewModel.GetReturnCouponAndCardValue();
            if (paymentValue != 0)
            {
                // Cash or currency paid out on returns, account retrieve or negative exchange
                // cannot exceed the shift's cash in that currency.
                if ((paymentMethod.PaymentMethodType == PaymentMethods.Currencies || paymentMethod.PaymentMethodType == PaymentMethods.Cash)
                    && (ViewModel.CurrentTicket.Type == (int)TicketType.ReturnedSales ||
                        ViewModel.CurrentTicket.Type == (int)TicketType.AccountRetrieve ||
                        (ViewModel.CurrentTicket.IsExchangeSaleTicket && ViewModel.CurrentTicket.ExchangeSaleTicketNet < 0)))
                {
                    var currentShiftCash = await ViewModel.GetShiftCash(paymentMethod.CurrencyItem.CurGUID);
                    if (paymentValue > currentShiftCash)
                    {
                        ShowErrorMessage(AppResources.AmountMustBeLessThanCash);
                        return false;
                    }
                }
                // A negative currency amount is also capped by shift cash through its absolute
                // value. For example, -70 against a shift cash of 50 is rejected.
                if (paymentValue < 0 && paymentMethod.PaymentMethodType == PaymentMethods.Currencies)
                {
                    var currentShiftCash = await ViewModel.GetShiftCash(paymentMethod.CurrencyItem.CurGUID);
                    if (Math.Abs(paymentValue) > currentShiftCash)
                    {
                        ShowErrorMessage(AppResources.AmountMustBeLessThanCash);
                        return false;
                    }
                }
                // Store credit needs a customer, and the deferred total must stay within the
                // ticket net.
                if (paymentMethod.PaymentMethodType == PaymentMethods.StoreCredit)
                {
                    if (ViewModel.CurrentTicket.CustomerGuid == null || ViewModel.CurrentTicket.CustomerGuid == Guid.Empty)
                    {
                        ShowErrorMessage(AppResources.MustSpecifyCustomer);
                        return false;
                    }
                    else if (totalDefferdAmount - paymentMethod.PaymentValue + paymentValue > ViewModel.CurrentTicket.Net)
                    {
                        ShowErrorMessage(defferedAmountMessege);
                        return false;

                    }
                }
                else if (paymentMethod.PaymentMethodType == PaymentMethods.BankCards)
                {
                    // A method that is not a BankCardPaymentMethod is looked up with Guid.Empty. A
                    // missing card record returns false with no message.
                    var temp = paymentMethod as BankCardPaymentMethod;
                    var cardGuid = Guid.Empty;
                    if (temp != null)
                        cardGuid = temp.BankCard.GUID;
                    var bankcard = await SqlLiteDataRepository.BankCardsService.GetCardInfo(cardGuid);
                    if (bankcard == null)
                        return false;
                    // Negative bank card amounts skip these checks.
                    if (paymentValue > 0)
                    {
                        if (paymentValue < bankcard.MinimumBalance)
                        {
                            ShowErrorMessage(AppResources.PaymentAmountLessThanMinimumBalance + " \"" + bankcard.MinimumBalance.ToPrice() + "\"");
                            return false;
                        }

                        else if (totalDefferdAmount - paymentMethod.PaymentValue + paymentValue > ViewModel.CurrentTicket.Net)
                        {
                            ShowErrorMessage(defferedAmountMessege);
                            return false;
                        }
                        // Cards that force verification reject an empty number, and any number
                        // given must have exactly 6 characters.
                        if (bankcard.ForceVerificationNumber)
                        {
                            if(string.IsNullOrEmpty(CheckNumber))
                            {
                                ShowErrorMessage(AppResources.EnterBankCardVerificationNumber);
                                return false;
                            }
                        }
                        if (!string.IsNullOrEmpty(CheckNumber) && CheckNumber.Length != 6)
                        {
                            ShowErrorMessage(AppResources.InvalidBankCardVerificationNumber);
                            return false;
                        }
                    }
                }
                else if (paymentMethod.PaymentMethodType == PaymentMethods.ReturnCoupon || paymentMethod.PaymentMethodType == PaymentMethods.ReturnCard)
                {
                    if (totalDefferdAmount - paymentMethod.PaymentValue + paymentValue > ViewModel.CurrentTicket.Net)
                    {
                        ShowErrorMessage(defferedAmountMessege);
                        return false;
                    }
                }
                else if (paymentMethod.PaymentMethodType == PaymentMethods.ReadOnlyReturnCoupon)
                {
                    if (totalDefferdAmount - paymentMethod.PaymentValue + paymentValue > ViewModel.CurrentTicket.Net)
                    {
                        ShowErrorMessage(defferedAmountMessege);
                        return false;
                    }
                }
                else if (paymentMethod.PaymentMethodType == PaymentMethods.Cash)
                {
                    // Cash adds nothing deferred, so only the existing deferred total is compared
                    // with the net.
                    if (totalDefferdAmount > ViewModel.CurrentTicket.Net)
                    {
                        ShowErrorMessage(defferedAmountMessege);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Context Handlers
        /// <summary>
        /// Acts only when expected change IsEqual to 0. Collected and later values are written to
        /// the ticket before IsValid, so validation sees them.
        /// </summary>
        public void OnPaidClicked(object sender, EventArgs e)
        {
            if (!ViewModel.ExpectedChange.IsEqual(0))
                return;
            _materialViewModel.CurrentTicket.CollectedValue = ViewModel.GetCollectedValue();
            _materialViewModel.CurrentTicket.LaterValue = ViewModel.GetLaterValue();
            TicketValidationResult _validationResult = _materialViewModel.CurrentTicket.IsValid();
            if (_validationResult == TicketValidationResult.LaterValueWithoutCustomer)
            {
                ErrorMessageEventHandler(AppResources.MustSpecifyCustomer);
            }
            else if (_validationResult == TicketValidationResult.MustSetSalesman)
            {
                ErrorMessageEventHandler(AppResources.MustSpecifySalesman);
            }
            else
                InitilizePrintSettingView();
        }

        private async void InitilizePrintSettingView()
        {
            // Print design lookup uses the bill type of the repository's current ticket.
            // AskBeforePrinting opens the settings panel, and otherwise the ticket is paid at
            // once.
            var relatedPrintDesign = ViewModel.InMemoryDataRepository.GetRelatedPrintDesignByType(
                                     ViewModel.InMemoryDataRepository.CurrentTicket.BillTypeData.GUID,
                                     CustomePrintDesignType.TypeNone);
            if (relatedPrintDesign != null && relatedPrintDesign.AskBeforePrinting)
            {
                // Print settings get the ticket's customer, or Guid.Empty when there is none.
                if (!transactionView.CurrentTicket.CustomerGuid.IsNullOrEmpty())
                    printSettingView.ViewModel.CustomerGuid = transactionView.CurrentTicket.CustomerGuid.Value;
                else
                    printSettingView.ViewModel.CustomerGuid = Guid.Empty;
                printSettingView.ViewModel.Reinitialize();
                ViewModel.IsTransactionViewVisible = false;
                ViewModel.IsPaymentMethodViewVisible = false;
                ViewModel.IsPrintSettingViewVisible = true;

                // Passes the pay callback and bill type, so payment happens when the user confirms
                // in that panel.
                printSettingView.ReInitializePrintSettingsView(OnPayCurrentTicketEventHandler, ViewModel.CurrentTicket.BillTypeData.GUID);
            }
            else
            {
                await PayTicket();
            }
        }
        public int GetTicketNumber()
        {
            return ViewModel.CurrentTicket.Number.Value;
        }

        private bool CheckCustomerIsAssigned()
        {
            if (ViewModel.CurrentTicket.CustomerGuid == null || ViewModel.CurrentTicket.CustomerGuid == Guid.Empty)
                return false; // nobody is assigned,so return
            else
                return true;
        }
        #endregion

        #region Life cycle methods
        /// <summary>
        /// The error handler is added on each appearance and removed on each disappearance, so a
        /// returning page holds one subscription. Expected change is refreshed too.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.UpdateExpectedChange();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            // In any other case the subscriptions and child views are kept, so the page can appear
            // again intact.
            if (!IsTicketPaid && !transactionView._backToMaterialView)
                return;

            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            printSettingView.ViewModel.OnPayCurrentTicket -= OnPayCurrentTicketEventHandler;
            DisposePaymentMithodView();
            DisposeTransactionView();
            DisposePaymentMethodsListView();
        }

        #endregion

        #region Transaction methods
        /// <summary>
        /// The page follows ticket property changes through the transaction view until
        /// DisposeTransactionView unhooks them.
        /// </summary>
        private void BuildTransactionView(TicketViewModel ticket)
        {
            transactionView = new TransactionView();
            transactionView.CurrentTicket = ticket;
            transactionView.CurrentTicket.PropertyChanged += OnCurrentTicketPropertyChanged;
            TransactionViewContainer.Children.Add(transactionView);
        }
        private void DisposeTransactionView()
        {
            if (transactionView != null)
            {
                transactionView.CurrentTicket.PropertyChanged -= OnCurrentTicketPropertyChanged;
                TransactionViewContainer.Children.Remove(transactionView);
                transactionView = null;
            }
        }
        #endregion

        #region Payment methods
        private void BuildPaymentMethodView(TicketViewModel ticket)
        {
            paymentMethodView = new PaymentMethodView();
            paymentMethodView.ViewModel.CurrentTicket = ticket;
            paymentMethodView.ViewModel.OnPaymentMethodDone += Method_OnPaymentMethodDone;
            paymentMethodView.ViewModel.OnPaymentMethodCancel += Method_OnPaymentMethodCancel;
            paymentMethodViewContainer.Children.Add(paymentMethodView);
        }
        private void DisposePaymentMithodView()
        {
            // The view is disposed only on UWP. Other platforms keep it and its handlers.
            if (paymentMethodView != null && Device.RuntimePlatform == Device.UWP)
            {
                paymentMethodView.ViewModel.OnPaymentMethodDone -= Method_OnPaymentMethodDone;
                paymentMethodView.ViewModel.OnPaymentMethodCancel -= Method_OnPaymentMethodCancel;
                paymentMethodView.Dispose(IsTicketPaid);
                paymentMethodView.ViewModel = null;
                paymentMethodViewContainer.Children.Remove(paymentMethodView);
                paymentMethodView = null;
            }
        }
        /// <summary>
        /// The list is built in code with fixed 68-unit rows. IsEnabled is bound to
        /// IsPaymentMethodsListViewEnable on the page model.
        /// </summary>
        private void BuildPaymentMethodsListView()
        {
            _paymentMethodsListView = new ListView
            {
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.Single,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 68,
                HasUnevenRows = false
            };
            _paymentMethodsListView.ItemTemplate = new DataTemplate(() =>
            {
                return new PaymentMethodViewCell();
            });
            _paymentMethodsListView.SetBinding(IsEnabledProperty, "IsPaymentMethodsListViewEnable");
            _paymentMethodsListView.ItemTapped += OnPaymentMethodSelected;
            // Placed at column 0, row 4 of PaymentMethodMainLayout.
            PaymentMethodMainLayout.Children.Add(_paymentMethodsListView,0,4);
            InitPaymentMethodsListItemsSource();
        }
        private void InitPaymentMethodsListItemsSource()
        {
            // The items source is assigned once, and only when the page model has a PaymentMethods
            // collection.
            if (_paymentMethodsListView != null)
                if (_paymentMethodsListView.ItemsSource == null && ViewModel.PaymentMethods != null)
                    _paymentMethodsListView.ItemsSource = ViewModel.PaymentMethods;
        }
        private void DisposePaymentMethodsListView()
        {
            // The tap handler is always removed, but the list is cleared and detached only on UWP.
            _paymentMethodsListView.ItemTapped -= OnPaymentMethodSelected;
            if (_paymentMethodsListView != null && Device.RuntimePlatform == Device.UWP)
            {
                _paymentMethodsListView.ItemsSource = null;
                _paymentMethodsListView.ItemTemplate = null;
                PaymentMethodMainLayout.Children.Remove(_paymentMethodsListView);
                _paymentMethodsListView = null;
            }
        }
        #endregion
    }
}
