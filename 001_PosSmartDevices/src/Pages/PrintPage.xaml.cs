/*
 * Shows a popup page that prints a ticket using the options from its embedded printer setting
 * view. On appearing it sets that view's button type, resets its view model and subscribes
 * PrintEventHandler to the view model's reprint event, and on disappearing it unsubscribes. When
 * the event fires, the handler builds exchange data for exchange tickets, prints through
 * PrintManager if a printer name is selected, and then closes popups. The
 * PrintFullCopyUsingPrintMgrUI property decides whether all popups close before printing or only
 * this one after.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.Printing;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    public partial class PrintPage : Base.PopupPageBase
    {
        /// <summary>
        /// Last allocated size, kept so the layout is recalculated only when the size really
        /// changes.
        /// </summary>
        double _width;
        double _height;

        InMemoryDataRepository InMemoryDataRepository { get; } = InMemoryDataRepository.GetInMemoryDataRepository();
        PrintViewButtonType _PrintViewButtonType;

        TicketViewModel Ticket;
        TicketViewModel Returnticket;
        ExchangeTransactionViewModel ExchangeTransaction = null;

        #region SizeAllocation
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // OnSizeAllocated can be raised repeatedly with the same dimensions, so unchanged
            // sizes are skipped.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }
        }

        void CalculatePageSize()
        {
            // The layout takes 65 percent of the page height, truncated to an integer; for
            // example, a height of 801 gives 520.
            layout.HeightRequest = (int)(_height * 65 / 100);
        }
        #endregion

        /// <summary>
        /// Only stores the arguments; the settings view is wired in OnAppearing, once the page is
        /// shown.
        /// </summary>
        public PrintPage(TicketViewModel ticket, TicketViewModel returnticket = null, PrintViewButtonType printViewButton = PrintViewButtonType.Print)
        {
            InitializeComponent();
            Ticket = ticket;
            Returnticket = returnticket;
            _PrintViewButtonType = printViewButton;

        }


        private void InitializePrintSettingView()
        {
            // Paired with the unsubscribe in OnDisappearing, so one handler is attached per
            // appearance.
            printSettingView.ViewModel.OnRePrintCurrentTicket += PrintEventHandler;
            printSettingView.ViewModel.Reinitialize();
            printSettingView.ViewModel.IsSelectPrinterName = true;

            // A ticket without a customer passes Guid.Empty to the settings view model.
            if (Ticket.CustomerGuid.HasValue)
                printSettingView.ViewModel.CustomerGuid = Ticket.CustomerGuid.Value;
            else
                printSettingView.ViewModel.CustomerGuid = System.Guid.Empty;

        }

        public new async void PrintEventHandler()
        {
            bool printStatus = false;

            // Defaults to true, so printing still runs if the settings view or its view model is
            // absent.
            bool isPrinterSelected = true;
            if (printSettingView != null && printSettingView.ViewModel != null)
                isPrinterSelected = printSettingView.ViewModel.IsSelectPrinterName;

            // Runs before printing so that Print can pass the exchange transaction to
            // PrintManager.
            HandelExchangeFromSaleTicket();
            if (isPrinterSelected)
            {
                // With this property set, all popups close before printing starts; otherwise only
                // this popup closes after printing, below.
                if (InMemoryDataRepository.Properties.PrintFullCopyUsingPrintMgrUI)
                    await Navigation.PopAllPopupAsync();

                printStatus = await Print();
            }

            if (!InMemoryDataRepository.Properties.PrintFullCopyUsingPrintMgrUI)
                await Navigation.PopPopupAsync();

        }

        private void HandelExchangeFromSaleTicket()
        {
            // Only these two relation types build an exchange; for any other, ExchangeTransaction
            // keeps its current value, null at first.
            if (Ticket.RelationType == TicketRelationType.ExchangeFromSale || Ticket.RelationType == TicketRelationType.GeneralExchange)
            {
                ExchangeTransaction = new ExchangeTransactionViewModel();
                ExchangeTransaction.SaleTicket = Ticket;
                ExchangeTransaction.SaleReturnTicket = Returnticket;
                // Links the pair in both directions: the sale ticket gets the return ticket's net
                // amount, and the return ticket gets the sale ticket's code.
                ExchangeTransaction.SaleTicket.SaleReturnAmount = Returnticket.Net;
                ExchangeTransaction.SaleReturnTicket.RelatedFromInfo = Ticket.Code;
            }
        }

        public async Task<bool> Print()
        {
            bool printStatus = false;
            var printMgr = new PrintManager(Ticket, InMemoryDataRepository, false, ExchangeTransaction);
            // The result of PrintManager.Print is returned unchanged.
            printStatus = await printMgr.Print(false);

            return printStatus;
        }

        protected override void OnAppearing()
        {
            // The button type given to the constructor is applied again each time the page
            // appears, before the view model is reset.
            printSettingView.SetPrintViewButtonType(_PrintViewButtonType);
            InitializePrintSettingView();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            printSettingView.ViewModel.OnRePrintCurrentTicket -= PrintEventHandler;
            base.OnDisappearing();
        }
    }
}
