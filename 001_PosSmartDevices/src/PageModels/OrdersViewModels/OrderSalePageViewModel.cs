/*
 * Backs a page listing one customer's orders. GetOrdersAsync fetches the orders through the
 * tickets service, while SelectedOrder and CustomerGuid are set from outside, and the customer
 * text and enable flags are derived from those two values. Their setters raise change
 * notifications for the derived properties, since those have no backing fields.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class OrderSalePageViewModel : ViewModelBase
    {
        private ObservableCollection<TicketViewModel> orders;
        private TicketViewModel _selectedOrder;
        private bool _enableGridTapped;
        private Guid _customerGuid;
        private string _customerName;
        private bool _isNewOrderVisible;

        public ObservableCollection<TicketViewModel> Orders
        {
            get { return orders; }
            set { SetProperty(ref orders, value); }
        }
        public TicketViewModel SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                SetProperty(ref _selectedOrder, value);
                OnPropertyChanged(nameof(CustomerAddress));
            }
        }
        public bool EnableGridTapped
        {
            get { return _enableGridTapped; }
            set { SetProperty(ref _enableGridTapped, value); }
        }
        /// <summary>
        /// Fixed at construction; it hides New order and changes the order type sent in searches.
        /// </summary>
        private bool IsClosingOut { get; set; }

        public OrderSalePageViewModel(MaterialViewModel materialViewModel, bool isClosingOut = false)
        {
            IsClosingOut = isClosingOut;
            Orders = new ObservableCollection<TicketViewModel>();
            this.IsNewOrderVisible = !this.IsClosingOut;
            this.EnableGridTapped = true;
        }

        public bool IsReturnToOrderVisible => InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ViewOrdersTab);
        /// <summary>
        /// Reads SelectedOrder.OrderType, so it expects an order to be selected.
        /// </summary>
        public bool IsHasOrderPermission => InMemoryDataRepository.IsPosHasOrderType(SelectedOrder.OrderType);

        public string CustomerAddress => GetCustomerAddressInfoText();
        /// <summary>
        /// Empty with no customer. Otherwise the selected order's own address wins, then the
        /// customer's default address from the local database, and finally an empty string.
        /// </summary>
        string GetCustomerAddressInfoText()
        {
            if (CustomerGuid.IsNullOrEmpty())
                return string.Empty;

            if (SelectedOrder != null && SelectedOrder.OrderInfo != null)
                return SelectedOrder.OrderInfo.CustomerAddress.FullAddressText;

            var customer = SqlLiteDataRepository.CustomersService.GetCustomerWithAddress(CustomerGuid);
            if (customer != null)
                return SqlLiteDataRepository.CustomerAddressService.GetDefaultCustomerAddress(CustomerGuid, customer.DefaultAddressGUID).FullAddressText;
            return string.Empty;
        }
        public string CustomerPhone => CustomerGuid.IsNullOrEmpty() ? string.Empty : SqlLiteDataRepository.CustomersService.GetCustomerPhone(CustomerGuid);
        public string CustomerNameAndPhone => CustomerName + "  " + CustomerPhone;
        public Guid CustomerGuid
        {
            get { return _customerGuid; }
            set
            {
                // Address, name-and-phone, selection and new-order enable all read this value, so
                // each is re-notified here.
                SetProperty(ref _customerGuid, value);
                OnPropertyChanged(nameof(CustomerAddress));
                OnPropertyChanged(nameof(CustomerNameAndPhone));
                OnPropertyChanged(nameof(IsCustomerSelected));
                OnPropertyChanged(nameof(IsNewOrderEnable));
            }
        }
        public string CustomerName
        {
            get { return _customerName; }
            set
            {
                SetProperty(ref _customerName, value);
                OnPropertyChanged(nameof(CustomerNameAndPhone));
            }
        }
        public bool IsCustomerSelected => !CustomerGuid.IsNullOrEmpty();
        /// <summary>
        /// Requires a customer and IsOnBackground being false; SetEnableMode changes the latter and
        /// re-raises this.
        /// </summary>
        public bool IsNewOrderEnable => this.IsCustomerSelected && !IsOnBackground;
        public bool IsNewOrderVisible
        {
            get { return _isNewOrderVisible; }
            set { SetProperty(ref _isNewOrderVisible, value); }
        }
        /// <summary>
        /// Without an internet connection, an alert is shown and Orders stays unchanged. The search
        /// asks for order type 4 when closing out and 6 otherwise. The result replaces Orders with
        /// a new collection rather than refilling the old one.
        /// </summary>
        public async void GetOrdersAsync(Guid customerGuid)
        {
            if (!await IsInternetConnected(false))
            {
                ShowNoInternetConnectionAlert();
                return;
            }
            OrderSearchCriteria searchCriteria = new OrderSearchCriteria();
            searchCriteria.CustomerGuid = customerGuid;
            searchCriteria.OrderType = 0;
            searchCriteria.OrderType = IsClosingOut ? searchCriteria.OrderType + 4 : 6;
            Orders = new ObservableCollection<TicketViewModel>(await DataRepository.TicketsService.GetOrdersAsync(searchCriteria));
        }

        public void SetEnableMode(bool enable)
        {
            IsOnBackground = !enable;
            this.OnPropertyChanged(nameof(IsNewOrderEnable));
        }

        /// <summary>
        /// Removal happens only when an order with the selected order's Guid is in the list.
        /// </summary>
        public void RemoveSelectecOrderFromList()
        {
            if (Orders != null && SelectedOrder != null && Orders.Any(o => o.Guid == SelectedOrder.Guid))
                Orders.Remove(SelectedOrder);
        }
        /// <summary>
        /// The collection is cleared and dropped through the field, so no notification is raised
        /// for Orders. Clearing SelectedOrder goes through its setter and does notify, including
        /// CustomerAddress.
        /// </summary>
        public void Dispose()
        {
            if (orders != null)
            {
                orders.Clear();
                orders = null;
            }
            if(SelectedOrder!=null)
                SelectedOrder = null;
        }
    }
}
