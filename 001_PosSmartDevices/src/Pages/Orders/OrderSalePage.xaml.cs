/*
 * Shows a customer's sales orders in a grid and lets the user pick a customer, open an order for
 * review, edit it, or start a new one. It runs in two modes set by isClosingOut: in closing-out
 * mode an "All" customer can be chosen and orders load without one, and otherwise orders load only
 * once a customer is set. Order creation runs in an OrderPage popup whose events are attached when
 * it opens and detached before it is replaced and when this page disappears. UI handlers are
 * attached in OnAppearing and removed in OnDisappearing. Every modal pop started here first sets
 * isLeavingPage, so only then are the view model and grid disposed.
 */
using FFImageLoading.Forms;
using PosSmartDevices.Controls;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Pages.Customer;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfDataGrid.XForms;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using PosSmartDevices.Resources;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Enum;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderSalePage : ContentPageBase
    {
        /// <summary>
        /// The current order-entry popup, kept so its three event handlers can be detached before
        /// it is replaced or when this page disappears.
        /// </summary>
        private OrderPage orderPage = null;

        private OrderSalePageViewModel ViewModel;
        public MaterialViewModel _materialViewModel;

        /// <summary>
        /// Chooses between the closing-out mode and the per-customer mode for customer selection,
        /// grid columns, order loading and the review page state.
        /// </summary>
        private bool IsClosingOut = false;

        /// <summary>
        /// Set just before each modal pop this page starts, so OnDisappearing disposes resources
        /// only when the page is really closing.
        /// </summary>
        private bool isLeavingPage = false;

        public OrderSalePage(MaterialViewModel materialViewModel = null, bool isClosingOut = false)
        {
            InitializeComponent();

            // With no view model passed in, the one from the first MaterialView on the navigation
            // stack is reused, or from a new MaterialView if none is found.
            if(materialViewModel == null)
            {
                var materialView = GetInNavigationStackMaterialView();
                materialViewModel = materialView.ViewModel;
            }

            IsClosingOut = isClosingOut;
            BindingContext = ViewModel = new OrderSalePageViewModel(materialViewModel, isClosingOut);
            _materialViewModel = materialViewModel;
            ViewModel.ErrorMessageEvent += ShowErrorMessage;
            // Column 1 is shown only in closing-out mode and column 5 only in the other mode.
            orderGrid.Columns[1].IsHidden = !isClosingOut;
            orderGrid.Columns[5].IsHidden = isClosingOut;
            orderGrid.PullToRefreshCommand = new Command(PullToRefreshCommand);
            orderGrid.GridStyle = new CustomGridStyle();
            // Only closing-out mode loads orders at once, because it can list all customers'
            // orders without a customer being chosen.
            if (isClosingOut)
                ReloadCustomerResult();
        }

        public void ReloadCustomerResult()
        {
            // Guards calls made before the constructor has set the view model.
            if (ViewModel == null) return;
            SetCustomer();
            if(CanGetOrders(ViewModel.CustomerGuid))
                ViewModel.GetOrdersAsync(ViewModel.CustomerGuid);
        }

        private void SetCustomer()
        {
            // A missing customer becomes Guid.Empty, and in closing-out mode the name shows the
            // "All" label, so Guid.Empty then means all customers.
            if (ViewModel.CustomerGuid.IsNullOrEmpty())
            {
                if (IsClosingOut)
                    ViewModel.CustomerName = AppResources.All;
                ViewModel.CustomerGuid = System.Guid.Empty;
            }
        }

        private bool CanGetOrders(System.Guid customerGuid)
        {
            // Evaluates as (has customer AND not closing out) OR closing out, so it is true for
            // any guid when closing out and otherwise only for a guid that is not null or empty.
            return !customerGuid.IsNullOrEmpty() && !IsClosingOut || IsClosingOut;
        }

        /// <summary>
        /// Keeps the grid's busy indicator on for five seconds, then starts a reload for the
        /// current customer and clears the indicator.
        /// </summary>
        private async void PullToRefreshCommand()
        {
            changeOrderGridBusyState(true);
            await Task.Delay(new TimeSpan(0, 0, 5));
            ViewModel.GetOrdersAsync(ViewModel.CustomerGuid);
            changeOrderGridBusyState(false);
        }

        private async void OnAddCustomerClicked(object arg1, EventArgs arg2)
        {
            try
            {
                // Only closing-out mode offers "All" as the first entry in the customer list.
                var showAllOption = IsClosingOut ? Enum.FirstItemInList.All : Enum.FirstItemInList.None;
                var customerPage = new CustomersPage(ViewModel.CustomerName, CustomerSelected, showAllOption, false, 6);
                await ShowPopupPageAsync(customerPage);
            }
            catch (Exception)
            {
                ShowErrorMessage(AppResources.Error);
            }
        }

        /// <summary>
        /// Callback from the customer popup; it stores the choice and reloads orders when
        /// CanGetOrders allows it.
        /// </summary>
        private void CustomerSelected(Guid customerGuid, string customerName)
        {
            ViewModel.CustomerName = customerName;
            ViewModel.CustomerGuid = customerGuid;
            if (CanGetOrders(customerGuid))
            {
                ViewModel.GetOrdersAsync(customerGuid);
            }
        }

        private async void NewOrderButton_Clicked(object sender, EventArgs e)
        {
            // A fresh sales ticket is prepared on the shared material view model before the order
            // page is built from it.
            await _materialViewModel.InitializeNewTicket(Enum.TicketType.Sales);
            // Detaches handlers from the previous order page so it can no longer call back into
            // this page once it has been replaced.
            if (orderPage != null && orderPage.ViewModel != null)
            {
                orderPage._onCustomerAddressDoned -= OpenOrderPageAfterAddAddress;
                orderPage.ViewModel.BackToMaterialView -= OnBackToMaterialsWindow;
                orderPage.OnClose -= OnOrderPageClosed;
            }
            InitializeOrderPage();
        }

        /// <summary>
        /// Builds a new order page for the current customer, wires its callbacks and disables this
        /// page's controls until OnClose re-enables them.
        /// </summary>
        private void InitializeOrderPage(Models.AddressModels.CustomerAddressModel customerAddress = null)
        {
            orderPage = new OrderPage(_materialViewModel, ViewModel.CustomerGuid, true, customerAddress);
            orderPage._onCustomerAddressDoned += OpenOrderPageAfterAddAddress;
            orderPage.ViewModel.BackToMaterialView += OnBackToMaterialsWindow;
            orderPage.OnClose += OnOrderPageClosed;
            ViewModel.SetEnableMode(false);
            ShowPopupPage(orderPage);
        }

        /// <summary>
        /// Raised by the order page after a customer address is added; it reopens order entry with
        /// that address.
        /// </summary>
        private void OpenOrderPageAfterAddAddress(Models.AddressModels.CustomerAddressModel customerAddress = null)
        {
            InitializeOrderPage(customerAddress);
        }

        private void OnOrderPageClosed()
        {
            ViewModel.SetEnableMode(true);
        }

        /// <summary>
        /// Leaves this page for the material view after detaching from the order page.
        /// </summary>
        private void OnBackToMaterialsWindow()
        {
            if (orderPage != null && orderPage.ViewModel != null)
            {
                orderPage._onCustomerAddressDoned -= OpenOrderPageAfterAddAddress;
                orderPage.ViewModel.BackToMaterialView -= OnBackToMaterialsWindow;
                orderPage.OnClose -= OnOrderPageClosed;
            }
            isLeavingPage = true;
            App.Navigator.Navigation.PopModalAsync();
        }

        private void EditOrderButton_Clicked(object sender, EventArgs e)
        {
            // Editing needs a selected order that has OrderInfo; otherwise the tap does nothing.
            var currentOrder = ViewModel.SelectedOrder;
            if (currentOrder != null && currentOrder.OrderInfo != null)
            {
                _materialViewModel.CurrentTicket = currentOrder;
                _materialViewModel.CurrentTicket.TrackChanges = true;
                // OrderInfo is replaced with a copy, so edits work on a copy of the data the
                // grid's ticket was holding.
                _materialViewModel.CurrentTicket.OrderInfo = currentOrder.OrderInfo.Copy();
                _materialViewModel.CurrentTicket.CustomerGuid = currentOrder.CustomerGuid;
                _materialViewModel.CurrentTicket.CustomerName = currentOrder.CustomerName;
                // The customer is locked while the order is edited.
                _materialViewModel.CurrentTicket.IsCustomerChangeable = false;
                _materialViewModel.HandleDeliveryPickupOrder();
                isLeavingPage = true;
                App.Navigator.Navigation.PopModalAsync();
            }
        }

        private void BackButton_Clicked(object sender, EventArgs e)
        {
            isLeavingPage = true;
            App.Navigator.Navigation.PopModalAsync();
        }

        public void OrderGrid_OnRowSelected(object obj)
        {
            var selectedOrder = obj as TicketViewModel;
            if (selectedOrder == null) return;
            // Orders containing unknown materials cannot be opened; the selection is cleared so
            // the same row can be tapped again.
            if (selectedOrder.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterialsInOrder);
                ViewModel.SelectedOrder = null;
            }
            else
                OpenOrderReviewPage(selectedOrder);
        }

        private void OpenOrderReviewPage(TicketViewModel ticket)
        {
            OrderReviewPage page;
            // The review page state follows the mode: PickupClosingOut when closing out, otherwise
            // DeliveryFromSearchCustomerPage.
            if (IsClosingOut)
            {
                page = new OrderReviewPage(ticket, _materialViewModel, OrderReviewState.PickupClosingOut);
            }
            else
            {
                page = new OrderReviewPage(ticket, _materialViewModel, OrderReviewState.DeliveryFromSearchCustomerPage);
            }
            page.ViewModel.BackToMaterialView += OnBackToMaterialsWindow;
            page.ViewModel.OnCancelOrder += OnOrderCancellation;
            page.ViewModel.OnClose += OnOrderReviewPageClosed;
            PopupNavigation.Instance.PushAsync(page, true);
        }

        /// <summary>
        /// Removes the cancelled order from the list, closes every open popup and keeps the grid
        /// busy during those steps; on UWP the popups are closed only after a one-second pause.
        /// </summary>
        private async void OnOrderCancellation()
        {
            changeOrderGridBusyState(true);
            ViewModel.RemoveSelectecOrderFromList();
            if (Device.RuntimePlatform.Equals("UWP"))
                await Task.Delay(new TimeSpan(0, 0, 1));
            await PopupNavigation.Instance.PopAllAsync(true);
            changeOrderGridBusyState(false);
        }

        private void changeOrderGridBusyState(bool state)
        {
            // The grid may be null here, so the busy state is then skipped.
            if (orderGrid == null) return;
            orderGrid.IsBusy = state;
        }

        /// <summary>
        /// Restores row tapping in the grid once the review popup closes.
        /// </summary>
        private void OnOrderReviewPageClosed()
        {
            ViewModel.EnableGridTapped = true;
        }

        private void DisableGesture()
        {
            // Swipe gestures are turned off only when the app's main page is a RootPage.
            var RootPage = Xamarin.Forms.Application.Current.MainPage as RootPage;
            if (RootPage != null)
                RootPage.IsGestureEnabled = false;
        }

        /// <summary>
        /// Closes this modal page and then opens orders management on the app navigator.
        /// </summary>
        private async void ReturnToOrders_Clicked(object sender, EventArgs e)
        {
            isLeavingPage = true;
            await App.Navigator.Navigation.PopModalAsync();
            await App.Navigator.PushAsync(new OrdersManagementPage());
        }

        private MaterialView GetInNavigationStackMaterialView()
        {
            MaterialView view = null;
            // Scans the stack from the bottom and takes the first MaterialView found.
            for (int i = 0; i < App.Navigator.Navigation.NavigationStack.Count; i++)
            {
                var item = App.Navigator.Navigation.NavigationStack[i];
                if(item is MaterialView)
                {
                    view = item as MaterialView;
                    break;
                }
            }
            if (view == null)
                view = new MaterialView();
            return view;
        }
        private void SubscribeUIEvent()
        {
            var addCustomerTapGestureRecognizer = new TapGestureRecognizer();
            addCustomerTapGestureRecognizer.NumberOfTapsRequired = 1;
            addCustomerTapGestureRecognizer.Tapped += OnAddCustomerClicked;
            addCustomerImg.GestureRecognizers.Add(addCustomerTapGestureRecognizer);

            newOrder.Clicked += NewOrderButton_Clicked;
            Back.Clicked += BackButton_Clicked;
            returnToOrders.Clicked += ReturnToOrders_Clicked;

            if (orderGrid != null)
            {
                // The refresh command is set again here because UnSubscribeUIEvent clears it
                // whenever the page disappears.
                orderGrid.PullToRefreshCommand = new Command(PullToRefreshCommand);
                orderGrid.OnRowSelected += OrderGrid_OnRowSelected;
            }
        }

        private void UnSubscribeUIEvent()
        {
            if (orderGrid != null)
            {
                orderGrid.PullToRefreshCommand = null;
                orderGrid.OnRowSelected -= OrderGrid_OnRowSelected;
            }

            // Only the first recognizer's Tapped handler is removed, and then every recognizer is
            // cleared so SubscribeUIEvent can add a fresh one on the next appearance.
            if (addCustomerImg.GestureRecognizers != null && addCustomerImg.GestureRecognizers.Count > 0
                && addCustomerImg.GestureRecognizers[0] != null 
                && addCustomerImg.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (addCustomerImg.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnAddCustomerClicked;
                addCustomerImg.GestureRecognizers.Clear();
            }

            returnToOrders.Clicked -= ReturnToOrders_Clicked;
            Back.Clicked -= BackButton_Clicked;
            newOrder.Clicked -= NewOrderButton_Clicked;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SubscribeUIEvent();
            DisableGesture();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches from the order page so it holds no handlers of this page after it
            // disappears.
            if (orderPage != null && orderPage.ViewModel != null)
            {
                orderPage._onCustomerAddressDoned -= OpenOrderPageAfterAddAddress;
                orderPage.ViewModel.BackToMaterialView -= OnBackToMaterialsWindow;
                orderPage.OnClose -= OnOrderPageClosed;
            }
            // The view model and grid are disposed here only when this page is being closed, and
            // a collection is forced then.
            if (isLeavingPage)
                ViewModel.Dispose();
            UnSubscribeUIEvent();
            if (isLeavingPage)
            {
                orderGrid.Dispose();
                GC.Collect();
            }
        }
    }
}
