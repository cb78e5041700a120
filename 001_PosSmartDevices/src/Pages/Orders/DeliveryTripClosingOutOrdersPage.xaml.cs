/*
 * Shows the orders of one delivery trip in a Syncfusion data grid and lets the user act on a
 * tapped order through an action sheet. The constructor styles the grid, then builds a view model
 * from the trip and driver details and makes it the binding context. Tapping a row stores it as
 * the selected order, and picking an action passes that action and order to the view model. The
 * view model reports errors, lost connectivity and a finished trip back through events, and the
 * finished trip is re-raised as OnUpdatingDriversInDelivery for whoever listens to this page.
 */
using Acr.UserDialogs;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryTripClosingOutOrdersPage : ContentPageBase
    {
        /// <summary>
        /// Starts with an empty handler so Invoke works even when nothing has subscribed.
        /// </summary>
        public event Action OnUpdatingDriversInDelivery = () => { };

        private DeliveryTripClosingOutOrdersPageViewModel ViewModel;

        /// <summary>
        /// Set on each grid tap and read later, when an action sheet option fires, so the chosen
        /// action applies to the last tapped row.
        /// </summary>
        private TicketViewModel SelectedOrder;

        public DeliveryTripClosingOutOrdersPage(MaterialViewModel materialViewModel, Guid tripGuid, int tripNumber, Guid driverGuid, string driverName)
        {
            InitializeComponent();

            InitializeGridStyle();

            Initialize(materialViewModel, tripGuid, tripNumber, driverGuid, driverName);
        }

        private void InitializeGridStyle()
        {
            dgDeliveryTripClosingOutOrders.GridStyle = new CustomGridStyle()
            {
                LinesVisibility = GridLinesVisibility.Both,
                HeaderForegroundColor = ApplicationResourceDictionary.DarkBlue,
                HeaderBackgroundColor = ApplicationResourceDictionary.LightGray
            };
        }

        private void UpdateDriversInDelivery()
        {
            OnUpdatingDriversInDelivery.Invoke();
        }

        private void ErrorMessageEventHandler(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        public void Initialize(MaterialViewModel materialViewModel, Guid tripGuid, int tripNumber, Guid driverGuid, string driverName)
        {
            // Each call creates a new view model and attaches this page's handlers to it; nothing
            // here detaches them from a view model it replaces.
            BindingContext = ViewModel = new DeliveryTripClosingOutOrdersPageViewModel(materialViewModel, tripGuid, tripNumber, driverGuid, driverName);

            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;

            ViewModel.OnFinishingTrip += UpdateDriversInDelivery;

            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
        }

        private void dgDeliveryTripClosingOutOrders_GridTapped(object sender, GridTappedEventArgs e)
        {
            // A tap with no row data under it gives null, and the check below ends the handler
            // without opening the sheet.
            SelectedOrder = (TicketViewModel)e.RowData;

            if (SelectedOrder == null || ViewModel == null) 
                return;

            ShowOrderActionsSheet();
        }

        private void ShowOrderActionsSheet()
        {
            UserDialogs.Instance.ActionSheet(CreateOrderActionsSheet());
        }

        private ActionSheetConfig CreateOrderActionsSheet()
        {
            IList<ActionSheetOption> options = new List<ActionSheetOption>
            {
                new ActionSheetOption(AppResources.CancelDelivery, () => OnOrderActionSelected(OrderActionsIndex.Cancel)),
                new ActionSheetOption(AppResources.Delivered, () => OnOrderActionSelected(OrderActionsIndex.Delivered)),
                new ActionSheetOption(AppResources.ReturnToWaiting, () => OnOrderActionSelected(OrderActionsIndex.ReturnToWaiting)),
                new ActionSheetOption(AppResources.PreviewOrder, () => OnOrderActionSelected(OrderActionsIndex.Preview)),
                new ActionSheetOption(AppResources.Close, () => OnOrderActionSelected(OrderActionsIndex.Close))
            };

            ActionSheetConfig config = new ActionSheetConfig()
            {
                Options = options,
                Title = AppResources.OrderActions
            };

            return config;
        }

        private void OnOrderActionSelected(OrderActionsIndex selectedAction)
        {
            // The action sheet calls this only after the user picks an option, so SelectedOrder is
            // the row tapped last; Close is passed to the view model like the other actions.
            ViewModel.UpdateOrderAndEvent(selectedAction, SelectedOrder);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Detaching while the page is hidden stops the view model from raising alerts or trip
            // updates through it.
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.OnFinishingTrip -= UpdateDriversInDelivery;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removing before adding leaves each handler attached exactly once; without it, the
            // first appearance would add a second copy of the handlers attached in Initialize, and
            // each alert would show twice.
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.OnFinishingTrip -= UpdateDriversInDelivery;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.OnFinishingTrip += UpdateDriversInDelivery;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
        }

        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        private void DriverPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a cleared field resets the total to zero; any other text is left to the
            // binding.
            if (e.NewTextValue == string.Empty)
                ViewModel.TotalDriverPayment = 0;
        }

        public void SetPreviousPage(ContentPageBase previousPage)
        {
            // Any other page type is ignored, and _previousPage keeps its earlier value.
            if (previousPage is DeliveryOrdersManagementPage)
                ViewModel._previousPage = (DeliveryOrdersManagementPage)previousPage;
        }
    }
}
