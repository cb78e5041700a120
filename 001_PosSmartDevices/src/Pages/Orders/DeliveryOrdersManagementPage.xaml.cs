/*
 * Code-behind for a delivery order board where order cards move between Waiting and Assigned
 * columns and a side list of drivers offers swipe actions. Each drag asks the view model to change
 * the order's state on the server, then either keeps the move or rolls the card back, depending on
 * the returned result code. Start delivery first checks that the assigned orders still match the
 * server. It may then collect order values from the driver before switching the orders to
 * in-delivery, refreshing and printing a summary. The swipe handlers share the SwipedItem and
 * DriverListView fields, so SwipeStarted must run before SwipeEnded and the report and settlement
 * taps read them.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.ReportViews;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfKanban.XForms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]						
    public partial class DeliveryOrdersManagementPage : ContentPageBase
    {
        /// <summary>
        /// Same instance as the BindingContext, so XAML bindings and the handlers here read and
        /// change one shared state.
        /// </summary>
        private DeliveryOrdersManagementPageViewModel ViewModel = null;
        private OrderReviewPage orderReviewPage = null;
        private OrdersAreasFilterPage ordersAreasFilterPage = null;
        private Controls.CustomListView DriverListView;
        private DriverTabItemModel SwipedItem;
        private DeliveryTripClosingOutOrdersPage DeliveryTripClosingOutOrdersPage;
        /// <summary>
        /// Invoked by the cancel button just before the modal is popped, so the caller can react to
        /// the page closing.
        /// </summary>
        private event Action OnDeliveryOrdersManagementClose;
        public DeliveryOrdersManagementPage(Action onDeliveryOrdersManagementClose)
        {
            OnDeliveryOrdersManagementClose = () => { };

            InitializeComponent();
            BindingContext = ViewModel = new DeliveryOrdersManagementPageViewModel();

            // Replaces the no-op placeholder set at the top of the constructor; the callback
            // passed in is what CancelButton_Clicked invokes.
            OnDeliveryOrdersManagementClose = onDeliveryOrdersManagementClose; 
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including the non-iOS case where this page is popped to
            // show a report or settlement page.
            ViewModel.RefreshExternalOperationList();
            base.OnDisappearing();
        }

        private void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            OnDeliveryOrdersManagementClose();
            // The pop is not awaited, so the close callback has already run when the modal starts
            // closing.
            App.Navigator.Navigation.PopModalAsync();
        }

        private async void RefreshButton_Clicked(object sender, EventArgs e)
        {
            // Connectivity is checked first, so an offline tap only shows the alert and leaves the
            // board as it is.
            if (!await ViewModel.IsConnected())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            await ViewModel.Refresh();
        }

        private async void AreasFilterButton_Clicked(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnected())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            // The popup receives a list copy of all orders plus the current area selection, so it
            // can show and preselect areas.
            ordersAreasFilterPage = new OrdersAreasFilterPage(ViewModel.AllOrders.ToList(), ViewModel.GetSelectedDeliveryArea());
            // Subscribed on each open and removed in OrdersAreasFilterPage_OnClose, so reopening
            // the filter does not stack handlers.
            ordersAreasFilterPage.OnClose += OrdersAreasFilterPage_OnClose;
            await PopupNavigation.Instance.PushAsync(ordersAreasFilterPage);
        }

        private void OrdersAreasFilterPage_OnClose()
        {
            ordersAreasFilterPage.OnClose -= OrdersAreasFilterPage_OnClose;
            // Reads the selection from the popup instance kept in the field and hands it to the
            // view model, which applies the filter.
            ViewModel.SetSelectedDeliveryArea(ordersAreasFilterPage.GetSelectedAreas());
        }

        private void OrderManagementBoard_ItemTapped(object sender, KanbanTappedEventArgs e)
        {
            // Only order cards carry a TicketViewModel; a tap whose data is anything else is
            // ignored.
            TicketViewModel ticket = e.Data as TicketViewModel;

            if (ticket == null)
                return;

            // Orders containing a material marked unknown are never opened; an error is shown
            // instead.
            if (ticket.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterialsInOrder);
            }
            else
                OpenOrderReviewPage(ticket);
        }

        private void OpenOrderReviewPage(TicketViewModel ticket)
        {
            // Opened in ReadOnly state with a null second argument, so the review popup only
            // displays the ticket.
            orderReviewPage = new OrderReviewPage(ticket, null, Enum.OrderReviewState.ReadOnly);
            ShowPopupPage(orderReviewPage);
        }

        /// <summary>
        /// Handles a card dropped into Assigned. Only Success commits the card to the selected
        /// driver. OrderChangedFromAnotherStation reloads the board from the server. Every other
        /// code, including unlisted ones, puts the card back to Waiting with Guid.Empty as the
        /// driver.
        /// </summary>
        private async void OnChangeStateFromWaitingToAssigned(KanbanDragEndEventArgs e)
        {
            var selectedOrder = e.Data as TicketViewModel;

            if (selectedOrder == null)
                return;

            // When drops into Assigned are not allowed, this returns before any server call and
            // without an undo.
            if (!ViewModel.AllowDropInAssignedColumn)
                return;

            // result.Result is an int, so each case casts the enum value to compare it.
            OrderChangeStateResult result = await ViewModel.ChangeOrderState(selectedOrder.Guid, Enum.OrderChangeStateType.WaitingToAssigned);

            switch (result.Result)
            {
                case (int)Enum.ChangeOrderStateResult.Success:
                    // SelectedDriver is read after the await, so the driver selected when the
                    // result arrives is the one recorded.
                    ViewModel.SetOrderState(selectedOrder, ViewModel.SelectedDriver.Guid, Enum.TicketState.Assigned);
                    break;

                case (int)Enum.ChangeOrderStateResult.DriverMinusAccountBalance:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    // Built by concatenation: a prefix, the driver's minus limit as a localized
                    // string, then a suffix.
                    ShowErrorMessage(AppResources.AllowDriverMinusLimit + ViewModel.SelectedDriver.MinusLimitValue.ToString().ToLocalizedString() + AppResources.NotAllowAssign);
                    break;

                case (int)Enum.ChangeOrderStateResult.OrderChangedFromAnotherStation:
                    // No undo here, because another station changed the order; a full refresh
                    // replaces the local state instead.
                    await ViewModel.Refresh();
                    ShowErrorMessage(AppResources.StateChangeFromAnotherStation + result.GetStationName());
                    break;

                case (int)Enum.ChangeOrderStateResult.DriverHasInDeliveryOrder:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    ShowErrorMessage(AppResources.DriverHasInDeliveryOrders);
                    break;

                case (int)Enum.ChangeOrderStateResult.UnknownError:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    ShowErrorMessage(AppResources.Error);
                    break;

                case (int)Enum.ChangeOrderStateResult.DriverIsNotWorking:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    ShowErrorMessage(AppResources.DriverIsNotWorking);
                    break;

                case (int)Enum.ChangeOrderStateResult.DriverHasAssginedOrderFromUnrelatedStation:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    ShowErrorMessage(AppResources.DriverHasAssignOrder + result.GetDriverName() + AppResources.FromUnrelatedStation);
                    break;

                case (int)Enum.ChangeOrderStateResult.NoInternetConnection:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    ShowNoInternetConnectionAlert();
                    break;

                default:
                    ViewModel.UndoOrderChanges(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    break;
            }
        }

        /// <summary>
        /// Reverse move. Success clears the driver and sets Waiting. Failures restore Assigned
        /// using the driver GUID still held in the ticket's OrderInfo.
        /// </summary>
        private async void OnChangeStateFromAssignedToWaiting(KanbanDragEndEventArgs e)
        {
            var selectedOrder = e.Data as TicketViewModel;

            if (selectedOrder == null)
                return;

            OrderChangeStateResult result = await ViewModel.ChangeOrderState(selectedOrder.Guid, Enum.OrderChangeStateType.AssignedToWaiting);

            switch (result.Result)
            {
                case (int)Enum.ChangeOrderStateResult.Success:
                    ViewModel.SetOrderState(selectedOrder, Guid.Empty, Enum.TicketState.Waiting);
                    break;

                case (int)Enum.ChangeOrderStateResult.OrderChangedFromAnotherStation:
                    await ViewModel.Refresh();
                    ShowErrorMessage(AppResources.StateChangeFromAnotherStation + result.GetStationName());
                    break;

                case (int)Enum.ChangeOrderStateResult.UnknownError:
                    ViewModel.UndoOrderChanges(selectedOrder, selectedOrder.OrderInfo.DriverGUID, Enum.TicketState.Assigned);
                    ShowErrorMessage(AppResources.Error);
                    break;

                case (int)Enum.ChangeOrderStateResult.NoInternetConnection:
                    ViewModel.UndoOrderChanges(selectedOrder, selectedOrder.OrderInfo.DriverGUID, Enum.TicketState.Assigned);
                    ShowNoInternetConnectionAlert();
                    break;

                default:
                    ViewModel.UndoOrderChanges(selectedOrder, selectedOrder.OrderInfo.DriverGUID, Enum.TicketState.Assigned);
                    break;
            }
        }

        private async void StartDeliveryButton_Clicked(object sender, EventArgs e)
        {
            // With no driver selected, or a driver with an empty Guid, the button does nothing.
            if (ViewModel.SelectedDriver == null || ViewModel.SelectedDriver.Guid == Guid.Empty)
                return;

            // Confirms the driver's assigned orders still match the server before anything is
            // started.
            Enum.CheckAssignedOrdersResult checkResul = await ViewModel.CheckAssignedOrders();

            switch (checkResul)
            {
                case Enum.CheckAssignedOrdersResult.UpToDate:
                    // For drivers who must hand over order values first, the popup is shown and
                    // the start is deferred to OnCollectOrdersValueDone.
                    if (ViewModel.SelectedDriver.IsCollectOrderValueBeforeStartDelivery)
                    {
                        ShowCollectOrdersValuePage();
                        return;
                    }

                    Enum.ChangeOrderStateResult startDeliveryResult = await StartDelivery();

                    // The board is refreshed whatever the start result was, and printing happens
                    // only on Success.
                    await ViewModel.Refresh();

                    if (startDeliveryResult == Enum.ChangeOrderStateResult.Success)
                        Print();

                    break;

                case Enum.CheckAssignedOrdersResult.NotUpToDate:
                    ShowErrorMessage(AppResources.AssignedOrdersChanged);
                    // After the mismatch message, the orders list is reloaded from the server so
                    // the user can retry with current data.
                    ViewModel.RefreshFromServerOrdersList();
                    break;

                case Enum.CheckAssignedOrdersResult.NoInternetConnection:
                    ShowNoInternetConnectionAlert();
                    break;

                case Enum.CheckAssignedOrdersResult.UnknownError:
                    ShowErrorMessage(AppResources.Error);
                    break;
            }
        }

        /// <summary>
        /// Switches assigned orders to in-delivery with Guid.Empty as the order id. Messages are
        /// shown only for four result codes; any other code, such as NoInternetConnection, returns
        /// silently. The cast result goes back to the caller, which decides whether to print.
        /// </summary>
        private async Task<Enum.ChangeOrderStateResult> StartDelivery()
        {
            OrderChangeStateResult result = await ViewModel.ChangeOrderState(Guid.Empty, Enum.OrderChangeStateType.AssignedToInDelivery);

            if (result.Result == (int)Enum.ChangeOrderStateResult.DriverHasAssginedOrderFromUnrelatedStation)
                ShowErrorMessage(AppResources.DriverHasAssignOrder + result.GetDriverName() + AppResources.FromUnrelatedStation);

            if (result.Result == (int)Enum.ChangeOrderStateResult.DriverHasInDeliveryOrder)
                ShowErrorMessage(AppResources.DriverHasInDeliveryOrder);

            if (result.Result == (int)Enum.ChangeOrderStateResult.DriverHasNoAssignedOrders)
                ShowErrorMessage(AppResources.DriverHasNoAssignedOrders);

            if (result.Result == (int)Enum.ChangeOrderStateResult.UnknownError)
                ShowErrorMessage(AppResources.Error);

            return (Enum.ChangeOrderStateResult)result.Result;
        }

        private void ShowCollectOrdersValuePage()
        {
            ShowPopupPage(new CollectOrdersValueFromDriverPage(ViewModel.SelectedDriverModel, ViewModel.OrdersToBeStartDelivery, OnCollectOrdersValueDone));
        }

        /// <summary>
        /// Completion callback of the collect-value popup. It repeats the start, refresh and print
        /// steps and also sets RefreshExternalOperations, which the direct path in
        /// StartDeliveryButton_Clicked does not.
        /// </summary>
        private async void OnCollectOrdersValueDone()
        {
            Enum.ChangeOrderStateResult startDeliveryResult = await StartDelivery();

            await ViewModel.Refresh();

            ViewModel.RefreshExternalOperations = true;

            if (startDeliveryResult == Enum.ChangeOrderStateResult.Success)
                Print();

        }

        /// <summary>
        /// Adds each order in OrdersToBeStartDelivery to a summary for the selected driver, read at
        /// call time, after the preceding Refresh. If any order fails to be added, nothing is
        /// printed. Callers do not await it, because it is async void.
        /// </summary>
        public async void Print()
        {
            DriverOrdersSummary driverOrdersSummary = new DriverOrdersSummary(ViewModel.InMemoryDataRepository, ViewModel.SelectedDriverModel);

            foreach (var order in ViewModel.OrdersToBeStartDelivery)
            {
                if (!await driverOrdersSummary.FillOrderSummaryFromOrders(order))
                    return;
            }

            await driverOrdersSummary.DriverOrdersSummaryPrint();
        }

        private void DriverListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Keeps the list view and the swiped driver for SwipeEnded and the tap handlers, which
            // have no sender of their own for them.
            if (sender is Controls.CustomListView)
                DriverListView = sender as Controls.CustomListView;

            if (e != null && e.ItemData != null)
                SwipedItem = e.ItemData as DriverTabItemModel;
        }

        private void DriverListView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            // A left swipe is reset unless the driver is en route. A right swipe is reset unless
            // the employee has the driver orders report permission.
            if ((!SwipedItem.IsEnRoute &&
                e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Left) ||
               (!SwipedItem.IsEmployeeHasShowDriverOrdersReportPermission &&
                e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right))
            {
                DriverListView.ResetSwipe();
            }
        }

        private void DriverListView_ItemDoubleTapped(object sender, Syncfusion.ListView.XForms.ItemDoubleTappedEventArgs e)
        {
        }

        private async void OnOrderReportTapped(object sender, EventArgs e)
        {
            // The permission is checked again, so the tap does nothing without it even if the
            // swipe stayed open.
            if (!SwipedItem.IsEmployeeHasShowDriverOrdersReportPermission)
                return;

            if (!await ViewModel.IsConnected())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            DriverListView.ResetSwipe();

            DriverOrdersReport driverOrdersReport = new DriverOrdersReport(SwipedItem);

            // Outside iOS this page is popped before the report is pushed, and the report gets
            // this page through SetPreviousPage. On iOS the report is stacked on top of this
            // modal.
            if (Device.RuntimePlatform != Device.iOS)
            {
                driverOrdersReport.SetPreviousPage(this);
                await App.Navigator.Navigation.PopModalAsync();
            }

            await App.Navigator.Navigation.PushModalAsync(driverOrdersReport);
        }

        private async void OnTripSettlementTapped(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnected())
            {
                ShowNoInternetConnectionAlert();
                return;
            }

            DriverListView.ResetSwipe();


            // Trip Guid, trip number, driver Guid and driver name all come from the swiped driver;
            // the first argument is null.
            DeliveryTripClosingOutOrdersPage = new DeliveryTripClosingOutOrdersPage(null, SwipedItem.TripGuid, SwipedItem.TripNumber, SwipedItem.Guid, SwipedItem.Name);
            // Removed again in OnTripClosingOutOrdersPageDone after the first notification.
            DeliveryTripClosingOutOrdersPage.OnUpdatingDriversInDelivery += OnTripClosingOutOrdersPageDone;

            if (Device.RuntimePlatform != Device.iOS)
            {
                DeliveryTripClosingOutOrdersPage.SetPreviousPage(this);
                await App.Navigator.Navigation.PopModalAsync();
            }

            await App.Navigator.Navigation.PushModalAsync(DeliveryTripClosingOutOrdersPage);
        }

        /// <summary>
        /// Reloads the drivers and refreshes the board, then unsubscribes from the page held in the
        /// field, so each opened settlement page is handled once.
        /// </summary>
        private async void OnTripClosingOutOrdersPageDone()
        {
            ViewModel.RefreshDriversList();
            await ViewModel.Refresh();

            DeliveryTripClosingOutOrdersPage.OnUpdatingDriversInDelivery -= OnTripClosingOutOrdersPageDone;
        }
    }
}																				
