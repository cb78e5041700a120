/*
 * Backs a page that reviews one existing order. It lists the order's shop, value and recorded
 * events, decides whether the edit and cancel buttons are offered, and records cancel and
 * closing-out events. Construction copies and normalises the ticket, then loads the order's events
 * asynchronously; FillInterface then builds the DisplayedEvent rows and refreshes the bound
 * values. Cancelling runs as a chain: CheckCancelOrderPermission asks a supervisor when the user
 * lacks the permission for the view state, and CanCancelOrder checks the down payment against the
 * shift's cash and asks for confirmation. The page is finally signalled through the
 * CheckCanCancelOrder event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using PosSmartDevices.Models;
using PosSmartDevices.Data;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.PageModels.Base;
using Xamarin.Forms;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using static PosSmartDevices.Data.DataRepository;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class OrderReviewPageViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Rows shown on the page; FillEventsList clears and rebuilds them from the ticket and
        /// OrderEventsList.
        /// </summary>
        private ObservableCollection<OrderEventItemViewModel> _displayedEvent = new ObservableCollection<OrderEventItemViewModel>();
        private bool _isEditOrderButtonVisible;
        private bool _isCancelOrderButtonVisible;
        private bool _isDonButtonVisible;
        private string _tripTimesText;

        #endregion
        #region Actions

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscriber does not
        /// throw. The public methods below only raise these events, so any navigation or
        /// cancellation is left to subscribers.
        /// </summary>
        public event Action BackToMaterialView = () => { };
        public event Action OnCancelOrder = () => { };
        public event Action OnCancelCurrentTicket = () => { };
        public event Action CheckCanCancelOrder = () => { };
        public event Action OnClose = () => { };



        #endregion
        #region Public members

        public MaterialViewModel MaterialViewModel { get; set; }
        public TicketViewModel Ticket { get; set; }
        /// <summary>
        /// Set once in Initialize; it drives button visibility, the permission checks and which
        /// cancel permission a supervisor is asked for.
        /// </summary>
        public OrderReviewState ViewState { get; set; }
        /// <summary>
        /// Null until the load in Initialize completes. Numbers for new events are derived from the
        /// highest Number in this list.
        /// </summary>
        public List<OrderEvent> OrderEventsList { get; set; }

        public ObservableCollection<OrderEventItemViewModel> DisplayedEvent
        {
            get { return _displayedEvent; }
            set { SetProperty(ref _displayedEvent, value); }
        }

        #endregion
        #region Public Properties



        /// <summary>
        /// Ticket states 7, 0 and 2 and the read-only view always disable cancel. Otherwise cancel
        /// is enabled when the user holds the cancel permission matching the view state, or
        /// whenever the station has supervisors, whatever the view state. For example, a user with
        /// neither permission on a station with supervisors still gets true.
        /// </summary>
        bool CancelOrderButtonEnable()
        {
            if (Ticket.State == 7)
                return false;

            if (Ticket.State == 0)
                return false;

            if (Ticket.State == 2)
                return false;

            if (ViewState == OrderReviewState.ReadOnly)
                return false;

            if ((InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.CancelOrderFromOrderTab) &&
                ViewState == OrderReviewState.DeliveryFromOrdersTab) || Supervisor.IsStationContainsSupervisors())
                return true;

            if ((InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.CancelOrderFromSearchCustPage) &&
                ViewState == OrderReviewState.DeliveryFromSearchCustomerPage) || Supervisor.IsStationContainsSupervisors())
                return true;

            return false;
        }
        public string CancelReason { get; set; }
        /// <summary>
        /// Looked up in the local database on every read rather than stored.
        /// </summary>
        public string CustomerName => SqlLiteDataRepository.CustomersService.GetCustomerName(Ticket.CustomerGuid);
        public string CustomerNameAndPhone => this.CustomerName + " " + Ticket.CustomerPhone;
        /// <summary>
        /// Both flags are computed on each read, and FillInterface raises change notifications for
        /// them once loading is done.
        /// </summary>
        public bool IsCancelOrderButtonEnable => CancelOrderButtonEnable();
        public bool IsEditOrderButtonEnable { get => CanEditOrder(); }

        public bool IsEditOrderButtonVisible
        {
            get { return _isEditOrderButtonVisible; }
            set { SetProperty(ref _isEditOrderButtonVisible, value); }
        }
        public bool IsCancelOrderButtonVisible
        {
            get { return _isCancelOrderButtonVisible; }
            set { SetProperty(ref _isCancelOrderButtonVisible, value); }
        }
        public bool IsDoneButtonVisible
        {
            get { return _isDonButtonVisible; }
            set { SetProperty(ref _isDonButtonVisible, value); }
        }

        public string TripTimesText
        {
            get { return _tripTimesText; }
            set { SetProperty(ref _tripTimesText, value); }
        }

        /// <summary>
        /// Both widths key off the order info's trip text, not the TripTimesText property. With no
        /// trip text, the state column takes two thirds of the star space and the trip column one
        /// third; with text, both size to their content.
        /// </summary>
        public GridLength OrderStateColumnWidth => Ticket.OrderInfo.TripTimesText.IsNullOrEmpty() ? new GridLength(2, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
        public GridLength OrderTripTimesColumnWidth => Ticket.OrderInfo.TripTimesText.IsNullOrEmpty() ? new GridLength(1, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize is async void, so construction returns before the events load. The page's
        /// values are filled only when FillInterface runs after that await.
        /// </summary>
        public OrderReviewPageViewModel(TicketViewModel ticket, MaterialViewModel materialViewModel, OrderReviewState state)
        {
            Initialize(ticket, materialViewModel, state);
        }




        #endregion

        #region private and protected member functions



        private async void Initialize(TicketViewModel ticket, MaterialViewModel materialViewModel, OrderReviewState state)
        {
            this.Ticket = ticket;
            // An order type of None becomes Pickup, which selects the pickup permission and the
            // option bit 1 check in CanEditOrder.
            Ticket.OrderType = ticket.OrderType == Enum.OrderType.None ? Enum.OrderType.Pickup : ticket.OrderType;
            Ticket.TaxType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesBillType.TaxType;
            // True only for pickup closing-out, not for trip closing-out.
            Ticket.IsClosingOut = state == OrderReviewState.PickupClosingOut;
            Ticket.TicketModel.CurrencyPaymentMethods = new ObservableCollection<Models.CurrencyPaymentMethodModel>();
            this.MaterialViewModel = materialViewModel;
            ViewState = state;
            // The load comes before FillInterface because FillEventsList iterates this list.
            OrderEventsList = await DataRepository.OrderEventService.GetOrderEvents(Ticket.OrderInfo.GUID);
            // Edit and cancel are hidden in both closing-out states, and Done shows only for
            // pickup closing-out, so trip closing-out shows none of the three.
            IsCancelOrderButtonVisible = IsEditOrderButtonVisible = (state != OrderReviewState.PickupClosingOut) && (state != OrderReviewState.TripClosingOut);
            IsDoneButtonVisible = state == OrderReviewState.PickupClosingOut;
            FillInterface();
        }

        /// <summary>
        /// A ticket in state 0 shows no trip times, whatever the order info holds.
        /// </summary>
        private void FillTripTimes()
        {
            if (Ticket.State == 0)
                TripTimesText = string.Empty;
            else
                TripTimesText = Ticket.OrderInfo.TripTimesText;
        }
        /// <summary>
        /// The derived properties have no backing fields, so notifications are raised here to make
        /// bindings read them again now that Ticket and ViewState are set.
        /// </summary>
        private void FillInterface()
        {
            OnPropertyChanged(nameof(CustomerName));
            OnPropertyChanged(nameof(CustomerNameAndPhone));
            OnPropertyChanged(nameof(IsCancelOrderButtonEnable));
            OnPropertyChanged(nameof(IsEditOrderButtonEnable));
            FillTripTimes();
            FillEventsList();
        }

        /// <summary>
        /// Rows come in a fixed order: shop, then order value, then rows for each event in list
        /// order. After those come the expected delivery time when defined, the down payment, and
        /// the receive method for delivery orders. The shop value is empty when no associated shop
        /// has the order's shop GUID.
        /// </summary>
        private void FillEventsList()
        {
            DisplayedEvent.Clear();

            var associatedShop = SqlLiteDataRepository.ShopService.GetOrderAssociatedShops().FirstOrDefault(s => s.Guid == Ticket.OrderInfo.ShopGUID);
            DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.Shop, Value = associatedShop != null ? associatedShop.LocalizedName : string.Empty });
            DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.OrderValue, Value = Ticket.NetText });

            for (int i = 0; i < OrderEventsList.Count; i++)
            {
                // AddOrder and StartDelivery each add two rows: the shift code with the employee
                // name, then the date. AssignToDriver, ToWaiting and CollectFromDriver add one row
                // each. CancelOrder, Delivered, ClosingOut and any type not listed add nothing.
                switch (OrderEventsList[i].Event)
                {
                    case OrderEventType.AddOrder:
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.OrderShift, Value = OrderEventsList[i].ShiftCode + " " + OrderEventsList[i].GetEmployeeName() });
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.OrderTime, Value = OrderEventsList[i].Date.ToFormattedDate() });
                        break;
                    case OrderEventType.StartDelivery:
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.DeliveryShift, Value = OrderEventsList[i].ShiftCode + " " + OrderEventsList[i].GetEmployeeName() });
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.DeliveryStartTime, Value = OrderEventsList[i].Date.ToFormattedDate() });
                        break;
                    case OrderEventType.AssignToDriver:
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.AssignedToDriver, Value = OrderEventsList[i].GetDriverName() });
                        break;

                    case OrderEventType.ToWaiting:
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.ToWaiting, Value = OrderEventsList[i].Date.ToFormattedDate() });
                        break;

                    case OrderEventType.CollectFromDriver:
                        // Shows the ticket's current net value, not an amount taken from the
                        // event.
                        DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.CollectedFromDriver, Value = Ticket.NetValue.ToPrice() });
                        break;
                    case OrderEventType.CancelOrder:
                        break;
                    case OrderEventType.Delivered:
                        break;
                    case OrderEventType.ClosingOut:
                        break;
                }
            }

            if (Ticket.OrderInfo.IsEDDDefined)
            {
                DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.ExpectedTimeOfDelivery, Value = Ticket.OrderInfo.ExpectedDeliveryDateAndTimeText });
            }

            DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.OrderDownPayment, Value = Ticket.OrderInfo.DownPayment.ToPrice() });

            if (Ticket.OrderType == Enum.OrderType.Delivery)
            {
                DisplayedEvent.Add(new OrderEventItemViewModel { Title = Resources.AppResources.ReceiveMethod, Value = Ticket.OrderInfo.ReceiveMethodText });
            }
        }

        /// <summary>
        /// The ticket is cancelled through MaterialViewModel first, and only on success is a
        /// CancelOrder event saved. The method returns true once the ticket is cancelled, whether
        /// or not that event save succeeds. The down-payment operation and the DownPaymentBack
        /// event follow only a successful save, and both are async void, so they run without being
        /// awaited.
        /// </summary>
        public async Task<bool> CancelOrder()
        {
            if (await this.MaterialViewModel.CancelTicket(Ticket))
            {
                // One above the highest existing number. For example, existing numbers 1 to 3 give
                // cancel event 4, and the down-payment-back event then gets 5.
                int cancelEventNumber = OrderEventsList.Max(e => e.Number) + 1;
                OrderEvent orderEvent = new OrderEvent {
                    GUID = Guid.NewGuid(),
                    DriverGUID = Ticket.OrderInfo.DriverGUID,
                    ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                    UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                    Date = DateTime.Now,
                    OrderGUID = Ticket.OrderInfo.GUID,
                    Event = OrderEventType.CancelOrder,
                    Reason = CancelReason,
                    Number = cancelEventNumber,
                };
                if (await SaveOrderEvent(orderEvent))
                {
                    GenerateDownPaymentExternalOperation();
                    SaveBackDownPaymentEvent(cancelEventNumber + 1);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// All events are built into one list and saved in a single call, with numbering continuing
        /// from the highest loaded number, or from 0 when the list is null. For example, with
        /// highest number 3 and a down payment of 50, DownPaymentBack gets 4 and ClosingOut 5. With
        /// no down payment, ClosingOut gets 4.
        /// </summary>
        public async Task<bool> ClosingOutOrder()
        {
            var events = new List<OrderEvent>();
            int maxEventNumber = OrderEventsList != null ? OrderEventsList.Max(e => e.Number) : 0;
            if (Ticket.OrderInfo.DownPayment > 0)
                events.Add(PrepareOrderEvent(OrderEventType.DownPaymentBack, ++maxEventNumber, Ticket));
            events.Add(PrepareOrderEvent(OrderEventType.ClosingOut, ++maxEventNumber, Ticket));
            return await SaveOrderEvent(events);
        }
        /// <summary>
        /// Stamps the event with the current shift and user, the order's driver and an empty
        /// reason; the caller supplies the number.
        /// </summary>
        OrderEvent PrepareOrderEvent(OrderEventType type, int number, TicketViewModel order)
        {
            return new OrderEvent
            {
                GUID = Guid.NewGuid(),
                Event = type,
                DriverGUID = order.OrderInfo.DriverGUID,
                ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                OrderGUID = order.OrderInfo.GUID,
                Reason = string.Empty,
                Number = number,
            };
        }
        /// <summary>
        /// Thin wrappers over the order event service; the list overload lets ClosingOutOrder save
        /// all its events in one call.
        /// </summary>
        private async Task<bool> SaveOrderEvent(OrderEvent orderEvent)
        {
            return await DataRepository.OrderEventService.SaveOrderEvent(orderEvent);
        }
        private async Task<bool> SaveOrderEvent(List<OrderEvent> orderEvents)
        {
            return await DataRepository.OrderEventService.SaveOrderEvents(orderEvents);
        }

        /// <summary>
        /// Returns early when no down payment was taken. Otherwise it records a payment operation
        /// for the down-payment amount against this order. The operation debits the down-payment
        /// account from the orders options and credits the current POS card's shift control
        /// account.
        /// </summary>
        private async void GenerateDownPaymentExternalOperation()
        {
            if (Ticket.OrderInfo.DownPayment == 0)
                return;

            var externalOperation = new Models.ExternalOperationModel
            {
                Amount = Ticket.OrderInfo.DownPayment,
                IsPayment = true,
                Type = 7,
                RelatedToGUID = Ticket.OrderInfo.GUID,
                RelatedToType = 2,
                GenerateState = 3,
                DebitAccountGUID = InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID,
                CreditAccountGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                DebitAccountName = SqlLiteDataRepository.AccountsService.GetAccountName(InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID),
                CustomerGUID = (Guid)Ticket.CustomerGuid,
                Note = Ticket.CartText + " " + Resources.AppResources.Customer + ": " + Ticket.CustomerName
            };
            await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, true);
        }

        /// <summary>
        /// Skipped when there is no down payment. Otherwise it saves a DownPaymentBack event with
        /// no driver, numbered by CancelOrder to follow the cancel event.
        /// </summary>
        private async void SaveBackDownPaymentEvent(int eventNumber)
        {
            if (Ticket.OrderInfo.DownPayment == 0)
                return;

            OrderEvent orderEvent = new OrderEvent
            {
                GUID = Guid.NewGuid(),
                DriverGUID = Guid.Empty,
                ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                Date = DateTime.Now,
                OrderGUID = Ticket.OrderInfo.GUID,
                Event = OrderEventType.DownPaymentBack,
                Reason = string.Empty,
                Number = eventNumber,
            };
            await SaveOrderEvent(orderEvent);
        }
        /// <summary>
        /// Every check can only veto. Editing is refused for the read-only view and for ticket
        /// states 7, 0 and 2. It is also refused for a delivery or pickup order when the user lacks
        /// the matching add permission or the options' order type lacks the matching bit: 2 for
        /// delivery, 1 for pickup. A view state without its modify permission also refuses, as does
        /// having no current shift. For example, options order type 1 allows pickup edits but
        /// blocks delivery ones.
        /// </summary>
        private bool CanEditOrder()
        {
            if (ViewState == OrderReviewState.ReadOnly)
                return false;

            if (Ticket.State == 7)
                return false;

            if (Ticket.State == 0)
                return false;

            if (Ticket.State == 2)
                return false;
            
            if (Ticket.OrderType == Enum.OrderType.Delivery && (!InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.AddDeliveryOrder) || (InMemoryDataRepository.OrdersOptions.OrderType & 2) == 0))
                return false;

            if (Ticket.OrderType == Enum.OrderType.Pickup && (!InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.AddPickupOrder) || (InMemoryDataRepository.OrdersOptions.OrderType & 1) == 0))
                return false;

            if (ViewState == OrderReviewState.DeliveryFromOrdersTab && !(InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ModifyOrderFromOrderTab)))
                return false;

            if (ViewState == OrderReviewState.DeliveryFromSearchCustomerPage && !(InMemoryDataRepository.CurrentUser.IsHasPermission(Enum.EmployeePermissionType.ModifyOrderFromSearchCustPage)))
                return false;

            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift == null)
                return false;

            return true;
        }
        /// <summary>
        /// True when a current ticket exists and either is an exchange sale ticket or holds at
        /// least one item. An ordinary ticket with no items does not count as being edited.
        /// </summary>
        public bool ThereIsEditingTransaction()
        {
            if (InMemoryDataRepository.CurrentTicket == null)
                return false;
            if (InMemoryDataRepository.CurrentTicket.IsSaleTicketForGeneralExchange || InMemoryDataRepository.CurrentTicket.IsSaleTicketForExchangeFromSale)
                return true;
            return InMemoryDataRepository.CurrentTicket.TicketItemsCount != 0;
        }

        /// <summary>
        /// An order in progress gets a confirmation, and Yes raises OnCancelCurrentTicket through
        /// DeleteTransaction. Any other ticket only gets an error message and stays as it is.
        /// </summary>
        public void HandleCancelCurrentTransaction()
        {
            var currentTicket = InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket;
            if (currentTicket == null)
                return;
            if (currentTicket.IsOrder)
            {
                AcceptCancelMessageRequest(Resources.AppResources.TheOrder + currentTicket.CartText + Resources.AppResources.OrderInEdit, () =>
                {
                    DeleteTransaction();
                }, Resources.AppResources.Yes, null, Resources.AppResources.Warning, true);
            }
            else
            {
                ErrorMessageRequest(Resources.AppResources.TheTransaction + currentTicket.CartText + Resources.AppResources.TransactionInEdit);
            }
        }

        public void DeleteTransaction()
        {
            OnCancelCurrentTicket();
        }

        public void ProcessOrder()
        {
            this.BackToMaterialView();
        }

        public void OrderCancellation()
        {
            this.OnCancelOrder();
        }

        public void CheckCancelOrder()
        {
            this.CheckCanCancelOrder();
        }

        /// <summary>
        /// OnClose is raised before the items are reset, so its handlers run while the ticket items
        /// still hold their current state.
        /// </summary>
        public void ClosePage()
        {
            this.OnClose();
            foreach (var item in Ticket.TicketItems)
                item.Reset();
        }

        /// <summary>
        /// Both helpers pair the permission with its own view state, so each returns false under
        /// any other view state.
        /// </summary>
        private bool EmployeeHasCancelOrderFromOrdersTabPermission()
        {
            return InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.CancelOrderFromOrderTab) && ViewState == OrderReviewState.DeliveryFromOrdersTab;
        }
        private bool EmployeeHasCancelOrderFromSearchCustomerPagePermission()
        {
            return InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.CancelOrderFromSearchCustPage) && ViewState == OrderReviewState.DeliveryFromSearchCustomerPage;
        }

        /// <summary>
        /// A user lacking the cancel permission for the orders-tab or search-customer view state is
        /// sent to supervisor approval, which continues in OnSupervisorApprovalDone. In every other
        /// case, including other view states, control goes straight to CanCancelOrder.
        /// </summary>
        public void CheckCancelOrderPermission()
        {
            if (!EmployeeHasCancelOrderFromOrdersTabPermission() && ViewState == OrderReviewState.DeliveryFromOrdersTab)
            {
                Supervisor.GetPermission(Ticket.OrderInfo.GUID, 0, OnSupervisorApprovalDone, new[] {
                    EmployeePermissionType.CancelOrderFromOrderTab
                });
            } else if (!EmployeeHasCancelOrderFromSearchCustomerPagePermission() && ViewState == OrderReviewState.DeliveryFromSearchCustomerPage)
            {
                Supervisor.GetPermission(Ticket.OrderInfo.GUID, 0, OnSupervisorApprovalDone, new[] {
                    EmployeePermissionType.CancelOrderFromSearchCustPage
                });
            } else
                CanCancelOrder();
        }

        /// <summary>
        /// Any view state other than orders-tab is matched against the search-customer permission.
        /// A null or empty result, or false for that permission, shows an error; otherwise the
        /// cancel flow continues.
        /// </summary>
        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            EmployeePermissionType permissionType = ViewState == OrderReviewState.DeliveryFromOrdersTab ? EmployeePermissionType.CancelOrderFromOrderTab : EmployeePermissionType.CancelOrderFromSearchCustPage;
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[permissionType])
            {
                this.ErrorMessageRequest(Resources.AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
            }
            else
                CanCancelOrder();
        }

        /// <summary>
        /// With no down payment, the flow goes straight to CheckCancelOrder. Otherwise the down
        /// payment must not exceed the current shift's cash in the default currency. For example, a
        /// down payment of 50 against cash of 30 shows an error quoting 30 and the currency name.
        /// Against cash of 80, the user must confirm the refund before CheckCanCancelOrder is
        /// raised.
        /// </summary>
        public async void CanCancelOrder()
        {
            if (Ticket.OrderInfo.DownPayment == 0)
            {
                CheckCancelOrder();
                return;
            }
            var currentShiftCash = await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID, InMemoryDataRepository.DefaultCurrencyItem.CurGUID);
            if (Ticket.OrderInfo.DownPayment > currentShiftCash)
            {
                this.ErrorMessageRequest(Resources.AppResources.OrderCannotBeCanceledNoSufficientCash + " " + currentShiftCash.ToPrice() + " " + SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency().LocalizedName);
                return;
            }

            this.AcceptCancelMessageRequest(Resources.AppResources.DownpaymentWillBeReturnedWarn + " [" + Ticket.OrderInfo.DownPayment.ToPrice() + "] " + Resources.AppResources.DownpaymentReturnedAreYouSure, () =>
                        {
                            CheckCancelOrder();
                        }, Resources.AppResources.Yes, null, Resources.AppResources.Warning, true);
        }
        public async Task<bool> IsConnected()
        {
            return await this.IsInternetConnected(false);
        }
        #endregion
    }
}
