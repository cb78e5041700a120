/*
 * Drives the orders management page: it holds the search criteria, loads matching orders and
 * exposes totals, button states, icons and a text summary of the active filter. The constructor
 * takes the station GUID from the current POS card, applies a default OrderFilter through
 * SetSearchCriteria and reads the manage-delivery permission once. SetSearchCriteria copies the
 * filter fields into SearchCriteria and keeps the filter in m_Filters, which the summary text
 * reads. GetOrdersAsync then fetches with SearchCriteria and replaces Orders, which ends the
 * loading state. Button enablement combines the POS order options, employee permissions and
 * whether the current ticket is being edited.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    /// <summary>
    /// Criteria passed to TicketsService.GetOrdersAsync; by default there is no order type, any
    /// customer, no EDD, no order number, and the state is Waiting, Assigned and InDelivery.
    /// </summary>
    public class OrderSearchCriteria
    {
        public OrderSearchCriteria()
        {
            OrderType = (int)Enum.OrderType.None;

            CustomerGuid = Guid.Empty;
            EDD = null;
            OrderNumber = 0;
            OrderState = 0;
            // OrderState is a bit set; summing the flags equals OR-ing them as long as each is a
            // distinct bit, and the state text later reads it back with bit tests.
            OrderState += (int)Enum.FilterOrderState.Waiting;
            OrderState += (int)Enum.FilterOrderState.Assigned;
            OrderState += (int)Enum.FilterOrderState.InDelivery;
        }

        public int OrderType { get; set; }
        public int OrderState { get; set; }

        public Guid CustomerGuid { get; set; }
        public int OrderNumber { get; set; }
        public DateTime? EDD { get; set; }

        /// <summary>
        /// Set once by the page constructor; SetSearchCriteria does not touch it, so it survives
        /// every filter change.
        /// </summary>
        public Guid StationGuid { get; set; }

        public bool IsRTL
        {
            get => Configuration.IsRtl();
        }
    }

    public class OrdersManagementPageViewModel : ViewModelBase
    {
        ImageSource _filterImageSource = ImageResourceExtension.GetImageSource("Filter_Icon_Gray.png");

        /// <summary>
        /// Read only in the constructor, so a permission change after the page is built is not
        /// reflected in IsManageDeliveryButtonEnable.
        /// </summary>
        bool _isEmployeeHasManageDeliveryOrderPermission;
        /// <summary>
        /// Only one of four conditions in IsManageDeliveryButtonEnable; written by SetEnableMode
        /// and by that property's setter.
        /// </summary>
        bool _isManageDeliveryButtonEnable = true;
        ObservableCollection<TicketViewModel> orders;

        public OrderSearchCriteria SearchCriteria { get; set; }

        /// <summary>
        /// Last filter applied; the constructor creates it through GetSearchCriteria, and the
        /// summary text returns empty while it is null.
        /// </summary>
        OrderFilter m_Filters;

        /// <summary>
        /// Recomputed on each read; the view refreshes it only when a change for
        /// ManageDeliverySource is raised, which the IsManageDeliveryButtonEnable setter does.
        /// </summary>
        public ImageSource ManageDeliverySource
        {
            get => ImageResourceExtension.GetImageSource(IsManageDeliveryButtonEnable ? "Management_Delivery_Icon_Gray.png" : "Disable_Management_Delivery_Icon_Gray.png");
        }

        public ImageSource OrderImageSource
        {
            get => ImageResourceExtension.GetImageSource(IsSaleOrderEnabled ? "Order_Icon_Gray.png" : "Disable_Order_Icon_Gray.png");
        }

        public ImageSource PickupImageSource
        {
            get => ImageResourceExtension.GetImageSource(IsPayPickupOrderEnable ? "Pickup_Icon_Gray.png" : "Disable_Pickup_Icon_Gray.png");
        }

        /// <summary>
        /// Sums Net over every loaded order and formats it with ToPrice; a null or empty list
        /// formats 0. Since these totals are computed, the loaders raise their names after Orders
        /// is replaced or cleared.
        /// </summary>
        public string TotalOrdersValue
        {
            get => (Orders == null || Orders.Count == 0 ? 0d : Orders.Sum(ti => ti.Net)).ToPrice();
        }

        public string TotalOrdersCount
        {
            get => (Orders == null || Orders.Count == 0 ? 0 : Orders.Count).ToString();
        }

        public ObservableCollection<TicketViewModel> Orders
        {
            get => orders;
            set
            {
                SetProperty(ref orders, value);
                // Assigning a new list is what ends the loading state started in GetOrdersAsync.
                IsLoading = false;
            }
        }

        TicketViewModel _selectedOrder;
        public TicketViewModel SelectedOrder
        {
            get => _selectedOrder;
            set => SetProperty(ref _selectedOrder, value);
        }

        bool _enableGridTapped;
        public bool EnableGridTapped
        {
            get => _enableGridTapped;
            set => SetProperty(ref _enableGridTapped, value);
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ImageSource FilterImageSource
        {
            get => _filterImageSource;
            set => SetProperty(ref _filterImageSource, value);
        }

        /// <summary>
        /// True only when the employee has the permission, the enable flag is set, the POS offers
        /// delivery orders and no ticket is being edited. Setting true therefore can still read
        /// back false.
        /// </summary>
        public bool IsManageDeliveryButtonEnable
        {
            get => _isEmployeeHasManageDeliveryOrderPermission && _isManageDeliveryButtonEnable && IsPosHasDeliveryOrderType &&
                   !IsThereEditingTransaction();
            set
            {
                SetProperty(ref _isManageDeliveryButtonEnable, value);
                OnPropertyChanged(nameof(ManageDeliverySource));
            }
        }

        /// <summary>
        /// A current ticket counts as being edited when it is an exchange sale of either kind, even
        /// with no items, or when it holds any items; with no current ticket nothing is being
        /// edited.
        /// </summary>
        bool IsThereEditingTransaction()
        {
            if (InMemoryDataRepository.CurrentTicket == null)
                return false;

            if (InMemoryDataRepository.CurrentTicket.IsSaleTicketForGeneralExchange ||
                InMemoryDataRepository.CurrentTicket.IsSaleTicketForExchangeFromSale)
                return true;

            return InMemoryDataRepository.CurrentTicket.TicketItemsCount != 0;
        }

        public OrdersManagementPageViewModel()
        {
            // SearchCriteria must exist before SetSearchCriteria writes into it; the default
            // OrderFilter's fields then overwrite the OrderSearchCriteria defaults except
            // StationGuid.
            SearchCriteria = new OrderSearchCriteria
            {
                StationGuid = Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid
            };

            SetSearchCriteria(GetSearchCriteria());

            EnableGridTapped = true;

            _isEmployeeHasManageDeliveryOrderPermission = InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ManageDeliveryOrder);
            // The permission field has no property of its own, so the combined flag is raised to
            // refresh the button and its binding.
            OnPropertyChanged(nameof(IsManageDeliveryButtonEnable));
        }

        public async void GetOrdersAsync()
        {
            // Loading is shown for both the connectivity check and the fetch.
            IsLoading = true;

            var isConnected = await CheckInternetConnected();
            if (!isConnected)
            {
                // When offline the existing list is emptied in place, so the loading state is
                // ended and the totals are raised here.
                Orders?.Clear();
                IsLoading = false;
                OnPropertyChanged(nameof(TotalOrdersValue));
                OnPropertyChanged(nameof(TotalOrdersCount));
                return;
            }

            // Each online load resets the filter icon to the gray one.
            FilterImageSource = ImageResourceExtension.GetImageSource("Filter_Icon_Gray.png");

            // Replacing the collection goes through the Orders setter, which raises the change and
            // clears IsLoading; the totals are raised after because they depend on the new list.
            Orders = new ObservableCollection<TicketViewModel>(
                await DataRepository.TicketsService.GetOrdersAsync(SearchCriteria));

            OnPropertyChanged(nameof(TotalOrdersValue));
            OnPropertyChanged(nameof(TotalOrdersCount));
        }

        public async Task<bool> CheckInternetConnected()
        {
            return await IsInternetConnected(false);
        }

        /// <summary>
        /// IsOnBackground is always the inverse of enable; the field is written directly and the
        /// combined property raised so the button refreshes.
        /// </summary>
        public void SetEnableMode(bool enable)
        {
            IsOnBackground = !enable;
            _isManageDeliveryButtonEnable = enable;
            OnPropertyChanged(nameof(IsManageDeliveryButtonEnable));
        }

        public void RemoveSelectecOrderFromList()
        {
            // Nothing happens when there is no list, no selection, or no loaded order with the
            // selected Guid; otherwise the SelectedOrder instance is removed.
            if (Orders != null && SelectedOrder != null && Orders.Any(o => o.Guid == SelectedOrder.Guid))
                Orders.Remove(SelectedOrder);
        }

        /// <summary>
        /// Sets the search criteria.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public void SetSearchCriteria(OrderFilter filters)
        {
            // Stored first so that FiltersFormattedText, raised at the end, describes the same
            // filter that SearchCriteria now holds.
            m_Filters = filters;

            // SetSearchCriteria from filter
            SearchCriteria.EDD = filters.EDD;
            // A number of 0 means any order number, which the summary shows as All.
            SearchCriteria.OrderNumber = filters.Number;
            SearchCriteria.CustomerGuid = filters.CustomerGuid;
            SearchCriteria.OrderType = filters.Type;
            SearchCriteria.OrderState = filters.State;

            OnPropertyChanged(nameof(FiltersFormattedText));
        }

        public OrderFilter GetSearchCriteria()
        {
            // Lazily creates a default filter so callers, including the constructor, never get
            // null.
            if (m_Filters == null)
                m_Filters = new OrderFilter();

            return m_Filters;
        }

        public FormattedString FiltersFormattedText
        {
            get => GetFiltersFormattedString();
        }

        /// <summary>
        /// Builds ten spans, a label and a value for each of order type, state, customer, EDD and
        /// number. Labels read "Name: " in the label color and values use the value color. UWP gets
        /// the small font size, other platforms the medium one.
        /// </summary>
        FormattedString GetFiltersFormattedString()
        {
            var formattedString = new FormattedString();

            if (m_Filters == null)
                return formattedString;

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{AppResources.OrderType + ":"} ",
                    ForegroundColor = ApplicationResourceDictionary.LabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                }
            );

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{GetFilterOrderTypeStr() + " "} ",
                    ForegroundColor = ApplicationResourceDictionary.ValueLabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                });

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{AppResources.OrderStateFilter + ":"} ",
                    ForegroundColor = ApplicationResourceDictionary.LabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                }
            );

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{GetFilterOrderStateStr() + " "} ",
                    ForegroundColor = ApplicationResourceDictionary.ValueLabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                });

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{AppResources.OrderCustomer + ":"} ",
                    ForegroundColor = ApplicationResourceDictionary.LabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                }
            );

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{GetFilterOrderCustomerName() + " "} ",
                    ForegroundColor = ApplicationResourceDictionary.ValueLabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                });

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{AppResources.EDD + ":"} ",
                    ForegroundColor = ApplicationResourceDictionary.LabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                }
            );

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{GetFilterOrderEDDStr() + " "} ",
                    ForegroundColor = ApplicationResourceDictionary.ValueLabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                });

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{AppResources.OrderNumber + ":"} ",
                    ForegroundColor = ApplicationResourceDictionary.LabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                }
            );

            formattedString.Spans.Add(
                new Span
                {
                    Text = $"{GetFilterOrderNumberStr() + " "} ",
                    ForegroundColor = ApplicationResourceDictionary.ValueLabelTextColor,
                    FontSize = Device.RuntimePlatform != "UWP"
                        ? ApplicationResourceDictionary.MediumFontSize
                        : ApplicationResourceDictionary.SmallFontSize
                });

            return formattedString;
        }

        string GetFilterOrderTypeStr()
        {
            // All is compared as a whole before any bit test; otherwise Delivery wins over Pickup
            // when both bits are set, and no matching bit gives an empty string.
            if (m_Filters.Type == (int)Enum.FilterOrderType.All)
                return AppResources.All;

            if ((m_Filters.Type & (int)Enum.FilterOrderType.Delivery) != 0)
                return AppResources.Delivery;

            if ((m_Filters.Type & (int)Enum.FilterOrderType.Pickup) != 0)
                return AppResources.Pickup;

            return string.Empty;
        }

        string GetFilterOrderEDDStr()
        {
            // No EDD shows Any; a set date goes through ToFormattedDate(true, false).
            if (!m_Filters.EDD.HasValue)
                return AppResources.Any;

            return m_Filters.EDD.Value.ToFormattedDate(true, false);
        }

        string GetFilterOrderCustomerName()
        {
            // Guid.Empty stands for all customers; otherwise the stored CustomerName is shown as
            // is.
            if (m_Filters.CustomerGuid == Guid.Empty)
                return AppResources.All;

            return m_Filters.CustomerName;
        }

        string GetFilterOrderNumberStr()
        {
            if (m_Filters.Number == 0)
                return AppResources.All;

            return m_Filters.Number.ToString();
        }

        /// <summary>
        /// Joins every set state bit with commas in a fixed order; e.g. waiting and assigned give
        /// "Assigned, Waiting". The Canceled bit is shown with the Cancelled text.
        /// </summary>
        string GetFilterOrderStateStr()
        {
            string stateStr = string.Empty;

            // A state equal to All as a whole short-circuits to All before the bit tests.
            if (m_Filters.State == (int)Enum.FilterOrderState.All)
                return AppResources.All;

            if ((m_Filters.State & (int)Enum.FilterOrderState.Assigned) != 0)
                stateStr = AppResources.OrderAssigned;

            if ((m_Filters.State & (int)Enum.FilterOrderState.Waiting) != 0)
                stateStr += (stateStr == string.Empty ? string.Empty : ", ") + AppResources.Waiting;

            if ((m_Filters.State & (int)Enum.FilterOrderState.Canceled) != 0)
                stateStr += (stateStr == string.Empty ? string.Empty : ", ") + AppResources.Cancelled;

            if ((m_Filters.State & (int)Enum.FilterOrderState.InDelivery) != 0)
                stateStr += (stateStr == string.Empty ? string.Empty : ", ") + AppResources.InDelivery;

            // The Paid bit is shown with the Delivered text.
            if ((m_Filters.State & (int)Enum.FilterOrderState.Paid) != 0)
                stateStr += (stateStr == string.Empty ? string.Empty : ", ") + AppResources.Delivered;

            // A state with none of the tested bits gives an empty string.
            return stateStr;
        }

        public bool IsPayPickupOrderEnable
        {
            // Paying pickup orders needs no ticket being edited, the PayPickupOrder permission and
            // a POS that offers pickup.
            get => !IsThereEditingTransaction() && CurrentUser.IsHasPermission(Enum.EmployeePermissionType.PayPickupOrder) && IsPosHasPickupOrderType;
        }

        public bool IsPosAllowOrders
        {
            // Every POS order-type check returns false while OrdersOptions is null.
            get => InMemoryDataRepository.OrdersOptions != null && InMemoryDataRepository.OrdersOptions.OrderType != (int)Enum.OrderType.None;
        }

        public bool IsPosHasPickupOrderType
        {
            // Pickup is tested with bit value 1 rather than a named flag, while
            // GetFilterOrderTypeStr uses FilterOrderType.Pickup for the pickup text.
            get => InMemoryDataRepository.OrdersOptions != null && (InMemoryDataRepository.OrdersOptions.OrderType & 1) != 0;
        }

        public bool IsPosHasDeliveryOrderType
        {
            get => InMemoryDataRepository.OrdersOptions != null && (InMemoryDataRepository.OrdersOptions.OrderType & (int)Enum.OrderType.Delivery) != 0;
        }

        public bool EmployeeHasDeliveryOrderType
        {
            get => CurrentUser.IsHasPermission(Enum.EmployeePermissionType.AddDeliveryOrder);
        }

        public bool EmployeeHasPickupOrderType
        {
            get => CurrentUser.IsHasPermission(Enum.EmployeePermissionType.AddPickupOrder);
        }

        public bool IsSaleOrderEnabled
        {
            // Creating an order needs no ticket being edited, a POS with some order type, and
            // permission to add either delivery or pickup orders.
            get => !IsThereEditingTransaction() && IsPosAllowOrders && (EmployeeHasDeliveryOrderType || EmployeeHasPickupOrderType);
        }

        public void Dispose()
        {
            // The list is dropped only when it has items; an empty list stays assigned. Writing
            // the field bypasses the Orders setter, so no change for Orders is raised, while
            // SelectedOrder is cleared through its setter.
            if (orders != null && orders.Count > 0)
            {
                orders.Clear();
                orders = null;
            }

            if (SelectedOrder != null)
                SelectedOrder = null;
        }
    }
}
