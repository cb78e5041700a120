/*
 * Takes cash payment for the current ticket. The amount typed on the numbers pad goes to the view
 * model's pay call. After that, either the ticket is saved at once (when payment stages are
 * reduced) or a print-settings column appears and its pay callback saves the ticket. A successful
 * save marks the page paid and pops the modal. The page can be reused through ReInitialize, which
 * rebinds the pad, the transaction view and the print view to the new ticket. OnDisappearing tears
 * these links down only after a payment or a return to the material view.
 */
using System;
using System.Threading.Tasks;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Enum;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Data;
using PosSmartDevices.Utilities;
using PosSmartDevices.Models.PrintDesigns;
using Xamarin.Forms;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages
{
    public partial class CashPage : Base.ContentPageBase
    {
        #region Private Members

        /// <summary>
        /// Set to true only after a successful save; OnDisappearing reads it to decide whether to
        /// unhook handlers and drop the view models.
        /// </summary>
        private bool m_isTicketPaid;
        private TransactionView transactionView;
        /// <summary>
        /// True while the print-settings column is shown; OnBackButtonPressed blocks the back
        /// button during that time.
        /// </summary>
        private bool _printingViewIsVisible;
        /// <summary>
        /// Guid of the ticket whose paid value is in the pad. It starts as Guid.Empty, so the first
        /// real ticket counts as a different ticket and its paid value is cleared.
        /// </summary>
        private Guid _currentTicketGuid = Guid.Empty;

        #endregion

        #region Public Properties
        public CashPageViewModel ViewModel { get; set; }

        #endregion

        #region Constructor

        public CashPage(MaterialViewModel materialViewModel)
        {
            InitializeComponent();
            ReInitialize(materialViewModel);

        }

        /// <summary>
        /// A view model exists only until a paid leave sets it to null, so the next call goes
        /// through the Factory branch and builds a new one. Otherwise the existing one is pointed
        /// at the new material view model and ticket.
        /// </summary>
        public void ReInitialize(MaterialViewModel materialViewModel)
        {
            if (ViewModel == null)
                BindingContext = ViewModel = Factory.CreateViewModel<CashPageViewModel, SqlLiteCashPageViewModel, MixModeCashPageViewModel>(materialViewModel, materialViewModel.CurrentTicket);
            else
            {
                ViewModel.MaterialViewModel = materialViewModel;
                ViewModel.CurrentTicket = materialViewModel.CurrentTicket;
            }

            // A ticket with no salesman gets the POS card's salesman, unless it is a return ticket
            // returned from a sale.
            if (!ViewModel.CurrentTicket.IsReturnTicketReturnedFromSale && ViewModel.CurrentTicket.SalesmanGuid.IsNullOrEmpty())
                ViewModel.CurrentTicket.SalesmanGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.SalesmanGUID;

            // A paid ticket's leaving released the print view's model; a reused page gets a new one.
            if (printSettingView.ViewModel == null)
                printSettingView.BindingContext = printSettingView.ViewModel = new PrinterSettingsViewModel();

            // Resets the paid flag so this payment starts unpaid, even when the page is reused.
            m_isTicketPaid = false;
            NumbersPad.OnEnter += OnEnterNumbersPad;
            NumbersPad.OnChange += OnChangedKeyboardNumbersValue;
            // Both bindings resolve against BindingContext, the view model. PaidValueStr is
            // two-way, so the pad's display and the view model's string stay the same.
            NumbersPad.SetBinding(Controls.KeyboardNumbersPad.EnableEnterProperty, "EnableEnter", BindingMode.OneWay);
            NumbersPad.SetBinding(Controls.KeyboardNumbersPad.DisplayTextProperty, "PaidValueStr", BindingMode.TwoWay);
            // Removes the previous transaction view first, so the container holds only the view
            // for the current ticket.
            if (transactionView != null)
                TransactionViewContainer.Children.Remove(transactionView);
            transactionView = new TransactionView();
            transactionView.CurrentTicket = materialViewModel.CurrentTicket;
            TransactionViewContainer.Children.Add(transactionView);

            // For a rounded exchange sale, the net comes from the exchange transaction; the text
            // and EnableEnter are then refreshed to match.
            if (ViewModel.CurrentTicket.NetIsRounded && ViewModel.CurrentTicket.IsSaleTicketForGeneralExchange)
            {
                ViewModel.CurrentTicket.ExchangeSaleTicketNet = ViewModel.MaterialViewModel.ExchangeTransaction.GetSaleTicketNet();
                ViewModel.CurrentTicket.UpdateNetText();
                ViewModel.NotifyProperty("EnableEnter");
            }

            InitialzeNumbersPadPaidValue(materialViewModel.CurrentTicket.Guid);
            // Each (re)initialisation starts on the pad layout with the print column hidden.
            ShowPrintingView(false);
        }

        /// <summary>
        /// With reducing payment stages, a Net of 12.5 puts 12.5 in PaidValue and its ToString text
        /// in the pad. Otherwise the same ticket keeps what was typed, and a new ticket clears it
        /// to 0 and empty.
        /// </summary>
        private void InitialzeNumbersPadPaidValue(Guid currentTicketGuid)
        {
            // always fill Pay with Ticket.net if reducing payment stages is chosen
            if (ViewModel.InMemoryDataRepository.Properties.IsReducingPaymentStages)
            {
                ViewModel.PaidValue = ViewModel.CurrentTicket.Net;
                ViewModel.PaidValueStr = ViewModel.CurrentTicket.Net.ToString();
                _currentTicketGuid = currentTicketGuid;
            }

            // clear Pay value if it's different ticket
            else if (!IsTheSamePreviousTicket(currentTicketGuid))
            {
                ViewModel.PaidValue = 0;
                ViewModel.PaidValueStr = string.Empty;
                _currentTicketGuid = currentTicketGuid;
            }
        }

        private bool IsTheSamePreviousTicket(Guid ticketGuid)
        {
            return _currentTicketGuid == ticketGuid;
        }

        /// <summary>
        /// Registers OnPayCurrentTicketEventHandler as the print view's pay callback for this
        /// ticket's bill type; OnDisappearing removes it from OnPayCurrentTicket. With no customer,
        /// Guid.Empty is passed.
        /// </summary>
        private void InitializePrintSettingView()
        {
            printSettingView.ViewModel.Reinitialize();
            printSettingView.ReInitializePrintSettingsView(OnPayCurrentTicketEventHandler, ViewModel.CurrentTicket.BillTypeData.GUID);

            if (transactionView.CurrentTicket.CustomerGuid.HasValue)
                printSettingView.ViewModel.CustomerGuid = transactionView.CurrentTicket.CustomerGuid.Value;
            else
                printSettingView.ViewModel.CustomerGuid = Guid.Empty;
        }

        /// <summary>
        /// If PayTciket fails, the error is shown and the page stays on the pad. With reducing
        /// stages the print column is skipped: a design that asks before printing passes false as
        /// isPrinterSelected. Disabling Enter during the save keeps another press from starting a
        /// second save.
        /// </summary>
        private async void OnEnterNumbersPad(double value)
        {
            if (!(await ViewModel.PayTciket(value)))
            {
                ShowErrorMessage(ViewModel.ErrorMsg);
                return;
            }

            if (ViewModel.InMemoryDataRepository.Properties.IsReducingPaymentStages)
            {
                RelatedPrintDesign relatedPrintDesign = ViewModel.InMemoryDataRepository.GetRelatedPrintDesignByType(ViewModel.InMemoryDataRepository.CurrentTicket.BillTypeData.GUID, CustomePrintDesignType.TypeNone);
                bool isAskBeforePrinting = relatedPrintDesign != null && relatedPrintDesign.AskBeforePrinting;
                ViewModel.EnableEnter = false;

                ReturnCouponResultStatus saveState = await SaveTicket(!isAskBeforePrinting);
                if (saveState == ReturnCouponResultStatus.Success)
                {
                    m_isTicketPaid = true;
                    await App.Navigator.Navigation.PopModalAsync();
                    return;
                }
                else
                {
                    ViewModel.EnableEnter = true;
                    return;
                }
            }

            InitializePrintSettingView();

            ShowPrintingView(true);
        }

        /// <summary>
        /// When shown, only column 2 (print settings) has width. When hidden, columns 0 and 1 share
        /// the space 1:2 with a spacing of 4.
        /// </summary>
        private void ShowPrintingView(bool show)
        {
            _printingViewIsVisible = show;
            MainGrid.ColumnSpacing = show ? 0 : 4;
            MainGrid.ColumnDefinitions[0].Width = show ? 0 : new GridLength(1, GridUnitType.Star);
            MainGrid.ColumnDefinitions[1].Width = show ? 0 : new GridLength(2, GridUnitType.Star);
            MainGrid.ColumnDefinitions[2].Width = show ? new GridLength(1, GridUnitType.Star) : 0;
        }

        /// <summary>
        /// Keeps the numeric PaidValue in step with each pad change; the string side is handled by
        /// the two-way binding.
        /// </summary>
        private void OnChangedKeyboardNumbersValue(double value)
        {
            ViewModel.PaidValue = value;
        }

        /// <summary>
        /// The string goes to empty before taking the net text, so the second assignment always
        /// differs from the current value.
        /// </summary>
        private void OnTicketNetClicked(object sender, EventArgs e)
        {
            ViewModel.PaidValueStr = string.Empty;
            ViewModel.PaidValueStr = ViewModel.CurrentTicket.Net.ToString();
        }

        /// <summary>
        /// Only changeable salesmen can be edited. The view model stays disabled until the popup's
        /// OnClose fires OnSalesmanPageClosed.
        /// </summary>
        private void OnAddSalesmanClicked(object sender, EventArgs e)
        {
            if (!ViewModel.CurrentTicket.IsSalesmanChangeable)
                return;

            ViewModel.SetEnableMode(false);
            var salesmanListPage = new SalesmanListPage(ViewModel.CurrentTicket.GetSalesmanName(), OnSalesmanSelected);
            salesmanListPage.OnClose += OnSalesmanPageClosed;
            ShowPopupPage(salesmanListPage);
        }

        private void OnSalesmanPageClosed()
        {
            ViewModel.SetEnableMode(true);
        }

        /// <summary>
        /// Choosing Guid.Empty clears the salesman and leaves the name empty, whatever name was
        /// passed.
        /// </summary>
        private void OnSalesmanSelected(Guid guid, string name)
        {
            ViewModel.CurrentTicket.SalesmanGuid = guid;
            ViewModel.CurrentTicket.SalesmanName = (Guid.Empty == guid) ? string.Empty : name;
        }

        /// <summary>
        /// IsNewTransactionEnabled works as a gate: it is cleared before the await, so a repeated
        /// pay is ignored until a failed save turns it back on.
        /// </summary>
        private async void OnPayCurrentTicketEventHandler()
        {
            if (!printSettingView.ViewModel.IsNewTransactionEnabled)
                return;

            printSettingView.ViewModel.IsNewTransactionEnabled = false;

            bool isPrinterSelected = true;
            // Printing counts as chosen unless the view asks before printing; in that case the
            // user's printer selection decides.
            isPrinterSelected = printSettingView != null && printSettingView.ViewModel != null && printSettingView.AskBeforePrinting ? printSettingView.ViewModel.IsSelectPrinterName : true;

            ReturnCouponResultStatus saveState = await SaveTicket(isPrinterSelected);
            if (saveState == ReturnCouponResultStatus.Success)
            {
                m_isTicketPaid = true;
                await App.Navigator.Navigation.PopModalAsync();
            }
            else
            {
                printSettingView.ViewModel.IsNewTransactionEnabled = true;
                // After a failed save the print column closes and the user can change the amount
                // on the pad.
                ShowPrintingView(false);
            }
        }
        /// <summary>
        /// Only Success clears the pad. Used and Expired show a coupon message when ReturnCoupon is
        /// set and a card message otherwise. Any other status is returned with no message.
        /// </summary>
        private async Task<ReturnCouponResultStatus> SaveTicket(bool isPrinterSelected = true)
        {
            ReturnCouponResultStatus saveState = await ViewModel.SaveTicket(isPrinterSelected);
            switch (saveState)
            {
                case ReturnCouponResultStatus.Success:
                    ViewModel.PaidValueStr = string.Empty;
                    ViewModel.PaidValue = 0;
                    break;
                case ReturnCouponResultStatus.Used:
                    if (ViewModel.CurrentTicket.ReturnCoupon != null)
                        ShowErrorMessage(AppResources.UsedCopunCode);
                    else
                        ShowErrorMessage(AppResources.UsedCardCode);
                    break;
                case ReturnCouponResultStatus.Expired:
                    if (ViewModel.CurrentTicket.ReturnCoupon != null)
                        ShowErrorMessage(AppResources.ReturnCouponExpired);
                    else
                        ShowErrorMessage(AppResources.ReturnCardExpired);
                    break;
            }
            return saveState;
        }

        /// <summary>
        /// Returning true consumes the back press, so the page cannot be left while the print
        /// column is open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_printingViewIsVisible)
                return true;

            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Teardown runs only after a payment or a return to the material view. Any other
            // disappearance keeps the handlers and view models for when the page shows again.
            if (m_isTicketPaid || transactionView._backToMaterialView)
            {
                NumbersPad.OnEnter -= OnEnterNumbersPad;

                NumbersPad.OnChange -= OnChangedKeyboardNumbersValue;

                // Only on UWP is the transaction view disposed and removed here; on other
                // platforms ReInitialize replaces it.
                if (Device.RuntimePlatform == "UWP")
                {
                    transactionView.OnDisappearing(true);
                    TransactionViewContainer.Children.Remove(transactionView);
                    transactionView = null;
                }

                if (null != printSettingView)
                {
                    printSettingView.ViewModel.OnPayCurrentTicket -= OnPayCurrentTicketEventHandler;
                    printSettingView.ViewModel = null;
                }

                // A null ViewModel makes the next ReInitialize create a fresh one through the
                // Factory.
                if (ViewModel != null)
                    ViewModel = null;

            }
        }

        /// <summary>
        /// Removes the item from both the view-model list and the underlying model list, then
        /// unsubscribes its events.
        /// </summary>
        private void deleteTicketItem(TicketItemViewModel ticketItemToDelete)
        {
            ViewModel.CurrentTicket.TicketItems.Remove(ticketItemToDelete);
            ViewModel.CurrentTicket.TicketModel.TicketItems.Remove(ticketItemToDelete.TicketItemModel);
            ticketItemToDelete.EventsUnSubscribe();
            ticketItemToDelete = null;
        }

        /// <summary>
        /// Removes items from the last index down, one per pass. The loop ends through cnt when the
        /// list is empty, because Count &gt;= 0 is always true. Afterwards CurrentTicket is null,
        /// so later use needs a new ticket.
        /// </summary>
        public void ClearCurrentTicket()
        {
            int max = ViewModel.CurrentTicket.TicketItems.Count;
            int index = 0;
            bool cnt = true;
            while (ViewModel.CurrentTicket.TicketItems.Count >= 0 && cnt)
            {
                index = ViewModel.CurrentTicket.TicketItems.Count - 1;
                if (index >= 0)
                {
                    TicketItemViewModel ticketItem = ViewModel.CurrentTicket.TicketItems[index];
                    deleteTicketItem(ticketItem);
                    ticketItem.TicketItemModel = null;
                    ticketItem = null;
                }
                else
                    cnt = false;
            }
            ViewModel.CurrentTicket.TicketItems.Clear();
            ViewModel.CurrentTicket.TicketItems = null;
            ViewModel.CurrentTicket.TicketModel = null;
            ViewModel.CurrentTicket = null;


            // Collection is forced after the ticket and its items have been detached.
            GC.Collect();
        }

        #endregion
    }
}
