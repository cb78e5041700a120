/*
 * Code-behind for a Xamarin.Forms page that lists orders in a grid backed by
 * OrdersManagementPageViewModel, and routes the user from that grid to order review, filtering,
 * delivery management and new order or pickup sale screens. The constructor builds the view model,
 * wires pull-to-refresh and loads orders once. OnAppearing makes sure a MaterialView sits directly
 * beneath this page in the navigation stack and attaches tap and row-selection handlers;
 * OnDisappearing detaches them and disposes the view model and grid unless the delivery management
 * modal is open. Selecting a row opens a review popup whose view model events call back into this
 * page. The delivery, order and pickup taps all refuse to go on when the current POS card uses
 * offline data-transfer mode.
 */
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersManagementPage : ContentPageBase
    {
        private OrdersManagementPageViewModel ViewModel;
        private OrderReviewPage orderReviewPage;
        /// <summary>
        /// True from the moment the delivery management modal is pushed until its close callback
        /// runs; OnDisappearing reads it to skip disposal, so the page is still usable when the
        /// modal closes.
        /// </summary>
        private bool isManageDelivery_Clicked = false;
        /// <summary>
        /// Kept so OnDeliveryOrdersManagementPageClosed can detach its own OnClose handler from the
        /// page that raised it.
        /// </summary>
        private DeliveryOrdersManagementPage deliveryOrdersManagementPage = null;

        #region Constructors
        public OrdersManagementPage()
        {
            InitializeComponent();
            this.BindingContext = ViewModel = new OrdersManagementPageViewModel();
            // The grid's pull gesture is routed through a Command to PullToRefreshCommand.
            orderGrid.PullToRefreshCommand = new Command(PullToRefreshCommand);
            GetOrders();
        }
        #endregion

        #region Events
        /// <summary>
        /// Shows the grid's busy indicator, waits five seconds, asks the view model to reload
        /// orders, then clears the busy state.
        /// </summary>
        private async void PullToRefreshCommand()
        {
            changeOrderGridBusyState(true);

            await Task.Delay(new TimeSpan(hours: 0, minutes: 0, seconds: 5));
            ViewModel.GetOrdersAsync();

            changeOrderGridBusyState(false);
        }
        private void NoInternetConnectionEventHandler() => ShowNoInternetConnectionAlert();

        /// <summary>
        /// Public handler for the grid's OnRowSelected event. A null selection is ignored. An order
        /// holding any item with unknown material is not opened: an error is shown and
        /// SelectedOrder is cleared instead.
        /// </summary>
        public void OrderGrid_OnRowSelected(TicketViewModel selected)
        {
            if (selected == null) 
                return;

            if (selected.IsHasItemWithUnKnownMaterial)
            {
                ShowErrorMessage(AppResources.ThereIsUnKnownMaterialsInOrder);
                ViewModel.SelectedOrder = null;
            }
            else
                OpenOrderReviewPage(selected);

        }
        
        /// <summary>
        /// Wraps the ticket in a new MaterialViewModel whose CurrentTicket is that ticket and shows
        /// OrderReviewPage as a popup in the DeliveryFromOrdersTab state. The three subscriptions
        /// made here are removed by UnSubscribeOrderReviewPageEvent when this page disappears.
        /// </summary>
        private void OpenOrderReviewPage(TicketViewModel ticket)
        {
            var material = new MaterialViewModel();
            material.CurrentTicket = ticket;
            orderReviewPage = new OrderReviewPage(ticket, material, OrderReviewState.DeliveryFromOrdersTab);
            orderReviewPage.ViewModel.BackToMaterialView += OnBackToMaterialsWindow;
            orderReviewPage.ViewModel.OnCancelOrder += OnOrderCancellation;
            orderReviewPage.ViewModel.OnClose += OnOrderReviewPageClosed;
            PopupNavigation.Instance.PushAsync(orderReviewPage);
        }

        /// <summary>
        /// Grid taps are turned back on once the review popup closes.
        /// </summary>
        private void OnOrderReviewPageClosed() => ViewModel.EnableGridTapped = true;

        /// <summary>
        /// Navigates back only while the in-memory repository holds a current shift; the page
        /// returned to is the MaterialView that InsertMaterialViewInNavigationStack placed directly
        /// beneath this page.
        /// </summary>
        private async void OnBackToMaterialsWindow()
        {
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift != null)
                await App.Navigator.PopAsync();
        }

        /// <summary>
        /// Runs when the review popup reports a cancelled order: the selected order is dropped from
        /// the list, then every popup is closed, with a one-second wait first on UWP. The grid
        /// shows busy for the whole sequence.
        /// </summary>
        private async void OnOrderCancellation()
        {
            changeOrderGridBusyState(true);
            ViewModel.RemoveSelectecOrderFromList();
            if (Device.RuntimePlatform.Equals("UWP"))
                await Task.Delay(new TimeSpan(hours: 0, minutes: 0, seconds: 1));
            await PopupNavigation.Instance.PopAllAsync();
            changeOrderGridBusyState(false);
        }

        /// <summary>
        /// Does nothing when orderGrid is null, so busy-state calls cannot throw then.
        /// </summary>
        private void changeOrderGridBusyState(bool state)
        {
            if (orderGrid == null)
                return;

            orderGrid.IsBusy = state;
        }
           
        /// <summary>
        /// OK callback handed to OrderFilterPage: stores the chosen filters in the view model, then
        /// reloads orders with them.
        /// </summary>
        private void OnfilterPageOk(OrderFilter filters)
        {
            ViewModel.SetSearchCriteria(filters);
            GetOrders();
        }

        private void GetOrders()
        {
            changeOrderGridBusyState(true);
            ViewModel.GetOrdersAsync();
            changeOrderGridBusyState(false);
        }

        /// <summary>
        /// Switches the header filter icon to the gray image, then opens the filter popup seeded
        /// with the current criteria and with OnfilterPageOk as its OK callback.
        /// </summary>
        private async void OnShowHeaderFilter(object sender, EventArgs e)
        {
            ImageSource Active = ImageResourceExtension.GetImageSource("Filter_Icon_Gray.png");
            
            ViewModel.FilterImageSource = Active;

            await ShowPopupPageAsync(new OrderFilterPage(OnfilterPageOk, ViewModel.GetSearchCriteria()));
        }

        private async void ManageDelivery_Clicked(object sender, EventArgs e)
        {
            // Controls are disabled first so a repeated tap cannot start a second navigation;
            // every early return below enables them again.
            ViewModel.SetEnableMode(false);

            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DataTransferMode == DataTransferMode.Offline)
            {
                ShowErrorMessage(AppResources.CannotUserSalesOrders);
                ViewModel.SetEnableMode(true);
                return;
            }

            if (!await ViewModel.CheckInternetConnected())
            {
                ViewModel.SetEnableMode(true);
                return;
            }

            // Set before the modal is pushed, because pushing it makes this page disappear and
            // OnDisappearing must then skip disposal.
            isManageDelivery_Clicked = true;
            deliveryOrdersManagementPage = new DeliveryOrdersManagementPage(OnDeliveryOrdersManagementPageClosed);
            if(deliveryOrdersManagementPage != null)
            {
                await App.Navigator.Navigation.PushModalAsync(deliveryOrdersManagementPage);
            }
            else
            {
                ViewModel.SetEnableMode(true);
                ShowErrorMessage(AppResources.Error);
            }
        }

        /// <summary>
        /// Close callback from the delivery management page: re-enables controls, clears the flag
        /// and detaches itself. Orders are reloaded only when the list currently holds at least one
        /// order.
        /// </summary>
        private void OnDeliveryOrdersManagementPageClosed()
        {
            ViewModel.SetEnableMode(true);
            isManageDelivery_Clicked = false;
            deliveryOrdersManagementPage.OnClose -= OnDeliveryOrdersManagementPageClosed;

            if(ViewModel != null && ViewModel.Orders != null && ViewModel.Orders.Count != 0)
                ViewModel.GetOrdersAsync();

        }

        private async void FancyOrder_Tapped(object sender, EventArgs e)
        {
            // Unlike ManageDelivery_Clicked, the internet check runs before controls are disabled,
            // so failing it leaves the enable mode untouched.
            if (!await ViewModel.CheckInternetConnected())
                return;

            ViewModel.SetEnableMode(false);
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DataTransferMode == DataTransferMode.Offline)
            {
                ShowErrorMessage(AppResources.CannotUserSalesOrders);
                ViewModel.SetEnableMode(true);
                return;
            }
            // isClosingOut false opens the sale page for a new order; FancyPickup_Tapped passes
            // true for the pickup flow.
            OrderSalePage _orderSalePage = new OrderSalePage(null, isClosingOut:false);
            // This page is popped before the modal is pushed; since isManageDelivery_Clicked is
            // false, OnDisappearing disposes the view model and grid.
            await App.Navigator.PopAsync();
            await App.Navigator.Navigation.PushModalAsync(_orderSalePage);
            ViewModel.SetEnableMode(true);
        }

        private async void FancyPickup_Tapped(object sender, EventArgs e)
        {
            if (!await ViewModel.CheckInternetConnected())
                return;

            ViewModel.SetEnableMode(false);
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.DataTransferMode == DataTransferMode.Offline)
            {
                ShowErrorMessage(AppResources.CannotUserSalesOrders);
                ViewModel.SetEnableMode(true);
                return;
            }
            OrderSalePage _salesOrdersPickupClosingOutPage = new OrderSalePage(null, isClosingOut:true);
            await App.Navigator.PopAsync();
            await App.Navigator.Navigation.PushModalAsync(_salesOrdersPickupClosingOutPage);
            ViewModel.SetEnableMode(true);
        }

        #endregion
        #region Methods
        /// <summary>
        /// Called on every OnAppearing. Each of the four images gets one fresh single-tap
        /// recognizer, and UnSubscribeUIEvent clears them on disappearing, so repeated appearances
        /// do not stack duplicate handlers.
        /// </summary>
        private void SubscribeUIEvent()
        {

            orderGrid.OnRowSelected += OrderGrid_OnRowSelected;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;


            var tap_open_filter = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            tap_open_filter.Tapped += OnShowHeaderFilter;
            FilterImage.GestureRecognizers.Add(tap_open_filter);

            var tap_manage_delivery = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            tap_manage_delivery.Tapped += ManageDelivery_Clicked;
            ManageDeliveryImage.GestureRecognizers.Add(tap_manage_delivery);

            var tap_fancy_order = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            tap_fancy_order.Tapped += FancyOrder_Tapped;
            OrderImage.GestureRecognizers.Add(tap_fancy_order);

            var tap_fancy_pickup = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };

            tap_fancy_pickup.Tapped += FancyPickup_Tapped;
            PickupImage.GestureRecognizers.Add(tap_fancy_pickup);
        }

        /// <summary>
        /// Detaches Tapped only from the first recognizer on each image before clearing the
        /// collection, which matches SubscribeUIEvent adding exactly one per image. The grid and
        /// view model handlers are removed unconditionally.
        /// </summary>
        private void UnSubscribeUIEvent()
        {
            orderGrid.OnRowSelected -= OrderGrid_OnRowSelected;
            ViewModel.NoInternetConnectionEvent -= NoInternetConnectionEventHandler;
            if(FilterImage.GestureRecognizers != null && FilterImage.GestureRecognizers.Count > 0 && 
               FilterImage.GestureRecognizers[0] != null && FilterImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (FilterImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= OnShowHeaderFilter;
                FilterImage.GestureRecognizers.Clear();
            }

            if (ManageDeliveryImage.GestureRecognizers != null && ManageDeliveryImage.GestureRecognizers.Count > 0 &&
                ManageDeliveryImage.GestureRecognizers[0] != null && ManageDeliveryImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (ManageDeliveryImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= ManageDelivery_Clicked;
                ManageDeliveryImage.GestureRecognizers.Clear();
            }

            if (OrderImage.GestureRecognizers != null && OrderImage.GestureRecognizers.Count > 0 &&
                OrderImage.GestureRecognizers[0] != null && OrderImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (OrderImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= FancyOrder_Tapped;
                OrderImage.GestureRecognizers.Clear();
            }

            if (PickupImage.GestureRecognizers != null && PickupImage.GestureRecognizers.Count > 0 &&
                PickupImage.GestureRecognizers[0] != null && PickupImage.GestureRecognizers[0] is TapGestureRecognizer)
            {
                (PickupImage.GestureRecognizers[0] as TapGestureRecognizer).Tapped -= FancyPickup_Tapped;
                PickupImage.GestureRecognizers.Clear();
            }
            
        }

        /// <summary>
        /// Removes the three handlers attached in OpenOrderReviewPage, then nulls both the popup's
        /// view model and the field so the popup no longer reaches this page's handlers. Does
        /// nothing when no review page was opened.
        /// </summary>
        private void UnSubscribeOrderReviewPageEvent()
        {
            if (orderReviewPage != null && orderReviewPage.ViewModel != null)
            {
                orderReviewPage.ViewModel.BackToMaterialView -= OnBackToMaterialsWindow;
                orderReviewPage.ViewModel.OnCancelOrder -= OnOrderCancellation;
                orderReviewPage.ViewModel.OnClose -= OnOrderReviewPageClosed;
                orderReviewPage.ViewModel = null;
                orderReviewPage = null;
            }
        }
        /// <summary>
        /// Takes the first MaterialView found in the navigation stack, removes it and reinserts it
        /// directly before this page, creating a new one when none exists. Example: a stack of
        /// [MaterialView, X, this] becomes [X, MaterialView, this], so popping this page lands on
        /// the MaterialView.
        /// </summary>
        private void InsertMaterialViewInNavigationStack()
        {
            MaterialView stackPage = null;
            for (int i = 0; i < App.Navigator.Navigation.NavigationStack.Count; i++)
            {
                var currentPage = App.Navigator.Navigation.NavigationStack[i];
                if (currentPage is MaterialView)
                {
                    stackPage = currentPage as MaterialView;
                    App.Navigator.Navigation.RemovePage(stackPage);
                    break;
                }
            }

            if (stackPage == null)
                stackPage = new MaterialView();

            App.Navigator.Navigation.InsertPageBefore(stackPage, this);
        }
        #endregion
        #region Override Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InsertMaterialViewInNavigationStack();
            SubscribeUIEvent();
        }

        /// <summary>
        /// Disposal is skipped while the delivery management modal is open, since this page is used
        /// again when that modal closes; otherwise the view model and grid are disposed and a
        /// garbage collection is forced.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnSubscribeOrderReviewPageEvent();
            UnSubscribeUIEvent();
            if (!isManageDelivery_Clicked)
            {
                ViewModel.Dispose();
                orderGrid.Dispose();
                GC.Collect();
            }
        }
        #endregion

    }
}
