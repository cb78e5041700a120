/*
 * Runs the screen that closes out one delivery trip. It loads the driver and the trip's orders,
 * lets the user mark each order delivered, cancelled or back to waiting, and then saves the
 * results. The constructor starts a chain that checks the connection, finds the driver and loads
 * the orders with each one set to InDelivery. The chain then works out each order's driver payment
 * and the running totals, and builds one pending order event per order. Order actions arrive
 * through UpdateOrderAndEvent and DeliverAllCommand, and each change re-raises the derived totals
 * and the pay-to-driver text. DoneCommand saves the orders one at a time with their events,
 * account operations and permissions, then records any surplus or deficit against the driver and
 * leaves the page.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Data = PosSmartDevices.Data;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class DeliveryTripClosingOutOrdersPageViewModel : ViewModelBase
    {

        #region Private Fields

        /// <summary>
        /// Cleared when OnDone starts saving, which turns IsDoneButtonEnabled false whatever the
        /// order states are.
        /// </summary>
        private bool _isDoneButtonEnabled = true;
        /// <summary>
        /// _order and _orderEvent hold the order and its pending event picked in the last
        /// UpdateOrderAndEvent call. CancelDeliveryOrder, the supervisor callback and
        /// IsOrderMaterialsInStationMaterials read them, so those must run after that call.
        /// </summary>
        private TicketViewModel _order;
        private OrderEvent _orderEvent;
        private string _title;
        private bool _isTotalDriverPaymentVisible;
        private double _totalDriverPayment;
        private int _ordersCount;
        private double _netOrdersValues;
        private double _netDownPayments;
        private double _netDriverPayments;
        private bool _isPayToDriverLabelVisible;
        private FormattedString _payToDriverText;
        private MaterialViewModel materialViewModel;
        /// <summary>
        /// tripNo goes into the title and into the note of the driver's surplus or deficit
        /// operation.
        /// </summary>
        private int tripNo;
        private Guid tripGuid;
        /// <summary>
        /// Set by GetDriver from the drivers list. Its account GUIDs decide whether driver payments
        /// are computed per order, whether the total driver payment is shown, and which accounts
        /// the saved operations use.
        /// </summary>
        private Driver Driver;

        /// <summary>
        /// When set, this page is pushed again as a modal after returning to the drivers list on
        /// platforms other than iOS.
        /// </summary>
        public ContentPageBase _previousPage;
        #endregion

        #region Properties

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// The empty default handler lets SaveOrders raise the event with no subscribers. It is
        /// raised only after every order has been saved.
        /// </summary>
        public event Action OnFinishingTrip = () => { };
        public bool IsTotalDriverPaymentVisible
        {
            get
            {
                return _isTotalDriverPaymentVisible;
            }
            set
            {
                SetProperty(ref _isTotalDriverPaymentVisible, value);
            }
        }
        /// <summary>
        /// Besides its own value, the setter re-raises every property derived from TotalDifference,
        /// because that difference is recomputed from this amount on each read.
        /// </summary>
        public double TotalDriverPayment
        {
            get
            {
                return _totalDriverPayment;
            }
            set
            {
                SetProperty(ref _totalDriverPayment, value);
                OnPropertyChanged(nameof(TotalDifference));
                OnPropertyChanged(nameof(TotalDifferenceText));
                OnPropertyChanged(nameof(DifferenceText));
                OnPropertyChanged(nameof(IsDifict));
            }
        }
        public int OrdersCount
        {
            get
            {
                return _ordersCount;
            }
            set
            {
                SetProperty(ref _ordersCount, value);
            }
        }
        public double NetOrdersValues
        {
            get
            {
                return _netOrdersValues;
            }
            set
            {
                SetProperty(ref _netOrdersValues, value);
                OnPropertyChanged(nameof(NetOrdersValuesText));
            }
        }
        public string NetOrdersValuesText
        {
            get => NetOrdersValues.ToPrice();
        }
        public double NetDownPayments
        {
            get
            {
                return _netDownPayments;
            }
            set
            {
                SetProperty(ref _netDownPayments, value);
                OnPropertyChanged(nameof(NetDownPaymentsText));
            }
        }
        public string NetDownPaymentsText
        {
            get => NetDownPayments.ToPrice();
        }
        public double NetDriverPayments
        {
            get
            {
                return _netDriverPayments;
            }
            set
            {
                SetProperty(ref _netDriverPayments, value);
                OnPropertyChanged(nameof(NetDriverPaymentsText));
            }
        }

        public bool IsPayToDriverLabelVisible
        {
            get
            {
                return _isPayToDriverLabelVisible;
            }
            set
            {
                SetProperty(ref _isPayToDriverLabelVisible, value);
            }
        }

        public FormattedString PayToDriverText
        {
            get
            {
                return _payToDriverText;
            }
            set
            {
                SetProperty(ref _payToDriverText, value);
            }
        }
        public bool IsDoneButtonEnabled
        {
            // This value is computed on each read, so it needs explicit OnPropertyChanged calls,
            // which FirePropertyChanged, OnDone and the order loader make.
            get => DoneButtonEnabled();
        }

        /// <summary>
        /// The result is false while saving or before the orders have loaded, because a null list
        /// gives false. Otherwise it is true only when no order is still InDelivery, and an empty
        /// list gives true.
        /// </summary>
        private bool DoneButtonEnabled()
        {
            if (!_isDoneButtonEnabled)
                return false;
            else
              return Orders?.All(o => o.State != (int)TicketState.InDelivery) ?? false;
        }
        /// <summary>
        /// Positive means the driver handed over more than the cash the delivered orders owe, and
        /// negative means less. The result is 0 when the orders have not loaded.
        /// </summary>
        private double CalcTotalDifference()
        {
            if (Orders == null)
                return 0;

            // Only delivered (Paid) cash orders count, and each owes its NetWithDownPayment minus
            // its DownPayment. Example: TotalDriverPayment 100 and one paid cash order with
            // NetWithDownPayment 120 and DownPayment 10 owe 110, giving -10.
            var totalDifference = TotalDriverPayment - (Orders.Where(o => o.State == (int)TicketState.Paid && o.OrderInfo.PayType == (int)OrderPaymentMethods.Cash).Sum(o => o.NetWithDownPayment) - Orders.Where(o => o.State == (int)TicketState.Paid && o.OrderInfo.PayType == (int)OrderPaymentMethods.Cash).Sum(o => o.OrderInfo.DownPayment));

            var isDeficit = totalDifference < 0;

            // The magnitude is sent through ToPrice and parsed back, so the difference carries
            // whatever rounding the price format applies. The sign is put back afterwards.
            var price = System.Math.Abs(totalDifference).ToPrice();

            // If the formatted price text cannot be read as a number, the difference is treated as
            // zero.
            if (!price.CanConvertToDouble())
                return 0;
            return Convert.ToDouble(price) * (isDeficit ? -1 : 1);

        }
        public string NetDriverPaymentsText
        {
            get => NetDriverPayments.ToPrice();
        }

        public string DifferenceText
        {
            // The label fills in Surplus for a positive difference, Deficit for a negative one,
            // and an empty string at zero.
            get => string.Format(AppResources.DeliveryClosingOutDifference, TotalDifference > 0 ? AppResources.Surplus : (TotalDifference < 0 ? AppResources.Deficit : ""));
        }

        public double NetCollection
        {
            // This sums CollectionValue, which SetOrderDelivered fills for delivered non-credit
            // orders. It is 0 before the orders load.
            get => Orders?.Sum(o => o.CollectionValue) ?? 0.0;
        }
        public string NetCollectionText
        {
            // A total of zero or less shows no text at all rather than a zero price.
            get => NetCollection > 0 ? NetCollection.ToPrice() : "";
        }

        public double TotalDifference
        {
            get => CalcTotalDifference();
        }

        public FormattedString TotalDifferenceText
        {
            get => TotalDifference.GetFormattedTotalDifference();
        }

        public bool IsDifict
        {
            get => TotalDifference < 0;
        }

        /// <summary>
        /// Orders stays null until the connection check and the driver lookup succeed. Each member
        /// that reads it checks for null first, except the save and selection paths, which run only
        /// after loading.
        /// </summary>
        public ObservableCollection<TicketViewModel> Orders
        {
            get => _orders;
            set
            {
                SetProperty(ref _orders, value);
            }
        }

        public ObservableCollection<OrderEvent> OrdersEvents
        {
            get => _ordersEvents;
            set
            {
                SetProperty(ref _ordersEvents, value);
            }
        }

        public Command DeliverAllCommand { get; set; }
        public Command ReturnCommand { get; set; }

        #endregion
        #region Ctor
        /// <summary>
        /// The driver name is used only for the title. The driver itself is fetched by GUID in the
        /// background, so Orders and Driver are still unset when the constructor returns.
        /// </summary>
        public DeliveryTripClosingOutOrdersPageViewModel(MaterialViewModel _materialViewModel, Guid _tripGuid, int tripNumber, Guid driverGuid,string driverName)
        {
            tripNo = tripNumber;

            tripGuid = _tripGuid;

            materialViewModel = _materialViewModel;

            Title = string.Format(AppResources.DeliveryTripClosingOutOrdersTitle, driverName, tripNumber);

            // GetDriver is async void and is not awaited. It continues after the constructor and
            // loads the orders when it finishes.
            GetDriver(driverGuid);

            DeliverAllCommand = new Command(OnDeliverAll);
            DoneCommand = new Command(OnDone);
            ReturnCommand = new Command(OnReturn);
            IsPayToDriverLabelVisible = false;
        }

        /// <summary>
        /// Builds the three-part message that surrounds the amount owed back for undelivered cash
        /// orders, with the amount in the orange theme colour.
        /// </summary>
        private void GetPayToDriverText()
        {
            if (Orders == null)
                return;

            // Only cash orders that were cancelled or sent back to waiting count. Delivered and
            // credit orders add nothing.
            var payToDriver = Orders.Where(o => o.OrderInfo.PayType == (int)OrderPaymentMethods.Cash && (o.State == (int)TicketState.Canceled || o.State == (int)TicketState.Waiting)).Sum(o => o.OrderInfo.DriverPayment);

            // UWP gets the small font size and every other platform the medium one.
            var fontSize = Device.RuntimePlatform != Device.UWP ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize;

            FormattedString PayToDriverTextMessage = new FormattedString();
            PayToDriverTextMessage.Spans.Add(new Span { Text = AppResources.PayToDriverLabel1, ForegroundColor = Color.Black, FontSize = fontSize });
            PayToDriverTextMessage.Spans.Add(new Span { Text = String.Format($" {payToDriver.ToPrice()} "), ForegroundColor = ApplicationResourceDictionary.OrangeTheme, FontSize = fontSize });
            PayToDriverTextMessage.Spans.Add(new Span { Text = AppResources.PayToDriverLabel2, ForegroundColor = Color.Black, FontSize = fontSize });
            PayToDriverText = PayToDriverTextMessage;
            // The label shows only when some order is cancelled or waiting and their cash driver
            // payments add up to more than zero.
            IsPayToDriverLabelVisible = payToDriver > 0 && Orders.Any(o => o.State == (int)TicketState.Canceled || o.State == (int)TicketState.Waiting);
        }
        /// <summary>
        /// The total driver payment is shown only for a driver without a receive account. In that
        /// case each order's DriverPayment is zero and the amount handed over is taken as one total
        /// instead.
        /// </summary>
        private void SetTotalDriverPaymentVisiblity()
        {
            IsTotalDriverPaymentVisible =  Driver.ReceiveAccGUID == Guid.Empty;
        }
        private void OnReturn(object obj)
        {
            ReturnToDriversInDeliveryPage();
        }

        public async Task<bool> CheckInternetConnected()
        {
            return await IsInternetConnected();
        }

        /// <summary>
        /// Save flow: check the connection, lock the Done button, save every order in sequence,
        /// then the driver's surplus or deficit, then leave the page.
        /// </summary>
        private async void OnDone(object obj)
        {
            if (!await CheckInternetConnected())
                return;

            // The flag is cleared before the save starts, and the notification makes the bound
            // button pick up the change immediately.
            _isDoneButtonEnabled = false;
            OnPropertyChanged(nameof(IsDoneButtonEnabled));

            // Orders are awaited before the driver entry, which reads TotalDifference from the
            // final order states; an order the service refuses stops here, on this page.
            if (!await SaveOrders())
                return;
            // This is not awaited, so the return to the drivers page can begin before this
            // operation's save completes.
            SaveDriverExternalOperation();

            ReturnToDriversInDeliveryPage();
        }

        /// <summary>
        /// Closes this modal page, and if a MaterialViewModel was supplied, opens the
        /// drivers-in-delivery popup with it.
        /// </summary>
        private async void ReturnToDriversInDeliveryPage()
        {
            await App.Navigator.Navigation.PopModalAsync();

            if (materialViewModel != null)
                await PopupNavigation.Instance.PushAsync(new DriversInDeliveryPage(materialViewModel), true);

            // On iOS the earlier page is not pushed again. Elsewhere it is pushed only when one
            // was supplied.
            if (Device.RuntimePlatform != Device.iOS)
            {
                if (_previousPage == null)
                    return;

                await App.Navigator.Navigation.PushModalAsync(_previousPage);
            }
        }

        /// <summary>
        /// Only a driver without a receive account, whose total was entered as one amount, gets
        /// this operation, and only when the difference is not zero.
        /// </summary>
        private async void SaveDriverExternalOperation()
        {
            if (TotalDifference != 0 && Driver.ReceiveAccGUID == Guid.Empty)
            {
                // Example: a difference of -10 gives Amount 10 marked as a payment, debiting the
                // driver's minus account and crediting the shift control account. A difference of
                // +10 debits the shift control account and credits the driver's extra account.
                ExternalOperationModel externalOperation = new ExternalOperationModel
                {
                    Amount = Math.Abs(TotalDifference),
                    IsPayment = TotalDifference < 0,
                    RelatedToGUID = Driver.GUID,
                    RelatedToType = (int)ExternalOperationsRelatedToType.Driver,
                    Type = (int)ExternalOperationType.RemainingDriverPayment,
                    GenerateState = (int)ExternalOperationGenerateState.Opened,
                    DebitAccountGUID = TotalDifference < 0 ? Driver.MinusAccGUID : InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                    CreditAccountGUID = TotalDifference < 0 ? InMemoryDataRepository.CurrentPosCard.ShiftControlGUID : Driver.ExtraAccGUID,
                    Note = string.Format(AppResources.TripClosingOutTotalDriverPaymentExternalOperation, TotalDifference < 0 ? AppResources.OrderDeficientDriverPayment : AppResources.OrderSurplusDriverPayment, tripNo, Driver.ToString())
                };

                // Only the driver-side account gets a name. Right-to-left layouts use the local
                // name, and others use the Latin name unless it is blank.
                if (TotalDifference < 0)
                {
                    externalOperation.DebitAccountName = Configuration.IsRtl() ? Driver.MinusAccName : (string.IsNullOrWhiteSpace(Driver.MinusAccLatinName) ? Driver.MinusAccName : Driver.MinusAccLatinName);
                }
                else if (TotalDifference > 0)
                {
                    externalOperation.CreditAccountName = Configuration.IsRtl() ? Driver.ExtraAccName : (string.IsNullOrWhiteSpace(Driver.ExtraAccLatinName) ? Driver.ExtraAccName : Driver.ExtraAccLatinName);
                }

                await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, true);
            }
        }

        #region Services
        /// <summary>
        /// Each order is saved in sequence because every delivered order takes the next ticket
        /// number from the service before its own save. An order the service refuses ends the
        /// saving with a message, and false.
        /// </summary>
        private async Task<bool> SaveOrders()
        {
            // Each order's save, events and operations complete before the next order takes its
            // ticket number.
            foreach (var order in Orders)
            {
                // Only delivered orders (state Paid) get a new sales number, code and payment
                // method. Orders that were returned or sent to waiting are saved with their state
                // as it stands.
                if (order.State == (int)TicketState.Paid)
                {
                    int ticketType = (int)TicketType.Sales;
                    var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

                    // A new number is requested from the service for every delivered order, so
                    // orders that are not delivered consume no sales numbers.
                    order.Number = await DataRepository.TicketsService.GetNextNewTicketNumber(ticketType);
                    order.Code = order.TicketModel.GetNewSalesTicketCode();
                    order.IsClosingOut = true;
                    // Net is reset to the value that includes the order's down payment, and the
                    // whole of it is then split between collected and later value by pay type.
                    order.Net = order.GetNetWithOrderDownPayment();
                    // Cash orders are fully collected now, and every other pay type is left
                    // entirely as a later value.
                    if (order.OrderInfo.PayType == (int)OrderPaymentMethods.Cash)
                    {
                        order.CollectedValue = order.Net;
                        order.LaterValue = 0;
                    }
                    else
                    {
                        order.CollectedValue = 0;
                        order.LaterValue = order.Net;
                    }
                    order.ShiftGuid = shiftGuid;
                    // Any earlier payment methods are replaced by a single entry for the full Net
                    // in the default currency at rate 1, using the order's own pay type.
                    order.TicketModel.CurrencyPaymentMethods = new ObservableCollection<CurrencyPaymentMethodModel>();
                    order.TicketModel.CurrencyPaymentMethods.Add(new CurrencyPaymentMethodModel
                    {
                        GUID = Guid.NewGuid(),
                        Value = order.Net,
                        CurrencyGUID = Data.InMemoryDataRepository.GetInMemoryDataRepository().DefaultCurrencyItem.CurGUID,
                        CurrencyVal = 1,
                        PayType = order.OrderInfo.PayType
                    });
                    order.Note = order.GenerateOrderNote();
                }
                // Only a Success result counts. Any other result stops the loop at this order, and
                // orders already saved stay saved.
                if (await DataRepository.TicketsService.SaveTicket(order.TicketModel) == ReturnCouponResultStatus.Success)
                {
                    // In Mix data transfer mode, the ticket is also written to the local SQLite
                    // store after the service save succeeds.
                    if (InMemoryDataRepository.CurrentPosCard.DataTransferMode == DataTransferMode.Mix)
                        await Data.SqlLiteDataRepository.TicketsService.SaveTicket(order.TicketModel);
                    // Delivered orders took a sales number above, so the in-memory current sales
                    // ticket's number is advanced by one for each of them.
                    UpdateCurrentSalesTicketNumber(order);

                    await SaveOrderEvents(order);
                    await SaveTripClosingOutExternalOperation(order);
                    // This is not awaited, so the permission upload runs alongside the next
                    // order's save.
                    SaveSupervisorPermissionsApproval(order);

                }
                else
                {
                    ErrorMessageRequest(AppResources.OrderSaveFailedTxt);
                    UpdateCurrentTicketText();
                    return false;
                }
            }
            UpdateCurrentTicketText();
            OnFinishingTrip();
            return true;
        }

        /// <summary>
        /// Permissions recorded locally for this ticket are sent to the service. When there are
        /// none, nothing is sent.
        /// </summary>
        private async void SaveSupervisorPermissionsApproval(TicketViewModel order)
        {
            var operationPermissions = Data.SqlLiteDataRepository.OperationPermissionsService.GetTicketOperationPermissions(order);
            if (operationPermissions != null && operationPermissions.Count > 0)
                await DataRepository.OperationPermissionsService.SetOperationPermissions(operationPermissions);
        }
        /// <summary>
        /// Only delivered orders consumed a number. The current ticket is advanced only when it
        /// exists and is a sales ticket.
        /// </summary>
        private void UpdateCurrentSalesTicketNumber(TicketViewModel order)
        {
            if (order.State != (int)TicketState.Paid)
                return;

            if (InMemoryDataRepository.CurrentTicket == null)
                return;

            if (InMemoryDataRepository.CurrentTicket.Type == (int)TicketType.Sales)
                InMemoryDataRepository.CurrentTicket.Number += 1;
        }

        private void UpdateCurrentTicketText()
        {
            if (materialViewModel != null)
                materialViewModel.UpdateTicketTypeChangedText();
        }
        /// <summary>
        /// The order's pending event, whose type was set by the user's action, is saved together
        /// with any follow-up events in a single call.
        /// </summary>
        private async Task SaveOrderEvents(TicketViewModel order)
        {
            var mainEvent = OrdersEvents.Where(oe => oe.OrderGUID == order.OrderInfo.GUID).FirstOrDefault();
            // The service supplies the starting number for this order's events.
            mainEvent.Number = await DataRepository.OrderEventService.GetNextOrderEventNumber(mainEvent.OrderGUID);
            List<OrderEvent> events = new List<OrderEvent>();
            events.Add(mainEvent);

            // Cancelling or returning to waiting an order with a driver payment adds a
            // DriverPaymetnBack event, so the payment is reversed.
            if ((mainEvent.Event == OrderEventType.CancelOrder || mainEvent.Event == OrderEventType.ToWaiting) && order.OrderInfo.DriverPayment > 0)
            {
                // The post-increment gives the new event the main event's current number and moves
                // the main event one higher. With a start of 5 and one extra event, the extra
                // event gets 5 and the main event is saved as 6.
                events.Add(PrepareOrderEvent(OrderEventType.DriverPaymetnBack, mainEvent.Number++, order));
            }

            // Example: a start of 5 for a delivered order with both a driver payment and a down
            // payment gives GetDriverPayment 5, SettlementDownPayment 6, and the main event saved
            // as 7.
            if (mainEvent.Event == OrderEventType.Delivered)
            {
                // A delivered order adds GetDriverPayment when it has a driver payment and
                // SettlementDownPayment when it has a down payment.
                if (order.OrderInfo.DriverPayment > 0 && order.State == (int)TicketState.Paid)
                    events.Add(PrepareOrderEvent(OrderEventType.GetDriverPayment, mainEvent.Number++, order));

                if (order.OrderInfo.DownPayment > 0 && order.State == (int)TicketState.Paid)
                {
                    events.Add(PrepareOrderEvent(OrderEventType.SettlementDownPayment, mainEvent.Number++, order));
                }
            }
            await DataRepository.OrderEventService.SaveOrderEvents(events);

        }
        /// <summary>
        /// Builds a follow-up event for the same order, driver, current shift and user, with an
        /// empty reason and the given number.
        /// </summary>
        private OrderEvent PrepareOrderEvent(OrderEventType type, int number, TicketViewModel order)
        {
            OrderEvent orderEvent = new OrderEvent()
            {
                GUID = Guid.NewGuid(),
                Event = type,
                DriverGUID = order.OrderInfo.DriverGUID,
                ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                OrderGUID = order.OrderInfo.GUID,
                Reason = string.Empty,
                Number = number
            };
            return orderEvent;
        }

        /// <summary>
        /// Orders with a zero driver payment are skipped. That covers every order when the driver
        /// has no receive account, because the loader sets those payments to zero.
        /// </summary>
        private async Task SaveTripClosingOutExternalOperation(TicketViewModel order)
        {
            // A delivered order records a DriverPayment operation and any other state a
            // SettlementDriverPayment. Both debit the driver's receive account and credit the
            // shift control account for the order's driver payment.
            if (order.OrderInfo.DriverPayment > 0)
            {
                ExternalOperationModel externalOperation = new ExternalOperationModel
                {
                    Amount = order.OrderInfo.DriverPayment,
                    IsPayment = true,
                    RelatedToGUID = order.OrderInfo.GUID,
                    RelatedToType = (int)ExternalOperationsRelatedToType.Order,
                    Type = order.State == (int)TicketState.Paid ? (int)ExternalOperationType.DriverPayment : (int)ExternalOperationType.SettlementDriverPayment,
                    GenerateState = (int)ExternalOperationGenerateState.Opened,
                    DebitAccountGUID = Driver.ReceiveAccGUID,
                    DebitAccountName = Configuration.IsRtl() ? Driver.ReceiveAccName : (string.IsNullOrWhiteSpace(Driver.ReceiveAccLatinName) ? Driver.ReceiveAccName : Driver.ReceiveAccLatinName),
                    CreditAccountGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                    Note = string.Format(AppResources.TripClosingOutExternalOperationNote, GetOrderStateText((TicketState)order.State), order.OrderInfo.Number, order.CustomerName, Driver.ToString())
                };
                await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, false);
            }
        }
        private async Task GenerateDownPaymentExternalOperation(TicketViewModel order)
        {
            if (order.State != (int)TicketState.Paid)
                return;

            if (order.OrderInfo.DownPayment == 0)
                return;

            ExternalOperationModel externalOperation = new ExternalOperationModel
            {
                Amount = order.OrderInfo.DownPayment,
                IsPayment = true,
                RelatedToGUID = order.OrderInfo.GUID,
                RelatedToType = (int)ExternalOperationsRelatedToType.Order,
                Type = (int)ExternalOperationType.Downpayment,
                GenerateState = (int)ExternalOperationGenerateState.Opened,
                DebitAccountGUID = InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID,
                DebitAccountName = Data.SqlLiteDataRepository.AccountsService.GetAccountName(InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID),
                CreditAccountGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                CustomerGUID = order.CustomerGuid.Value,
                Note = $"{AppResources.DownpaymentClosingOut} - {AppResources.DeliverySaleOrder} {order.OrderInfo.Number} {AppResources.Customer}: {order.CustomerName}"
            };

            await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, true);
        }

        /// <summary>
        /// Gives the note text for each final state. Any other state, such as InDelivery, yields an
        /// empty string.
        /// </summary>
        private string GetOrderStateText(TicketState state)
        {
            switch (state)
            {
                case TicketState.Paid:
                    return AppResources.DeliveredOrder;
                case TicketState.Canceled:
                    return AppResources.CancelDeliveryNote;
                case TicketState.Waiting:
                    return AppResources.ReturnToWait;
                default:
                    return "";
            }

        }

        /// <summary>
        /// Without a connection nothing loads, and Orders, Driver and the events stay unset.
        /// </summary>
        private async void GetDriver(Guid driverGuid)
        {
            if (!await CheckInternetConnected())
                return;

            var drivers = await DataRepository.DriversService.GetDriversAsync(InMemoryDataRepository.CurrentPosCard.Guid);
            // Drivers are fetched for the current POS card and matched by GUID. The later steps
            // read Driver's account GUIDs directly.
            Driver = drivers.Where(d => d.GUID == driverGuid).FirstOrDefault();
            SetTotalDriverPaymentVisiblity();
            // Called without await, so it finishes later on its own.
            GetTripClosingOutOrdersAsync(tripGuid, driverGuid);
        }
        #endregion
        /// <summary>
        /// Every order is marked delivered, including ones already cancelled or returned, and the
        /// events are overwritten to match. Orders that never loaded (no connection) leave nothing
        /// to mark.
        /// </summary>
        private void OnDeliverAll(object obj)
        {
            if (Orders == null)
                return;

            foreach (var o in Orders)
            {
                SetOrderDelivered(o);
                var evnt = GetSelectedOrderEvent(o.OrderInfo.GUID);
                evnt.Event = OrderEventType.Delivered;
                evnt.Reason = string.Empty;
            }
            FirePropertyChanged();
        }

        /// <summary>
        /// Stamps the closing driver on the order only when both a driver with a non-empty GUID and
        /// the order's info are present.
        /// </summary>
        private void SetDriver(TicketViewModel order)
        {
            if (Driver == null || Driver.GUID == Guid.Empty)
                return;

            if (order == null || order.OrderInfo == null)
                return;

            order.OrderInfo.DriverGUID = Driver.GUID;
        }
        #endregion

        private ObservableCollection<TicketViewModel> _orders;
        private ObservableCollection<OrderEvent> _ordersEvents;

        /// <summary>
        /// Every loaded order starts InDelivery, so Done stays disabled until each order has been
        /// given a final state.
        /// </summary>
        private async void GetTripClosingOutOrdersAsync(Guid tripGuid, Guid driverGuid)
        {
            Orders = new ObservableCollection<TicketViewModel>(await DataRepository.TicketsService.GetTripClosingOutOrders(tripGuid));

            foreach (var order in Orders)
            {
                // Whatever state an order had stored is reset here, so the page always begins with
                // every order undecided.
                order.State = (int)TicketState.InDelivery;

                // The driver pays the order value less its down payment up front, but only when
                // the driver has a receive account and the order is not on credit. Example:
                // NetWithDownPayment 150 and DownPayment 30 give 120. Otherwise the payment is 0.
                order.OrderInfo.DriverPayment = (Driver.ReceiveAccGUID == Guid.Empty) || order.OrderInfo.PayType == (int)OrderPaymentMethods.Credit ? 0 : (order.NetWithDownPayment - order.OrderInfo.DownPayment);
                // These totals start at zero and are added to here without being reset.
                OrdersCount += 1;
                NetOrdersValues += order.NetWithDownPayment;
                NetDownPayments += order.OrderInfo.DownPayment;
                NetDriverPayments += order.OrderInfo.DriverPayment;
            }

            // With a receive account this equals NetDriverPayments. Without one every payment is
            // 0, so the total starts at 0 and is entered by the user.
            TotalDriverPayment= Orders.Sum(o => o.OrderInfo.DriverPayment);
            OnPropertyChanged(nameof(IsDoneButtonEnabled));
            PrepareOrdersEvents();
            GetPayToDriverText();
        }

        /// <summary>
        /// One blank event is made per order, keyed by the order info GUID. Its type, reason and
        /// number are filled in later by the user's action and by SaveOrderEvents.
        /// </summary>
        private void PrepareOrdersEvents()
        {
            if (Orders == null)
                return;

            OrdersEvents = new ObservableCollection<OrderEvent>();

            foreach (var order in Orders)
            {
                OrderEvent orderEvent = new OrderEvent()
                {
                    GUID = Guid.NewGuid(),
                    DriverGUID = order.OrderInfo.DriverGUID,
                    ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                    UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                    Date = DateTime.Now,
                    OrderGUID = order.OrderInfo.GUID
                };
                OrdersEvents.Add(orderEvent);
            }

        }

        /// <summary>
        /// Marks the order delivered and works out what is still due after the down payment and the
        /// driver payment. Example: NetWithDownPayment 150, DownPayment 30 and DriverPayment 120
        /// leave 0. With no driver payment, 120 is left.
        /// </summary>
        public void SetOrderDelivered(TicketViewModel order)
        {
            order.State = (int)TicketState.Paid;
            SetDriver(order);
            // Credit orders put the remainder into LaterValue and collect nothing now. Other
            // orders put it into CollectionValue, and LaterValue is left as it was.
            if (order.OrderInfo.PayType == (int)OrderPaymentMethods.Credit)
            {
                order.CollectionValue = 0;
                order.LaterValue = order.NetWithDownPayment - (order.OrderInfo.DownPayment + order.OrderInfo.DriverPayment);
            }
            else
                order.CollectionValue = order.NetWithDownPayment - (order.OrderInfo.DownPayment + order.OrderInfo.DriverPayment);

        }

        /// <summary>
        /// Handles a user action on one order. Cancel and return-to-waiting may open a reason or
        /// supervisor popup first, and the totals refresh when that popup finishes.
        /// </summary>
        public async void UpdateOrderAndEvent(OrderActionsIndex optionIndex, TicketViewModel selectedOrder)
        {
            _order = GetSelectedOrder(selectedOrder.Guid);
            _orderEvent = GetSelectedOrderEvent(_order.OrderInfo.GUID);
            // When the driver has a receive account, undoing an order means paying its driver
            // payment back from the shift cash, so the cash is checked first.
            if ((optionIndex == OrderActionsIndex.Cancel || optionIndex == OrderActionsIndex.ReturnToWaiting) && Driver.ReceiveAccGUID != Guid.Empty)
            {
                double currentShiftCash = await DataRepository.ShiftService.GetShiftCashAsync(InMemoryDataRepository.CurrentShift.GUID, InMemoryDataRepository.DefaultCurrencyItem.CurGUID);

                // This order's payment is added to every other order already cancelled or waiting.
                // Example: shift cash 100, this order 60 and another cancelled order 50 give 110,
                // which blocks the action.
                double returnedDriverPayments = _order.OrderInfo.DriverPayment + Orders.Where(o => o.Guid != _order.Guid && (o.State == (int)TicketState.Canceled || o.State == (int)TicketState.Waiting)).Sum(o => o.OrderInfo.DriverPayment);
                if (currentShiftCash < returnedDriverPayments)
                {
                    ErrorMessageRequest(AppResources.DriverPaymentCannotBeReturned + " " + currentShiftCash.ToPrice() + " " + Data.SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency().LocalizedName);
                    return;
                }
            }
            switch (optionIndex)
            {
                case OrderActionsIndex.Cancel:
                    // Without the permission, a supervisor on the station can approve the
                    // cancellation through the callback. Without one, the action fails with an
                    // error.
                    if (InMemoryDataRepository.CurrentUser.IsHasPermission(EmployeePermissionType.CancelDeliveryOrder))
                    {
                        CancelDeliveryOrder();
                    }
                    else
                    {
                        if (PosSmartDevices.Common.Supervisor.IsStationContainsSupervisors())
                        {
                            PosSmartDevices.Common.Supervisor.GetPermission(selectedOrder.OrderInfo.GUID, 0, OnSupervisorApprovalDone, new EmployeePermissionType[] { EmployeePermissionType.CancelDeliveryOrder });
                        }
                        else
                            ErrorMessageRequest(AppResources.DonotHaveCancelDeliveryOrderPermissionError);
                    }
                    break;
                case OrderActionsIndex.Delivered:
                    // Delivering applies immediately with no reason popup and clears any reason
                    // left from an earlier cancel or wait.
                    SetOrderDelivered(_order);
                    _orderEvent.Event = OrderEventType.Delivered;
                    _orderEvent.Reason = string.Empty;
                    FirePropertyChanged();
                    break;
                case OrderActionsIndex.ReturnToWaiting:
                    EnterReason(_order, _orderEvent, OrderEventType.ToWaiting);
                    break;
                case OrderActionsIndex.Preview:
                    // Preview opens only when every item in the order has a known material.
                    if (!IsOrderMaterialsInStationMaterials())
                    {
                        return;
                    }
                    OrderReviewPage orderReviewPage = new OrderReviewPage(_order, materialViewModel, OrderReviewState.TripClosingOut);
                    await PopupNavigation.Instance.PushAsync(orderReviewPage, true);
                    break;
                case OrderActionsIndex.Close:
                    break;
                default:
                    break;
            }
        }

        private bool IsOrderMaterialsInStationMaterials()
        {
            if (_order.IsHasItemWithUnKnownMaterial)
            {
                ErrorMessageRequest(AppResources.ThereIsUnKnownMaterialsInOrder);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cancellation needs a zero down payment. With a down payment it is refused with an
        /// error and the order is left as it was.
        /// </summary>
        private void CancelDeliveryOrder()
        {
            if (_order.OrderInfo.DownPayment == 0.0)
            {
                EnterReason(_order, _orderEvent, OrderEventType.CancelOrder);
            }
            else
            {
                ErrorMessageRequest(AppResources.CanotCancelOrderWithDownpaymentErr);
            }
        }

        /// <summary>
        /// A null or empty result, or a false entry for CancelDeliveryOrder, counts as a refusal.
        /// </summary>
        private void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[EmployeePermissionType.CancelDeliveryOrder])
            {
                ErrorMessageRequest(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
            }
            else
                CancelDeliveryOrder();
        }

        /// <summary>
        /// The reason page receives both the order and its pending event. Its finish callback
        /// refreshes the derived totals.
        /// </summary>
        private void EnterReason(TicketViewModel order, OrderEvent orderEvent, OrderEventType eventType)
        {
            DeliveryOptionReasonPage deliveryOptionReasonPage = new DeliveryOptionReasonPage(order, orderEvent, eventType);
            deliveryOptionReasonPage.OnFinishingReason += OnFinishingReason;
            PopupNavigation.Instance.PushAsync(deliveryOptionReasonPage, true);
        }

        private void OnFinishingReason()
        {
            FirePropertyChanged();
        }

        /// <summary>
        /// Re-raises every property derived from the order states and rebuilds the pay-to-driver
        /// text. Every path that changes an order's state calls this.
        /// </summary>
        private void FirePropertyChanged()
        {
            OnPropertyChanged(nameof(IsDoneButtonEnabled));
            OnPropertyChanged(nameof(TotalDifference));
            OnPropertyChanged(nameof(TotalDifferenceText));
            OnPropertyChanged(nameof(DifferenceText));
            OnPropertyChanged(nameof(IsDifict));
            OnPropertyChanged(nameof(NetCollection));
            OnPropertyChanged(nameof(NetCollectionText));
            GetPayToDriverText();
        }
        /// <summary>
        /// Both lookups return null when nothing matches. Orders are matched by their own Guid and
        /// events by the order info GUID.
        /// </summary>
        public TicketViewModel GetSelectedOrder(Guid ordGuid)
        {
            return Orders.Where(o => o.Guid == ordGuid).FirstOrDefault();
        }
        public OrderEvent GetSelectedOrderEvent(Guid ordInfoGuid)
        {
            return OrdersEvents.Where(oe => oe.OrderGUID == ordInfoGuid).FirstOrDefault();
        }
        /// <summary>
        /// Maps an order's final state to the matching action index so the menu can show the
        /// current choice. A null state or any other state, such as InDelivery, returns -1.
        /// </summary>
        public int GetSelectedOrderLastEvent(TicketViewModel selectedOrder)
        {
            var lastEvent = -1;

            if (selectedOrder.State != null)
            {
                TicketState ordState = (TicketState)selectedOrder.State;
                switch (ordState)
                {
                    case TicketState.Paid:
                        {
                            lastEvent = (int)OrderActionsIndex.Delivered;
                            break;
                        }
                    case TicketState.Canceled:
                        {
                            lastEvent = (int)OrderActionsIndex.Cancel;
                            break;
                        }
                    case TicketState.Waiting:
                        {
                            lastEvent = (int)OrderActionsIndex.ReturnToWaiting;
                            break;
                        }
                    default:
                        break;
                }
            }
            return lastEvent;
        }
    }

}
