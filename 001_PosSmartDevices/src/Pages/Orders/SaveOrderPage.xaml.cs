/*
 * Saves the current order ticket and then leaves for the products screen, the orders list or the
 * sales order page, depending on the button tapped. Each button disables the buttons and runs
 * SaveOrderAsync, which checks the ticket against its server version, saves it, can print it, and
 * navigates through PopCurrentPageAsync. A failed save shows a message and re-enables the buttons;
 * a server conflict discards the local changes and leaves. OnDisappearing removes the transaction
 * view, and disposes the view model only after PopCurrentPageAsync has run.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.PageModels.Printing;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using Syncfusion.XForms.Buttons;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveOrderPage : ContentPageBase
    {
        private TransactionView transactionView;
        public SaveOrderPageViewModel ViewModel { get; set; }
        /// <summary>
        /// Set by PopCurrentPageAsync on each navigation away, including the discard path, and read
        /// in OnDisappearing to decide whether to dispose the view model.
        /// </summary>
        private bool OrderIsSaved;
        public SaveOrderPage(MaterialViewModel materialViewModel)
        {
            InitializeComponent();
            ReInitialize(materialViewModel);
        }
        public void ReInitialize(MaterialViewModel materialViewModel)
        {
            // The view model is created and subscribed once; later calls only swap the material
            // view model and ticket, so the no-internet handler is attached a single time.
            if (ViewModel == null)
            {
                ViewModel = new SaveOrderPageViewModel
                {
                    MaterialViewModel = materialViewModel,
                    CurrentTicket = materialViewModel.CurrentTicket
                };
                BindingContext = ViewModel;
                ViewModel.NoInternetConnectionEvent += OnNoInternetConnectionEventHandler;
            }
            else
            {
                ViewModel.MaterialViewModel = materialViewModel;
                ViewModel.CurrentTicket = materialViewModel.CurrentTicket;
            }
            OrderIsSaved = false;

            // A new TransactionView is built on each call; OnDisappearing removes it from the
            // container and drops the reference.
            transactionView = new TransactionView();
            transactionView.CurrentTicket = materialViewModel.CurrentTicket;
            TransactionViewContainer.Children.Add(transactionView);
        }
        private void OnNoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        private void OnNewTransactionClicked(object sender, EventArgs e)
        {
            DisableButtons();
            SaveOrderAsync(SaveOrderMovingPages.Products);
        }
        private void OnReturnToOrdersTabClicked(object sender, EventArgs e)
        {
            DisableButtons();
            SaveOrderAsync(SaveOrderMovingPages.Orders);
        }
        private void OnReturnToSalesOrderTabClicked(object sender, EventArgs e)
        {
            DisableButtons();
            SaveOrderAsync(SaveOrderMovingPages.SalesOrder);
        }

        /// <summary>
        /// Blocks repeated new-ticket and return-to-orders taps while a save runs; SaveOrderAsync
        /// turns them back on when the save does not succeed.
        /// </summary>
        private void DisableButtons()
        {
            ViewModel.IsNewTicketButtonEnabled = false;
            ViewModel.IsReturnToOrdersTabEnabled = false;
        }

        /// <summary>
        /// Compare current ticket with its version in the server.
        /// Returns false (and shows the reason) unless the ticket is the same, does not exist on the server yet or only its items changed.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CompareWithServerVersion()
        {
            OrderHelper orderHelper = new OrderHelper();
            OrderCompareWithServerVersionResult compareResult = await orderHelper.CompareWithServerVersion(ViewModel.CurrentTicket);
            if (compareResult != OrderCompareWithServerVersionResult.TheSame &&
                compareResult != OrderCompareWithServerVersionResult.NotExistOnServer &&
                compareResult != OrderCompareWithServerVersionResult.ItemsIsChanged)
            {
                ShowErrorMessage(orderHelper.GetCompareWithServerVersionResulMsg(compareResult));
                return false;
            }

            return true;
        }

        private void OnIsPrinterNameRequiredChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            if (e == null) return;

            if (ViewModel != null)
            {
                // Segment index 1 turns printing after a successful save on; any other index turns
                // it off.
                ViewModel.IsSelectPrinterName = (e.Index == 1);
            }
        }

        private async void SaveOrderAsync(SaveOrderMovingPages returnToTab = SaveOrderMovingPages.Products)
        {
            try
            {
                // When AcquireTapLock returns false, the method does nothing.
                if (this.AcquireTapLock(3))
                {
                    // A ticket that conflicts with its server copy is not saved: the page
                    // navigates to the requested tab and the local changes are discarded.
                    if (!await CompareWithServerVersion())
                    {
                        PopCurrentPageAsync(returnToTab);
                        await ViewModel.DiscardChanges();
                        return;
                    }
                    SaveOrderStatusResult saveOrderResult = await ViewModel.SaveOrder();
                    switch (saveOrderResult)
                    {
                        case SaveOrderStatusResult.Success:
                            // Printing happens only after a successful save and only when the
                            // printer segment chose index 1; navigation waits for it to finish.
                            if(ViewModel.IsSelectPrinterName)
                                await Print();
                            PopCurrentPageAsync(returnToTab);
                            break;
                        case SaveOrderStatusResult.EDDInvalid:
                            ShowErrorMessage(AppResources.EDDPriorShiftDateOrToday);
                            break;
                        case SaveOrderStatusResult.OrderDateInvalid:
                            ShowErrorMessage(AppResources.OrderDatePriorToShiftDate);
                            break;
                        case SaveOrderStatusResult.Invalid:
                            ShowErrorMessage(AppResources.OrderSaveFailedTxt);
                            break;
                        case SaveOrderStatusResult.DownPaymentInvalid:
                            ShowErrorMessage(AppResources.DownPaymentGreaterThanOrderNet);
                            break;
                        default:
                            break;
                    }
                    // Each non-success result, including those that fall to default, re-enables
                    // the buttons so the user can try again.
                    if (saveOrderResult != SaveOrderStatusResult.Success)
                    {
                        ViewModel.IsNewTicketButtonEnabled = true;
                        ViewModel.IsReturnToOrdersTabEnabled = true;
                    }
                    this.ReleaseTapLock();
                }
            }
            catch (Exception)
            {
                // An exception thrown during compare, save, print or navigation lands here and
                // shows the generic save-failed message.
                ShowErrorMessage(AppResources.OrderSaveFailedTxt);
            }
        }

        public async Task<bool> Print()
        {
            bool printStatus = false;
            // The ticket is printed with the material view model's in-memory repository and
            // exchange transaction; the method returns whatever PrintManager.Print reports.
            PrintManager printMgr = new PrintManager(ViewModel.CurrentTicket,
                ViewModel.MaterialViewModel.InMemoryDataRepository, true, ViewModel.MaterialViewModel.ExchangeTransaction);

            printStatus = await printMgr.Print(true);

            return printStatus;
        }
        private async void PopCurrentPageAsync(SaveOrderMovingPages returnToTab = SaveOrderMovingPages.Products)
        {
            // Products only closes this modal; Orders closes it and pushes the orders management
            // page; SalesOrder closes it and opens a new modal sales order page for the same
            // material view model.
            switch (returnToTab)
            {
                case SaveOrderMovingPages.Products:
                    await App.Navigator.Navigation.PopModalAsync();
                    break;

                case SaveOrderMovingPages.Orders:
                    await App.Navigator.Navigation.PopModalAsync();
                    await App.Navigator.PushAsync(new OrdersManagementPage());
                    break;
                case SaveOrderMovingPages.SalesOrder:                 
                   await App.Navigator.Navigation.PopModalAsync();
                   await App.Navigator.Navigation.PushModalAsync(new OrderSalePage(ViewModel.MaterialViewModel, false)); 
                   break; 
                default:
                    break;
            }
            OrderIsSaved = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The transaction view is told it is disappearing, removed and released even when the
            // order was not saved.
            if (transactionView != null)
            {
                transactionView.OnDisappearing(false);
                TransactionViewContainer.Children.Remove(transactionView);
                transactionView = null;
            }
            // Disposal waits for PopCurrentPageAsync, so the page can disappear without saving and
            // still keep a usable view model.
            if (ViewModel != null && OrderIsSaved)
            {
                ViewModel.Dispose();
            }
        }
    }
}
