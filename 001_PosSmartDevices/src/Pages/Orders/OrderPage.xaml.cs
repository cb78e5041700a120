/*
 * Edits the delivery or pickup details of the ticket held by a MaterialViewModel in a popup backed
 * by OrderPageViewModel. Two segment controls are built in code: one for the order type and one
 * for whether an expected delivery date is defined. Done first checks whether the chosen delivery
 * fee or credit payment needs a supervisor's permission. Denied choices are reverted before
 * SaveOrder validates the order, closes the popups, copies the results onto the ticket and calls
 * ProcessOrder. Address and shop combo boxes react to SelectionChanging off iOS and to
 * SelectionChanged on iOS, so each selection is handled once. The no-internet event is subscribed
 * only while the page is visible.
 */
using PosSmartDevices.PageModels.OrdersViewModels;
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using PosSmartDevices.Controls.CustomControls;
using System.Collections.Generic;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Controls;
using PosSmartDevices.Utilities;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.PageModels.Customers;
using PosSmartDevices.Models.ShopModels;
using System.ComponentModel;

namespace PosSmartDevices.Pages.Orders
{
    public partial class OrderPage : PopupPageBase
    {
        /// <summary>
        /// Assigned in the constructor and also used as the binding context, so XAML bindings and
        /// this code share one instance.
        /// </summary>
        public OrderPageViewModel ViewModel;

        private MaterialViewModel _materialViewModel;
        private DatePickerPage _datePickerPage;
        /// <summary>
        /// Stops a second date picker from opening while one is shown; it is set when the picker
        /// opens and cleared on close or OK.
        /// </summary>
        private bool _isDatePickerPageOpen;

        /// <summary>
        /// Reused on every Done click; it collects only the permissions the current choices
        /// require.
        /// </summary>
        private List<EmployeePermissionType> PermissionIdList = new List<EmployeePermissionType>();

        #region Ctor

        public OrderPage(MaterialViewModel materialViewModel, Guid customerGuid, bool loadAreaDeliveryFee = false, CustomerAddressModel customerAddress = null)
        {
            InitializeComponent();

            // The view model works on the material view model's current ticket. Results reach the
            // ticket only through SaveOrder.
            BindingContext = ViewModel = new OrderPageViewModel(materialViewModel.CurrentTicket, customerGuid, loadAreaDeliveryFee, customerAddress);
            _materialViewModel = materialViewModel;
            // Must run after ViewModel is assigned, because the segment setup reads it.
            InitializeSegmentsControl();
        }

        #endregion

        #region Private Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so the alert shows only while the page is
            // visible and repeated appearances do not stack handlers.
            ViewModel.NoInternetConnectionEvent += OnNoInternetConnectionEventHandler;
        }
        private void OnNoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }
        private void InitializeSegmentsControl()
        {
            // Index 0 means Delivery and 1 means Pickup, matching the switch in
            // fulfilmentSegment_SelectedSegmentChanged. The control is disabled when the view
            // model reports that the order type is fixed.
            var segmentControl = new CustomSfSegmentControl()
            {
                IsEnabled = !ViewModel.IsOrderTypeDisabled(),
                SelectedIndex = getSelectedIndex(),
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 260,
                HeightRequest = 60,
                ItemsSource = new List<string>
                                {
                                 AppResources.DeliveryOrderType,
                                 AppResources.PickupOrderType,
                                }
            };

            segmentControl.SelectionChanged += fulfilmentSegment_SelectedSegmentChanged;

            MainGrid.Children.Add(segmentControl, 1, 3);

            // Index 0 means undefined and 1 means defined. It starts at 1 only when OrderInfo
            // exists and already has an EDD.
            var eddSegment = new CustomSfSegmentControl()
            {
                SelectedIndex = ((ViewModel.OrderInfo != null && ViewModel.OrderInfo.IsEDDDefined) ? 1 : 0),
                VisibleSegmentsCount = 2,
                DisplayMode = SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 260,
                HeightRequest = 60,
                ItemsSource = new List<string>
                                {
                                 AppResources.UndefinedStr,
                                 AppResources.DefinedStr,
                                }
            };
            // Both names refer to the same control.
            var eTDSegment = eddSegment;
            eTDSegment.SelectionChanged += eTDSegment_SelectedSegmentChanged;

            MainGrid.Children.Add(eTDSegment, 1, 8);

            // Passes the starting index to the view model the same way the handler passes later
            // changes, so EDD state matches the segment before any tap.
            ViewModel.OnEDDSelectedSegmentChanged(eTDSegment.SelectedIndex);
        }

        private void eTDSegment_SelectedSegmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            ViewModel.OnEDDSelectedSegmentChanged(e.Index);
        }

        private void fulfilmentSegment_SelectedSegmentChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == null) return;
            // Any index other than 0 or 1 leaves OrderType unchanged, but the view model is still
            // notified.
            switch (e.Index)
            {
                case 0:
                    ViewModel.Ticket.OrderType = OrderType.Delivery;
                    break;
                case 1:
                    ViewModel.Ticket.OrderType = OrderType.Pickup;
                    break;
                default:
                    break;
            }
            ViewModel.OnIsDeliveryValueChanged();
        }

        private int getSelectedIndex()
        {
            return ViewModel.GetSelectedOrderType();
        }

        private void OnDoneClicked(object sender, EventArgs e)
        {
            // Cleared first, so permissions from an earlier Done click do not carry over.
            PermissionIdList.Clear();
            // A fee change needs approval only when the user cannot change delivery fees.
            if (ViewModel.IsAreaDeliveryFeeValueChanged() && !ViewModel.CanChangeDeliveryFees())
                PermissionIdList.Add(EmployeePermissionType.AddDeliveryValue);
            // Credit payment on a delivery order needs approval when the user lacks that
            // permission; pickup orders or cash payment skip this check.
            if (ViewModel.IsDelivery && !ViewModel.AddCreditDeliveryOrderPermission && ViewModel.SelectedPaymentType == (int)OrderPaymentMethods.Credit)
                PermissionIdList.Add(EmployeePermissionType.AddCreditDeliveryOrder);

            // With anything to approve, saving is deferred to OnSupervisorApprovalDone. Otherwise
            // the order is saved straight away.
            if (PermissionIdList.Count > 0)
                Supervisor.GetPermission(ViewModel.Ticket.OrderInfo.GUID, 0, OnSupervisorApprovalDone, PermissionIdList.ToArray());
            else SaveOrder();
        }

        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorPermissions)
        {
            // A denied credit permission switches the payment to cash. A denied fee permission
            // restores the initial fee and refreshes it. Granted entries change nothing, and
            // saving goes ahead either way.
            foreach (var supervisorPermission in supervisorPermissions)
            {
                if (supervisorPermission.Key == EmployeePermissionType.AddCreditDeliveryOrder && supervisorPermission.Value == false)
                    ViewModel.SelectedPaymentType = (int)OrderPaymentMethods.Cash;
                else if (supervisorPermission.Key == EmployeePermissionType.AddDeliveryValue && supervisorPermission.Value == false)
                {
                    ViewModel.AreaDeliveryFee = ViewModel.GetInitialAreaDeliveryFeeValue();
                    ViewModel.RefreshAreaDeliveryFee();
                }
            }

            SaveOrder();
        }

        private async void SaveOrder()
        {
            // A failed check returns before any popup is closed, so the user can correct the
            // order.
            if (!await CheckOrderAsync())
                return;

            await this.Navigation.PopAllPopupAsync();

            // Stamps the order with the current POS card's Guid before the fee and payment
            // handling runs.
            ViewModel.OrderInfo.StationGUID = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            ViewModel.HandleAreaDeliveryFee();
            ViewModel.HandleCreditPaymentType();

            _materialViewModel.CurrentTicket.OrderType = ViewModel.Ticket.OrderType;
            _materialViewModel.CurrentTicket.TaxType = ViewModel.Ticket.TaxType;
            // The ticket receives the result of OrderInfo.Copy() rather than the view model's
            // OrderInfo reference.
            _materialViewModel.CurrentTicket.OrderInfo = ViewModel.OrderInfo.Copy();
            _materialViewModel.CurrentTicket.CustomerGuid = ViewModel.CustomerGuid;
            _materialViewModel.CurrentTicket.CustomerName = ViewModel.CustomerName;
            // After saving, the ticket's customer can no longer be changed.
            _materialViewModel.CurrentTicket.IsCustomerChangeable = false;
            _materialViewModel.HandleDeliveryPickupOrder();
            // Assigning the property to itself runs its setter again after the ticket's fields
            // have been updated.
            _materialViewModel.CurrentTicket = _materialViewModel.CurrentTicket;
            // ProcessOrder runs last, after the ticket already holds the saved values.
            ViewModel.ProcessOrder();
        }

        /// <returns>
        /// True: No errors
        /// False: Order has an error and needs to not be saved
        /// </returns>
        private async Task<bool> CheckOrderAsync()
        {
            // Invalid and NoConnectionError stop the save without a message here. The two date
            // results show their own message, and any other result counts as success.
            var checkOrderResult = await ViewModel.CheckOrderAsync();
            if (checkOrderResult == SaveOrderStatusResult.Invalid ||
                checkOrderResult == SaveOrderStatusResult.NoConnectionError)
            {
                // Order has an error, stop execution.
                return false;
            }

            if (checkOrderResult == SaveOrderStatusResult.EDDInvalid)
            {
                ShowErrorMessage(AppResources.EDDPriorShiftDateOrToday);
                return false;
            }
            if (checkOrderResult == SaveOrderStatusResult.OrderDateInvalid)
            {
                ShowErrorMessage(AppResources.OrderDatePriorToShiftDate);
                // Order date is not set or prior to shift dates, stop execution.
                return false;
            }
            return true;
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            // Only the view model is reset. The ticket is untouched, because values are copied to
            // it only in SaveOrder.
            ViewModel.ResetData();
            Navigation.PopPopupAsync();
        }            

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.NoInternetConnectionEvent -= OnNoInternetConnectionEventHandler;
        }
        private void AreaDeliveryFees_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // An emptied box sets the fee to 0 instead of leaving the previous value.
            if (e.NewTextValue == string.Empty)
                ViewModel.AreaDeliveryFee = 0;
        }
        private void DownPayment_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as the fee box: an empty down payment becomes 0.
            if (e.NewTextValue == string.Empty)
                ViewModel.OrderInfo.DownPayment = 0;
        }
        private void ShowDatePickerPage(object sender, EventArgs arg2)
        {
            if (_isDatePickerPageOpen)
                return;
            // Returns before any picker is created or the flag is set.
            if (ViewModel == null)
                return;
            // Seeded with the view model's current EDD selection.
            _datePickerPage = new DatePickerPage(ViewModel.EDDSelectedDate);
            _datePickerPage.OkButtonClicked += OnDateSelected;
            _datePickerPage.OnClose += OnDatePickerPageClosed;
            _isDatePickerPageOpen = true;
            ShowPopupPage(_datePickerPage);
        }
        private void OnDatePickerPageClosed()
        {
            _isDatePickerPageOpen = false;
        }
        private void OnDateSelected(DateTime selectedDate)
        {
            if (_datePickerPage != null)
            {
                // Both handlers are detached on OK. The close path only clears the flag.
                _datePickerPage.OkButtonClicked -= OnDateSelected;
                _datePickerPage.OnClose -= OnDatePickerPageClosed;
            }
            if (ViewModel == null)
                return;

            ViewModel.EDDSelectedDate = selectedDate;
            _isDatePickerPageOpen = false;
        }
        private void ETD_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Android reacts. While the time picker has focus, EDD editing is disabled, and
            // it is enabled again when focus leaves.
            if (Device.RuntimePlatform != Device.Android)
                return;
            if (e.PropertyName != TimePicker.IsFocusedProperty.PropertyName)
                return;
            TimePicker picker = sender as TimePicker;
            if (picker is null)
                return;
            ViewModel.SetEDDEnable(!picker.IsFocused);
        }

        private void AddressComboBox_SelectionChanging(object sender, Syncfusion.XForms.ComboBox.SelectionChangingEventArgs e)
        {
            // Non-iOS platforms handle the change here. iOS uses SelectionChanged instead, so each
            // selection is processed once.
            if (Device.RuntimePlatform == Device.iOS)
                return;
            if (e == null || e.Value == null)
                return;
            var item = e.Value;
            if (item is AddressComboBoxItemViewModel)
            {
                OnSelectedAddressChang((AddressComboBoxItemViewModel)item);
            }
        }

        private void AddressComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // The iOS counterpart of AddressComboBox_SelectionChanging.
            if (Device.RuntimePlatform != Device.iOS)
                return;
            if (e == null || e.Value == null)
                return;
            var item = e.Value;
            if (item is AddressComboBoxItemViewModel)
            {
                OnSelectedAddressChang((AddressComboBoxItemViewModel)item);
            }
        }

        private void OnSelectedAddressChang(AddressComboBoxItemViewModel selectedAddress)
        {
            // Nothing happens when no address is selected yet. On Android, picking the address
            // already selected (same Guid) is ignored.
            if (ViewModel.SelectedCustomerAddress == null)
                return;
            if (Device.RuntimePlatform == Device.Android && ViewModel.SelectedCustomerAddress.Guid == selectedAddress.Guid)
                return;
            ViewModel.SelectedCustomerAddress = selectedAddress;
            // All items are reset to default colors before the new selection is highlighted, so
            // only one item stays highlighted.
            RestComboItemsUI();
            HighlightSelectedItem();
            // With the default shop, the area delivery fee is recalculated and the interface
            // refreshed here. Any other shop goes through HandelShopChanged(false).
            if (ViewModel.SelectedShop.IsDefault)
            {
                ViewModel.UpdateAreaDeliveryFee(true);
                ViewModel.UpdateInterface();
                ViewModel.OnIsDeliveryValueChanged();
            }
            else
                ViewModel.HandelShopChanged(false);
        }
        private void RestComboItemsUI()
        {
            for (int i = 0; i < ViewModel.AddressItems.Count; i++)
            {
                ViewModel.AddressItems[i].AddressNameTextColor = Color.Black;
                ViewModel.AddressItems[i].ShortAddressTextColor = ApplicationResourceDictionary.DarkBlue;
                ViewModel.AddressItems[i].ItemBackgroundColor = Color.Transparent;
            }

        }
        private void HighlightSelectedItem()
        {
            ViewModel.SelectedCustomerAddress.AddressNameTextColor = Color.White;
            ViewModel.SelectedCustomerAddress.ShortAddressTextColor = Color.White;
            // On UWP only the text colors change; the background stays transparent.
            if (Device.RuntimePlatform != Device.UWP)
            {
                ViewModel.SelectedCustomerAddress.ItemBackgroundColor = ApplicationResourceDictionary.DarkBlue;
            }

        }
        private async void OnAddAddressTapped(object sender, EventArgs e)
        {
            // A disabled button or a missing connection returns before the current popup is
            // closed.
            if (!ViewModel.IsAddNewAddressEnabled)
                return;
            if (!(await ViewModel.IsConnectionAvailable()))
            {
                ShowNoInternetConnectionAlert();
                return;
            }
            var _addCustomerPage = new Pages.Customer.AddCustomerPage(new CustomerViewModel(ViewModel.Customer, readCustomerAddresses: true));
            // Adds the handlers subscribed to _onCustomerAddressDoned at this moment, so the
            // add-customer page reports completion to them through _onDone.
            _addCustomerPage._onDone += _onCustomerAddressDoned;
            // The order popup is closed before the add-customer page is shown.
            await PopupNavigation.Instance.PopAsync();
           await ShowPageAsync(_addCustomerPage);
        }
        public event Action<CustomerAddressModel> _onCustomerAddressDoned;

        /// <summary>
        /// Same platform split as the address combo box: non-iOS platforms handle the shop change
        /// here.
        /// </summary>
        private void ShopComboBox_SelectionChanging(object sender, Syncfusion.XForms.ComboBox.SelectionChangingEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return;
            if (e == null || e.Value == null)
                return;
            var item = e.Value;
            if (item is OrderAssociatedShop)
            {
                OnSelectedShopChange((OrderAssociatedShop)item);
            }
        }

        /// <summary>
        /// The iOS counterpart of ShopComboBox_SelectionChanging.
        /// </summary>
        private void ShopComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;
            if (e == null || e.Value == null)
                return;
            var item = e.Value;
            if (item is OrderAssociatedShop)
            {
                OnSelectedShopChange((OrderAssociatedShop)item);
            }
        }

        private void OnSelectedShopChange(OrderAssociatedShop selectedShop)
        {
            // Ignored when no shop is selected yet. On Android, picking the shop already selected
            // (same Guid) is ignored.
            if (ViewModel.SelectedShop == null)
                return;
            if (Device.RuntimePlatform == Device.Android && ViewModel.SelectedShop.Guid == selectedShop.Guid)
                return;
            ViewModel.SelectedShop = selectedShop;
            // Called with its default argument, unlike the address path, which passes false.
            ViewModel.HandelShopChanged();

        }
        #endregion
    }
}
