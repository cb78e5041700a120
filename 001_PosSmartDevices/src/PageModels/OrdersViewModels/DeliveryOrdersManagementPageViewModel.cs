/*
 * Drives a delivery-order screen: a driver tab list, with an "All" tab at index 0, sits beside the
 * orders visible for the selected tab. Orders are fetched from the server into AllOrders, whose
 * setter rebuilds the visible Orders copies and the per-driver counts. A one-minute timer recounts
 * from the cached orders without refetching. State changes are sent to the server as
 * OrderChangeStateParameters, and callers write the outcome back with SetOrderState or
 * UndoOrderChanges. Before starting a delivery, CheckAssignedOrders compares a fresh server
 * snapshot with the local assigned orders and fills OrdersToBeStartDelivery when they match.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    class DeliveryOrdersManagementPageViewModel : ViewModelBase
    {
        #region Fields and Properties

        /// <summary>
        /// Full unfiltered order set from the last fetch. It stays null until the first successful
        /// fetch and is replaced as a whole, never merged.
        /// </summary>
        ObservableCollection<TicketViewModel> _allOrders;
        /// <summary>
        /// Visible list of the selected tab. It holds copies of AllOrders items, so edits to them
        /// must be written back through UpdateDriverListViewInfo.
        /// </summary>
        ObservableCollection<TicketViewModel> _orders = new ObservableCollection<TicketViewModel>();
        /// <summary>
        /// Index 0 is always the "All" tab with Guid.Empty, and real drivers follow. Several checks
        /// compare against DriverList[0] by reference to detect that tab.
        /// </summary>
        ObservableCollection<DriverTabItemModel> _driverList = new ObservableCollection<DriverTabItemModel>();
        bool _isRefreshButtonEnable = true;
        List<Driver> DriverModelList;
        /// <summary>
        /// Server snapshot taken by CheckAssignedOrders. It is kept apart from AllOrders until
        /// RefreshFromServerOrdersList promotes it.
        /// </summary>
        List<TicketViewModel> OrdersFromServer;
        /// <summary>
        /// Set only when IsOrdersUpToDate succeeds, to the server's assigned orders for the
        /// selected driver. It otherwise keeps its previous value.
        /// </summary>
        public List<TicketViewModel> OrdersToBeStartDelivery;
        /// <summary>
        /// Remembered so that its highlight can be cleared when another tab is chosen.
        /// </summary>
        DriverTabItemModel _previouslySelected;
        DriverTabItemModel _selectedDriver;
        /// <summary>
        /// Area filter for Waiting orders. Null or empty means no filtering.
        /// </summary>
        List<DeliveryAreaItemViewModel> _selectedDeliveryAreas;

        public IAdvancedTimer RefreshDriverListTimer;
        /// <summary>
        /// Gate for RefreshExternalOperationList. While false, that method does nothing.
        /// </summary>
        public bool RefreshExternalOperations = false;

        /// <summary>
        /// Rebuilt by each GetOrdersAsync call and reused by CheckAssignedOrders. It is null until
        /// the first fetch starts.
        /// </summary>
        public OrderSearchCriteria SearchCriteria { get; set; }

        /// <summary>
        /// Assigning a new collection re-filters Orders and recounts the tabs. Changing items in
        /// place does not, which is why the update methods below call FillDriversOrderCount
        /// themselves.
        /// </summary>
        public ObservableCollection<TicketViewModel> AllOrders
        {
            get => _allOrders;
            set
            {
                SetProperty(ref _allOrders, value);
                GetSelectedDriverOrders();
                FillDriversOrderCount();
            }
        }
        public ObservableCollection<TicketViewModel> Orders { get => _orders; set => SetProperty(ref _orders, value); }
        public ObservableCollection<DriverTabItemModel> DriverList { get => _driverList; set => SetProperty(ref _driverList, value); }
        public bool IsRefreshButtonEnable { get => _isRefreshButtonEnable; set => SetProperty(ref _isRefreshButtonEnable, value); }

        /// <summary>
        /// The dependent properties are computed rather than stored, so the setter raises their
        /// change notifications by hand after restyling and re-filtering.
        /// </summary>
        public DriverTabItemModel SelectedDriver
        {
            get => _selectedDriver;
            set
            {
                SetProperty(ref _selectedDriver, value);
                OnSelectedDriverChanged();
                OnPropertyChanged(nameof(IsStartDeliveryButtonEnable));
                OnPropertyChanged(nameof(AllowDropInAssignedColumn));
                OnPropertyChanged(nameof(SelectedDriverModel));
            }
        }
        public bool IsStartDeliveryButtonEnable => EnableStartDeliveryButton();
        /// <summary>
        /// Dropping into the assigned column is refused with no selection, on the "All" tab, and
        /// for a driver already en route.
        /// </summary>
        public bool AllowDropInAssignedColumn
        {
            get
            {
                if (SelectedDriver == null)
                    return false;
                return SelectedDriver != DriverList[0] && !SelectedDriver.IsEnRoute;
            }
        }
        /// <summary>
        /// Looks up the full Driver record by GUID. It yields null when no driver has that GUID.
        /// </summary>
        public Driver SelectedDriverModel => DriverModelList.Where(d => d.GUID == SelectedDriver.Guid).FirstOrDefault();
        /// <summary>
        /// Shows the "filtered" text as soon as any area is unselected. A null list, or one with
        /// every area selected, shows the plain text.
        /// </summary>
        public string FilterText => _selectedDeliveryAreas != null && _selectedDeliveryAreas.FirstOrDefault(a => a.IsSelected == false) != null ? AppResources.DeliveryOrderFilterd : AppResources.DeliveryOrderFilter;

        #endregion

        #region Constructor

        /// <summary>
        /// Neither load is awaited, so drivers and orders may arrive in either order. Both paths
        /// guard against the other's data being missing. If orders land first, the tab counts stay
        /// empty until the next timer tick or refresh.
        /// </summary>
        public DeliveryOrdersManagementPageViewModel()
        {
            InitDriverListTimer();
            FillDriversList();
            GetOrdersAsync();
        }

        #endregion

        /// <summary>
        /// Reuses an already assigned timer, otherwise takes a fresh instance. It fires every 60000
        /// ms, which is one minute.
        /// </summary>
        void InitDriverListTimer()
        {
            if (RefreshDriverListTimer == null)
                RefreshDriverListTimer = DependencyService.Get<IAdvancedTimer>(DependencyFetchTarget.NewInstance);

            RefreshDriverListTimer.InitTimer(60000, TimerElapsed, true);
            RefreshDriverListTimer.StartTimer();
        }

        /// <summary>
        /// Marshals to the main thread because the recount writes to bound tab items. It only
        /// recounts the cached AllOrders and fetches nothing.
        /// </summary>
        void TimerElapsed(object o, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                FillDriversOrderCount();
            });
        }

        /// <summary>
        /// While IsRefreshButtonEnable is false, EnableStartDeliveryButton also returns false. The
        /// notifications before and after the fetch therefore disable start-delivery for the
        /// duration of the fetch.
        /// </summary>
        public async Task Refresh()
        {
            IsRefreshButtonEnable = false;
            OnPropertyChanged(nameof(IsStartDeliveryButtonEnable));

            await GetOrdersAsync();

            IsRefreshButtonEnable = true;
            OnPropertyChanged(nameof(IsStartDeliveryButtonEnable));
            OnPropertyChanged(nameof(AllowDropInAssignedColumn));
        }

        /// <summary>
        /// Only resets the selected tab's StartTripTime to the default DateTime, the same value
        /// FillDriversOrderCount gives drivers with no orders.
        /// </summary>
        public void RefreshDriversList()
        {
            SelectedDriver.StartTripTime = new System.DateTime();
        }

        /// <summary>
        /// A null driver result leaves the current tabs untouched. Otherwise the list is rebuilt
        /// with the "All" tab first and the drivers in service order.
        /// </summary>
        async void FillDriversList()
        {
            DriverModelList = await DriversService.GetDriversAsync(InMemoryDataRepository.CurrentPosCard.Guid);
            if (DriverModelList == null)
                return;

            DriverList.Clear();

            DriverList.Add(new DriverTabItemModel()
            {
                Guid = System.Guid.Empty,
                Name = AppResources.All,
                MinusLimitValue = 0,
                AssignedOrdersCountText = string.Empty,
                AssignedOrdersValueText = string.Empty,
                IsCollectOrderValueBeforeStartDelivery = false
            });
            // IsCollectOrderValueBeforeStartDelivery is evaluated once here and read later by
            // PrepareChangeStateParameters.
            for (int i = 0; i < DriverModelList.Count; i++)
                DriverList.Add(new DriverTabItemModel()
                {
                    Guid = DriverModelList[i].GUID,
                    Name = DriverModelList[i].ToString(),
                    MinusLimitValue = DriverModelList[i].MinusLimitValue,
                    AssignedOrdersCountText = string.Empty,
                    AssignedOrdersValueText = string.Empty,
                    IsCollectOrderValueBeforeStartDelivery = DriverModelList[i].IsCollectOrderValueBeforeStartDelivery()
                });

            // Selecting the "All" tab runs the selection logic, which highlights it and fills
            // Orders if orders are already loaded.
            SelectedDriver = DriverList[0];
        }

        #region Get Orders

        /// <summary>
        /// Scopes the query to delivery orders of the current POS card.
        /// </summary>
        public async Task GetOrdersAsync()
        {
            SearchCriteria = new OrderSearchCriteria
            {
                StationGuid = InMemoryDataRepository.CurrentPosCard.Guid,
                OrderType = (int)OrderType.Delivery,
            };

            // Offline, only the visible list is cleared. AllOrders and the tab counts keep the
            // last fetched data.
            if (!await IsInternetConnected(false))
            {
                Orders.Clear();
                return;
            }
            // Assigning through the property triggers the re-filter and the recount.
            AllOrders = new ObservableCollection<TicketViewModel>(await TicketsService.GetOrdersAsync(SearchCriteria));
        }

        #endregion

        #region Update List on selection change

        /// <summary>
        /// Clears the old tab's highlight before applying the new one, then re-filters for the new
        /// selection.
        /// </summary>
        void OnSelectedDriverChanged()
        {
            if (_previouslySelected != null)
                SetListItemStyle(_previouslySelected, false);

            SetListItemStyle(SelectedDriver, true);
            _previouslySelected = SelectedDriver;

            GetSelectedDriverOrders();
        }

        /// <summary>
        /// Tolerates null, which covers the first selection and a cleared selection.
        /// </summary>
        void SetListItemStyle(DriverTabItemModel listItem, bool selected)
        {
            if (listItem == null)
                return;

            if (selected)
            {
                listItem.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                listItem.TextColor = Color.White;
                listItem.TripTextColor = Color.White;
            }
            else
            {
                listItem.BackgroundColor = Color.White;
                listItem.TextColor = Color.Black;
                listItem.TripTextColor = ApplicationResourceDictionary.ValueLabelTextColor;
            }
        }

        /// <summary>
        /// Example: five orders, two for driver A, one of them InDelivery on trip 7. The "All" tab
        /// gets "5". A gets "2", the summed Net of the two as a price, and trip 7 with its start
        /// date and trip GUID. A driver with no orders gets empty count text and a reset
        /// StartTripTime. A driver with orders but none InDelivery keeps its earlier trip fields.
        /// </summary>
        void FillDriversOrderCount()
        {
            if (AllOrders == null || DriverList == null || DriverList.Count == 0)
                return;

            int count = AllOrders.Count;
            DriverList[0].AssignedOrdersCountText = count.ToString().ToLocalizedString();
            DriverList[0].AssignedOrdersValueText = string.Empty;
            // Starts at 1 to skip the "All" tab, whose figures were set above.
            for (int i = 1; i < DriverList.Count; i++)
            {
                int c = AllOrders.Where(o => o.OrderInfo.DriverGUID == DriverList[i].Guid).Count();

                DriverList[i].AssignedOrdersCountText = c == 0 ? string.Empty : c.ToString().ToLocalizedString();
                DriverList[i].AssignedOrdersValueText = AllOrders.Where(o => o.OrderInfo.DriverGUID == DriverList[i].Guid).Sum(t => t.Net).ToPrice();
                if (c == 0)
                {
                    DriverList[i].StartTripTime = new System.DateTime();
                }
                else
                {
                    var order = AllOrders.Where(o => o.OrderInfo.DriverGUID == DriverList[i].Guid && o.State == (int)TicketState.InDelivery).FirstOrDefault();
                    if (order != null)
                    {
                        DriverList[i].TripNumber = order.OrderInfo.TripNumber;
                        DriverList[i].StartTripTime = order.OrderInfo.StartDeliveryDate;
                        DriverList[i].TripGuid = order.OrderInfo.TripGUID;
                        // Mirrors the running trip number onto the selected driver's Driver
                        // record.
                        if (SelectedDriverModel != null && SelectedDriverModel.GUID == DriverList[i].Guid)
                            SelectedDriverModel.LastTripNumber = order.OrderInfo.TripNumber;
                    }
                }
            }
        }

        public void GetSelectedDriverOrders()
        {
            if (Orders == null || AllOrders == null)
                return;

            FillInterface();
        }

        /// <summary>
        /// Shows the selected driver's orders plus unassigned ones, and every order on the "All"
        /// tab, whose Guid is empty. Each shown item is a copy, so UI edits do not reach AllOrders
        /// directly.
        /// </summary>
        void FillInterface()
        {
            if (SelectedDriver == null)
                return;

            Orders.Clear();
            // Example with driver A selected: an unassigned Waiting order in a selected area is
            // shown, one in an unselected area is hidden, an Assigned order of A is shown and an
            // order of driver B is hidden.
            foreach (var order in AllOrders)
            {
                // An area filter applies only to orders still in Waiting state; with no
                // filter list or an empty one, every such order passes. Other states are never
                // hidden by area.
                if (order.State == (int)TicketState.Waiting && (_selectedDeliveryAreas != null && _selectedDeliveryAreas.Count != 0 && _selectedDeliveryAreas.FirstOrDefault(a => a.Guid == order.OrderInfo.AreaGUID && a.IsSelected) == null))
                    continue;
                else if (SelectedDriver.Guid.IsNullOrEmpty() || order.OrderInfo.DriverGUID == SelectedDriver.Guid || order.OrderInfo.DriverGUID == System.Guid.Empty)
                    Orders.Add(order.Copy());
            }
        }

        #endregion

        #region Update Data source after Change State
        /// <summary>
        /// Syncs a changed copy back into AllOrders by Guid and does nothing if none matches.
        /// Orders itself is not rebuilt here, only the counts and the start-delivery button state.
        /// </summary>
        public void UpdateDriverListViewInfo(TicketViewModel order)
        {
            var orderItem = AllOrders.Where(o => o.Guid == order.Guid).FirstOrDefault();

            if (orderItem == null)
                return;

            orderItem.OrderInfo.DriverGUID = order.OrderInfo.DriverGUID;
            orderItem.State = order.State;
            FillDriversOrderCount();
            OnPropertyChanged(nameof(IsStartDeliveryButtonEnable));
        }
        /// <summary>
        /// Mutates the passed order, usually an item of Orders, then writes it back to the master
        /// list.
        /// </summary>
        public void SetOrderState(TicketViewModel order, System.Guid driverGuid, TicketState state)
        {
            order.OrderInfo.DriverGUID = driverGuid;
            order.State = (int)state;
            UpdateDriverListViewInfo(order);
        }
        #endregion

        #region Undo Changes
        /// <summary>
        /// Restores the given driver and state on the order and rebuilds the visible list around
        /// it.
        /// </summary>
        public void UndoOrderChanges(TicketViewModel order, System.Guid driverGuid, TicketState state)
        {
            if (Orders == null || AllOrders == null)
                return;

            order.OrderInfo.DriverGUID = driverGuid;
            order.State = (int)state;
            FillInterface(order, driverGuid, state);
        }

        /// <summary>
        /// Unlike the parameterless overload, this one applies no area filter and matches orders by
        /// OrderInfo.GUID. The restored order's master entry is updated but not copied into the
        /// list.
        /// </summary>
        void FillInterface(TicketViewModel order, System.Guid driverGuid, TicketState state)
        {
            Orders.Clear();
            foreach(var orderItem in AllOrders)
            {
                if (orderItem.OrderInfo.GUID == order.OrderInfo.GUID)
                {
                    orderItem.OrderInfo.DriverGUID = driverGuid;
                    orderItem.State = (int)state;
                }
                else if (SelectedDriver.Guid.IsNullOrEmpty() || orderItem.OrderInfo.DriverGUID == SelectedDriver.Guid || orderItem.OrderInfo.DriverGUID == System.Guid.Empty)
                    Orders.Add(orderItem.Copy());
            }
            // The passed instance itself is appended last, whether or not it belongs to the
            // selected tab.
            Orders.Add(order);
            OnPropertyChanged(nameof(Orders));
        }
        #endregion

        /// <summary>
        /// True only when a real driver tab is selected, it has at least one Assigned order, and no
        /// refresh is in progress.
        /// </summary>
        bool EnableStartDeliveryButton()
        {
            if (SelectedDriver == null || DriverList == null || AllOrders == null)
                return false;
            if (SelectedDriver == DriverList[0])
                return false;
            if (AllOrders.Where(o => o.OrderInfo.DriverGUID == SelectedDriver.Guid && o.State == (int)TicketState.Assigned).Count() == 0)
                return false;
            if (IsRefreshButtonEnable == false)
                return false;
            return true;
        }

        #region Server Communication:

        /// <summary>
        /// For AssignedToWaiting the driver GUID is sent empty, and for AssignedToInDelivery the
        /// ticket GUID is sent empty. The note and commission fields are filled only when starting
        /// a delivery for a driver who collects the order value first. Otherwise they go out as
        /// empty strings and zero.
        /// </summary>
        OrderChangeStateParameters PrepareChangeStateParameters(System.Guid selectedOrderGuid, OrderChangeStateType changeStateType)
        {
            TicketState newState;
            OrderEventType orderEventType;
            System.Guid driverGuid;
            System.Guid ticketGuid;

            driverGuid = changeStateType == OrderChangeStateType.AssignedToWaiting ? System.Guid.Empty : SelectedDriver.Guid;
            ticketGuid = changeStateType == OrderChangeStateType.AssignedToInDelivery ? System.Guid.Empty : selectedOrderGuid;

            string transientDriverName = "";
            double driverCommissionValue = 0;
            string externalOperationNote1 = string.Empty;
            string externalOperationNote2 = string.Empty;
            string driverCommissionEonNotes = string.Empty;
            if (changeStateType == OrderChangeStateType.AssignedToInDelivery && SelectedDriver.IsCollectOrderValueBeforeStartDelivery)
            {

                transientDriverName = SelectedDriverModel.TransientDriverName;
                driverCommissionValue = SelectedDriverModel.DriverCommissionValue;
                externalOperationNote1 = AppResources.DeliverySaleOrderNote ?? "";
                externalOperationNote2 = AppResources.Driver + ": " + SelectedDriver.Name + " " + AppResources.Customer + ": ";
                // The commission note is built only for transient drivers and carries the current
                // shift number and user name.
                driverCommissionEonNotes = SelectedDriverModel.IsTransient.Value ?
                    AppResources.DriverCommissionDriverNameNote + ": " + transientDriverName + " " +
                    AppResources.DriverCommissionTripNumberNote + ": TripNumberTemp " +
                    string.Format("{0}: {1} ", AppResources.DriverCommissionShiftNumberNote, InMemoryDataRepository.CurrentShift.Number) +
                    AppResources.DriverCommissionEmployeeNameNote + ": " + InMemoryDataRepository.CurrentUser.Name.ToString() + " "
                    : string.Empty;
            }
            // Maps the requested transition to the target ticket state and event type. Any other
            // transition falls back to Waiting with no event.
            switch (changeStateType)
            {
                case OrderChangeStateType.WaitingToAssigned:
                    newState = TicketState.Assigned;
                    orderEventType = OrderEventType.AssignToDriver;
                    break;
                case OrderChangeStateType.AssignedToWaiting:
                    newState = TicketState.Waiting;
                    orderEventType = OrderEventType.ToWaiting;
                    break;
                case OrderChangeStateType.AssignedToInDelivery:
                    newState = TicketState.InDelivery;
                    orderEventType = OrderEventType.StartDelivery;
                    break;
                default:
                    newState = TicketState.Waiting;
                    orderEventType = OrderEventType.None;
                    break;
            }
            return new OrderChangeStateParameters
            {
                DriverGuid = driverGuid,
                TicketGuid = ticketGuid,
                ShiftGuid = InMemoryDataRepository.CurrentShift.GUID,
                UserGuid = InMemoryDataRepository.CurrentUser.Guid,
                ChangeStateType = (int)changeStateType,
                NewTicketState = (int)newState,
                Event = (int)orderEventType,
                ExternalOperationNote1 = externalOperationNote1,
                ExternalOperationNote2 = externalOperationNote2,
                TransientDriverName = transientDriverName,
                DriverCommissionValue = driverCommissionValue,
                DriverCommissionExternalOperationNote = driverCommissionEonNotes,
            };
        }

        /// <summary>
        /// Offline, a NoInternetConnection result is returned without contacting the server.
        /// Neither path updates local lists; the caller applies the outcome.
        /// </summary>
        public async Task<OrderChangeStateResult> ChangeOrderState(System.Guid selectedOrderGuid, OrderChangeStateType changeStateType)
        {
            if (!await IsInternetConnected(false)) return new OrderChangeStateResult { Result = (int)ChangeOrderStateResult.NoInternetConnection };
            return await OrderEventService.ChangeState(PrepareChangeStateParameters(selectedOrderGuid, changeStateType));
        }

        /// <summary>
        /// Needs SearchCriteria from an earlier GetOrdersAsync, otherwise it reports UnknownError.
        /// The fresh fetch goes only into OrdersFromServer, and AllOrders is left as is.
        /// </summary>
        public async Task<CheckAssignedOrdersResult> CheckAssignedOrders()
        {
            if (SearchCriteria == null)
                return CheckAssignedOrdersResult.UnknownError;
            if (!await IsInternetConnected(false)) return CheckAssignedOrdersResult.NoInternetConnection;
            OrdersFromServer = new List<TicketViewModel>(await TicketsService.GetOrdersAsync(SearchCriteria));
            if (OrdersFromServer == null || OrdersFromServer.Count == 0)
                return CheckAssignedOrdersResult.NoOrdersFounded;
            if (IsOrdersUpToDate() == false)
                return CheckAssignedOrdersResult.NotUpToDate;
            return CheckAssignedOrdersResult.UpToDate;
        }

        /// <summary>
        /// Compares only the selected driver's Assigned orders and ignores all others. Example:
        /// local {A,B} against server {A,C} has equal counts but C is missing locally, so false.
        /// Server {A,B} returns true and stores the server's orders for starting delivery.
        /// </summary>
        bool IsOrdersUpToDate()
        {
            var localAssignedOrders = AllOrders.Where(o => o.OrderInfo.DriverGUID == SelectedDriver.Guid && o.State == (int)TicketState.Assigned);
            var orderServerAssignedOrders = OrdersFromServer.Where(o => o.OrderInfo.DriverGUID == SelectedDriver.Guid && o.State == (int)TicketState.Assigned);
            if (localAssignedOrders.Count() != orderServerAssignedOrders.Count())
                return false;
            foreach (var order in orderServerAssignedOrders)
            {
                if (!localAssignedOrders.Any(o => o.Guid == order.Guid))
                    return false;
            }

            OrdersToBeStartDelivery = orderServerAssignedOrders.ToList();
            return true;
        }

        /// <summary>
        /// Promotes the last CheckAssignedOrders snapshot without a network call. The setter then
        /// re-filters and recounts.
        /// </summary>
        public void RefreshFromServerOrdersList()
        {
            AllOrders = OrdersFromServer.ToObservableCollection();
        }
        #endregion

        /// <summary>
        /// Asks the external operation service for a fresh load with true. As async void, callers
        /// cannot await it or observe its failures.
        /// </summary>
        public async void RefreshExternalOperationList()
        {
            if (RefreshExternalOperations)
                await ExternalOperationService.GetExternalOperations(true);
        }

        public async Task<bool> IsConnected()
        {
            return await IsInternetConnected(false);
        }

        /// <summary>
        /// Stores the caller's list reference, updates the filter label, then refetches. The
        /// AllOrders setter reapplies the new filter on the fresh data.
        /// </summary>
        public async void SetSelectedDeliveryArea(List<DeliveryAreaItemViewModel> selectedDeliveryAreas)
        {
            _selectedDeliveryAreas = selectedDeliveryAreas;
            OnPropertyChanged(nameof(FilterText));
            await Refresh();
        }
        /// <summary>
        /// Returns the same list instance. Changes the caller makes to it take effect at the next
        /// FillInterface run.
        /// </summary>
        public List<DeliveryAreaItemViewModel> GetSelectedDeliveryArea()
        {
            return _selectedDeliveryAreas;
        }
    }
}
