/*
 * Backs the order details page of a ticket, covering order type, cash or credit payment, shop,
 * customer address, delivery fee, delivery date and time, and down payment. The constructor runs
 * LoadData, which works on ticket.Copy() and OrderInfo.Copy(), then loads the customer and
 * addresses, the shops, the payment type and the down-payment right, in that order. Most setters
 * write straight through to OrderInfo, so the order info copy gathers the user's edits. The Done
 * button state comes from IsAddingOrderAllowed, which stores its answer in IsDoneEnabled.
 * CheckOrderAsync applies the remaining checks before saving. LoadData, SetSelectedShop and
 * HandelShopChanged are async void, so callers carry on before their awaited parts finish.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.ShopModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.OrdersViewModels
{
    public class OrderPageViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// LoadData is async void, so the constructor can return before the down-payment check and
        /// the final UpdateInterface have run.
        /// </summary>
        public OrderPageViewModel(TicketViewModel ticket, Guid customerGuid, bool loadAreaDeliveryFee = false, Models.AddressModels.CustomerAddressModel lastAddedcustomerAddress = null)
        {
            LoadData(ticket, customerGuid, loadAreaDeliveryFee, lastAddedcustomerAddress);
        }
        #endregion

        #region Payment Methods

        /// <summary>
        /// The position in this list is the payment type index. Index 0 is cash and index 1 is
        /// credit, and SelectedPaymentType adds one to it to get OrderInfo.PayType.
        /// </summary>
        private ObservableCollection<string> _paymentTypes = new ObservableCollection<string> { AppResources.Cash, AppResources.Credit };
        public ObservableCollection<string> PaymentTypes
        {
            get { return _paymentTypes; }
            set
            {
                SetProperty(ref _paymentTypes, value);
            }
        }

        private int _selectedPaymentType = 0;
        public int SelectedPaymentType
        {
            get { return _selectedPaymentType; }
            set
            {
                // After the index is stored it is mapped to OrderInfo.PayType. For example,
                // selecting credit (index 1) stores PayType 2. IsDownPaymentVisible depends on the
                // index, so it is raised as well.
                SetProperty(ref _selectedPaymentType, value);
                if (OrderInfo != null)
                    OrderInfo.PayType = _selectedPaymentType + 1;
                OnPropertyChanged("IsDownPaymentVisible");
            }
        }

        public bool AddCreditDeliveryOrderPermission
        {
            get
            {
                return CurrentUser != null && CurrentUser.IsHasPermission(EmployeePermissionType.AddCreditDeliveryOrder);
            }
        }
        public bool IsPaymentTypeEnable => CanAddCerditOrder();
        /// <summary>
        /// A down payment is offered for a delivery paid in cash (index 0) and for any pickup. It
        /// is not offered for a delivery on credit.
        /// </summary>
        public bool IsDownPaymentVisible =>
            (IsDelivery && SelectedPaymentType == 0) ||
            IsPickup;

        private void InitializePaymentTypes()
        {
            SetSelectedPaymentType();
        }

        private void SetSelectedPaymentType()
        {
            if (Ticket == null || OrderInfo == null)
                return;
            // This reverses the setter's mapping, so PayType 2 selects index 1. Because it goes
            // through the setter, the same value is written back to OrderInfo.
            SelectedPaymentType = OrderInfo.PayType - 1;
        }

        /// <summary>
        /// Credit needs either the user's own permission or at least one supervisor in
        /// InMemoryDataRepository.SuperVisors. The down payment must also be editable or already
        /// zero. Example: a user without permission, two supervisors, CanAddDownPayment false and
        /// DownPayment 50 gives false. OrderInfo must be set before this runs.
        /// </summary>
        bool CanAddCerditOrder()
        {
            return (AddCreditDeliveryOrderPermission || (!AddCreditDeliveryOrderPermission && InMemoryDataRepository.SuperVisors != null && InMemoryDataRepository.SuperVisors.Count != 0))
                  && (CanAddDownPayment || OrderInfo.DownPayment == 0);
        }

        /// <summary>
        /// A pickup is forced back to cash. For a delivery switched to credit, a non-zero down
        /// payment that the user is allowed to edit is reset to zero.
        /// </summary>
        public void HandleCreditPaymentType()
        {
            if (IsPickup)
            {
                SelectedPaymentType = 0;
                return;
            }

            if (IsDelivery && SelectedPaymentType == 1
                && OrderInfo.DownPayment != 0 && CanAddDownPayment)
                OrderInfo.DownPayment = 0;
        }
        #endregion

        #region Shop
        private ObservableCollection<OrderAssociatedShop> _associatedShops = new ObservableCollection<OrderAssociatedShop>();
        public ObservableCollection<OrderAssociatedShop> AssociatedShops
        {
            get { return _associatedShops; }
            set
            {
                SetProperty(ref _associatedShops, value);
            }
        }

        private OrderAssociatedShop _selectedShop;
        public OrderAssociatedShop SelectedShop
        {
            get { return _selectedShop; }
            set
            {
                // When OrderInfo exists, the assigned shop must be non-null, because its Guid is
                // copied into OrderInfo.ShopGUID.
                SetProperty(ref _selectedShop, value);
                if (OrderInfo != null)
                {
                    OrderInfo.ShopGUID = _selectedShop.Guid;
                }
            }
        }

        private ShopRelatedDeliveryArea _selectedShopRelatedDeliveryArea;

        public ShopRelatedDeliveryArea SelectedShopRelatedDeliveryArea
        {
            get { return _selectedShopRelatedDeliveryArea; }
            set { SetProperty(ref _selectedShopRelatedDeliveryArea, value); }
        }

        private List<ShopRelatedDeliveryArea> _selectedShopRelatedDeliveryAreas;

        public List<ShopRelatedDeliveryArea> SelectedShopRelatedDeliveryAreas
        {
            get { return _selectedShopRelatedDeliveryAreas; }
            set { SetProperty(ref _selectedShopRelatedDeliveryAreas, value); }
        }

        /// <summary>
        /// The shops must be loaded before SetSelectedShop searches AssociatedShops.
        /// </summary>
        void FillAssociatedShopsData()
        {
            FillAssociatedShops();
            SetSelectedShop();
        }

        void FillAssociatedShops()
        {
            AssociatedShops = SqlLiteDataRepository
                .ShopService
                .GetOrderAssociatedShops()
                .ToObservableCollection();
            if (AssociatedShops is null || AssociatedShops.Count < 1)
                return;
        }

        async void SetSelectedShop()
        {
            var shop = new OrderAssociatedShop();
            if (!OrderInfo.ShopGUID.IsNullOrEmpty()) shop = AssociatedShops.FirstOrDefault(s => s.Guid == OrderInfo.ShopGUID);
            SelectedShop = (shop != null && !shop.Guid.IsNullOrEmpty()) ? shop : AssociatedShops.FirstOrDefault(s => s.IsDefault);

            // Only a non-default shop has its own delivery areas. Done is recomputed here because
            // GetAddingOrderState reads SelectedShopRelatedDeliveryArea. For the default shop,
            // LoadData's UpdateInterface does this instead.
            if (!SelectedShop.IsDefault)
            {
                SelectedShopRelatedDeliveryAreas = await GetShopRelatedDeliveryAreas();
                // This takes the first entry in list order that matches either the address's area
                // or the catch-all Guid.Empty. Example: with [empty area, fee 5] listed before
                // [area A, fee 8] and the address in A, the empty-area entry is chosen.
                if (SelectedShopRelatedDeliveryAreas != null && SelectedShopRelatedDeliveryAreas.Count > 0)
                    SelectedShopRelatedDeliveryArea = SelectedShopRelatedDeliveryAreas.FirstOrDefault(s => s.AreaGUID == SelectedCustomerAddress.Area.Guid || s.AreaGUID == Guid.Empty);
                if (SelectedShopRelatedDeliveryArea != null)
                    SelectedShopRelatedDeliveryArea = new ShopRelatedDeliveryArea { AreaGUID = SelectedCustomerAddress.Area.Guid, DeliveryFee = AreaDeliveryFee };
                EnableDoneButton();
            }
        }

        /// <summary>
        /// SelectedShop must be set, because its Guid selects which areas the service returns.
        /// </summary>
        public async Task<List<ShopRelatedDeliveryArea>> GetShopRelatedDeliveryAreas()
        {
            return await DataRepository.ShopService.GetShopRelatedDeliveryAreas(SelectedShop.Guid);
        }

        /// <summary>
        /// The area is cleared first, so a shop with no matching area leaves it null. When the shop
        /// changed, the list is reloaded for a non-default shop and stays cleared for the default
        /// shop. An exact area match is preferred over the Guid.Empty entry. After that the fee and
        /// the UI are refreshed.
        /// </summary>
        public async void HandelShopChanged(bool shopChanged = false)
        {
            SelectedShopRelatedDeliveryArea = null;
            if (shopChanged)
            {
                // Clear empties the existing list instance. Switching to the default shop
                // therefore leaves no areas to match.
                if (SelectedShopRelatedDeliveryAreas != null) SelectedShopRelatedDeliveryAreas.Clear();
                if (!SelectedShop.IsDefault)
                    SelectedShopRelatedDeliveryAreas = await GetShopRelatedDeliveryAreas();
            }
            if (SelectedShopRelatedDeliveryAreas != null && SelectedShopRelatedDeliveryAreas.Count > 0)
                SelectedShopRelatedDeliveryArea = SelectedShopRelatedDeliveryAreas.FirstOrDefault(s => s.AreaGUID == SelectedCustomerAddress.Area.Guid)
                    ?? SelectedShopRelatedDeliveryAreas.FirstOrDefault(s => s.AreaGUID == Guid.Empty);
            // Passing true means that, when no area matched, the fee comes from
            // DeliveryAreasService for the address's area, as long as an address is selected.
            UpdateAreaDeliveryFee(true, SelectedShopRelatedDeliveryArea);
            RefreshAreaDeliveryFee();
            UpdateInterface();
        }
        #endregion

        #region Properties
        private TimeSpan _etdSelectedTime;
        private DateTime _eddSelectedDate;
        private double _areaDeliveryFee;
        private bool _canAddDownPayment;
        private AddressComboBoxItemViewModel _selectedCustomerAddress;
        /// <summary>
        /// Snapshot of the fee taken by each UpdateAreaDeliveryFee call.
        /// IsAreaDeliveryFeeValueChanged compares against it to detect manual edits.
        /// </summary>
        private double _initialAreaDeliveryFeeValue;

        /// <summary>
        /// The empty default handler lets ProcessOrder raise the event without checking for
        /// subscribers.
        /// </summary>
        public event Action BackToMaterialView = () =>
        {
        };
        public TicketViewModel Ticket { get; set; }

        public Guid CustomerGuid { get; set; }

        public string CustomerName { get; set; }
        public POSSDTicketOrderInfo OrderInfo { get; set; }
        public Customer Customer { get; set; }

        public bool IsEDDEnabled
        {
            get; set;
        }

        public bool IsEDDVisible => IsEDDEnabled;

        /// <summary>
        /// ETD is built from the EDD date plus the chosen time and then converted to UTC. EDDUTC is
        /// taken from that UTC value, so its day can differ from EDD. Example: 23:30 at UTC-2 gives
        /// ETDUTC 01:30 on the next day, which moves EDDUTC one day ahead of EDD. This setter
        /// raises no change notification; UIChanged raises one.
        /// </summary>
        public TimeSpan ETDSelectedTime
        {
            get
            {
                return _etdSelectedTime;
            }
            set
            {
                _etdSelectedTime = value;
                if (OrderInfo != null)
                {
                    OrderInfo.ETD = OrderInfo.EDD.Date.Add(ETDSelectedTime);
                    OrderInfo.ETDUTC = TimeZoneInfo.ConvertTimeToUtc(OrderInfo.ETD);
                    OrderInfo.EDDUTC = TimeZoneInfo.ConvertTimeToUtc(OrderInfo.ETD).Date;
                }
            }
        }

        public DateTime EDDSelectedDate
        {
            get
            {
                return _eddSelectedDate;
            }
            set
            {
                // EDDUTC comes from the chosen date plus the current clock time, so the UTC day
                // depends on when the date is picked. ETD is not rebuilt here. In LoadData this
                // setter runs after ETDSelectedTime, so the EDDUTC value computed here is the one
                // that remains.
                _eddSelectedDate = value;
                if (OrderInfo != null)
                {
                    OrderInfo.EDD = EDDSelectedDate;
                    DateTime dateResult = OrderInfo.EDD.Date.Add(DateTime.Now.TimeOfDay);
                    OrderInfo.EDDUTC = TimeZoneInfo.ConvertTimeToUtc(dateResult).Date;
                }
                OnPropertyChanged(nameof(EDDSelectedText));
            }
        }
        public string EDDSelectedText => EDDSelectedDate.ToFormattedDate(true, false);

        public double AreaDeliveryFee
        {
            get
            {
                return _areaDeliveryFee;
            }
            // The setter raises no change notification. Callers use RefreshAreaDeliveryFee, or
            // rely on the SelectedCustomerAddress setter, to update the view.
            set
            {
                _areaDeliveryFee = value;
                if (OrderInfo != null)
                    OrderInfo.DeliveryFee = _areaDeliveryFee;
            }
        }

        public bool IsDelivery => (Ticket != null && Ticket.OrderType == OrderType.Delivery);

        public bool IsPickup => (Ticket != null && Ticket.OrderType == OrderType.Pickup);

        /// <summary>
        /// A delivery value can be added by a user holding the permission, or on a station that has
        /// supervisors. In both cases the order must be a delivery.
        /// </summary>
        public bool CanAddDeliveryValue => (IsDelivery && ((CurrentUser != null && CurrentUser.IsHasPermission(EmployeePermissionType.AddDeliveryValue)) || Supervisor.IsStationContainsSupervisors()));

        internal bool IsOrderTypeDisabled()
        {
            // The order type is locked for an assigned ticket, or when the user lacks either
            // order-type right.
            return Ticket?.State == (int)TicketState.Assigned
                || !CanAddPickUpOrder || !CanAddDeliveryOrder;
        }

        /// <summary>
        /// OrdersOptions.OrderType is a bit mask with one OrderType flag tested per property. For
        /// example, a mask holding only the delivery bit makes this false even for a user who has
        /// the permission.
        /// </summary>
        public bool CanAddPickUpOrder => CurrentUser != null &&
            CurrentUser.IsHasPermission(EmployeePermissionType.AddPickupOrder) &&
            (InMemoryDataRepository.OrdersOptions.OrderType & (int)OrderType.Pickup) != 0;

        public bool CanAddDeliveryOrder => CurrentUser != null &&
            CurrentUser.IsHasPermission(EmployeePermissionType.AddDeliveryOrder) &&
            (InMemoryDataRepository.OrdersOptions.OrderType & (int)OrderType.Delivery) != 0;

        public bool CanAddDownPayment
        {
            get
            {
                return _canAddDownPayment;
            }
            set
            {
                SetProperty(ref _canAddDownPayment, value, false, nameof(CanAddDownPayment));
                // CanAddCerditOrder reads this value, so the payment type's enabled state has to
                // be raised together with it.
                OnPropertyChanged(nameof(IsPaymentTypeEnable));
            }
        }

        public bool IsDoneEnabled
        {
            get; set;
        }

        public bool ShowDeliveryAreaErrorMsg => !IsDoneEnabled;

        public string DeliveryAreaNotDefinedErrorMsg => AppResources.OrderInvalidShopErrMsg;
        #endregion

        public bool IsAddingOrderAllowed()
        {
            // Stores the result in IsDoneEnabled without notifying; EnableDoneButton raises the
            // notifications. When OrderInfo is null it returns false and leaves IsDoneEnabled
            // unchanged.
            return OrderInfo is null ? false : IsDoneEnabled = GetAddingOrderState();
        }

        bool GetAddingOrderState()
        {
            if (!IsDelivery)
                return true;
            if (!SelectedShop.IsDefault && SelectedShopRelatedDeliveryArea != null)
                return true;
            Guid posCardGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid;
            bool IsAreaDefined = DeliveryAreasService.IsAreaDefined(SelectedCustomerAddress.Area.Guid);
            if ((SelectedShop.IsDefault && IsAreaDefined))
                return true;
            return false;
        }

        /// <summary>
        /// Checks run in this order and the first failure is returned: connection, the Done rules,
        /// EDD against the current shift's UTC open date, then the server date. OpenDateUTC must
        /// have a value.
        /// </summary>
        public async Task<SaveOrderStatusResult> CheckOrderAsync()
        {
            if (!await IsConnectionAvailable())
                return SaveOrderStatusResult.NoConnectionError;
            if (!IsAddingOrderAllowed())
                return SaveOrderStatusResult.Invalid;
            if (!OrderInfo.IsEDDValid(InMemoryDataRepository.CurrentShift.OpenDateUTC.Value))
            {
                return SaveOrderStatusResult.EDDInvalid;
            }
            if (!await DataRepository.TicketsService.IsServerCurrentDateValidAsync(InMemoryDataRepository.CurrentShift.GUID))
            {
                return SaveOrderStatusResult.OrderDateInvalid;
            }
            return SaveOrderStatusResult.Success;
        }

        /// <summary>
        /// Recomputes IsDoneEnabled, then raises it together with the error message properties that
        /// derive from it.
        /// </summary>
        void EnableDoneButton()
        {
            IsAddingOrderAllowed();
            OnPropertyChanged(nameof(IsDoneEnabled));
            OnPropertyChanged(nameof(ShowDeliveryAreaErrorMsg));
            OnPropertyChanged(nameof(DeliveryAreaNotDefinedErrorMsg));
        }

        /// <summary>
        /// Raised after the order type changes, because all these properties derive from
        /// Ticket.OrderType and the Done rules depend on IsDelivery.
        /// </summary>
        public void OnIsDeliveryValueChanged()
        {
            OnPropertyChanged(nameof(IsPickup));
            OnPropertyChanged(nameof(IsDelivery));
            OnPropertyChanged(nameof(CanAddDeliveryValue));
            OnPropertyChanged(nameof(IsDownPaymentVisible));
            EnableDoneButton();
        }

        public void OnEDDSelectedSegmentChanged(int selectedSegment)
        {
            // Segment 1 means a delivery date is defined. Any other segment clears
            // OrderInfo.IsEDDDefined.
            IsEDDEnabled = selectedSegment == 1;
            OrderInfo.IsEDDDefined = IsEDDEnabled;
            OnPropertyChanged(nameof(IsEDDEnabled));
            OnPropertyChanged(nameof(IsEDDVisible));
        }

        /// <summary>
        /// Unlike OnEDDSelectedSegmentChanged, this leaves OrderInfo.IsEDDDefined unchanged and
        /// does not raise IsEDDVisible.
        /// </summary>
        public void SetEDDEnable(bool selectedSegment)
        {
            IsEDDEnabled = selectedSegment;
            OnPropertyChanged(nameof(IsEDDEnabled));
        }

        #region Load Data in Edit Mode
        public async void LoadData(TicketViewModel ticket,
            Guid customerGuid,
            bool loadAreaDeliveryFee = false,
            Models.AddressModels.CustomerAddressModel lastAddedcustomerAddress = null)
        {
            Ticket = ticket.Copy();
            // A ticket without an order type (0) starts as pickup.
            Ticket.OrderType = (int)ticket.OrderType == 0 ? OrderType.Pickup : ticket.OrderType;
            Ticket.TaxType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesBillType.TaxType;
            CustomerGuid = customerGuid;

            // A new order gets noon as its default delivery time. An existing order keeps the time
            // of its stored ETD.
            if (ticket.OrderInfo == null)
            {
                OrderInfo = new POSSDTicketOrderInfo();
                ETDSelectedTime = new TimeSpan(12, 0, 0);
            }
            else
            {
                OrderInfo = ticket.OrderInfo.Copy();
                ETDSelectedTime = OrderInfo.ETD.TimeOfDay;
            }
            EDDSelectedDate = OrderInfo.EDD;
            // TicketGUID comes from the incoming ticket rather than from the copy.
            OrderInfo.TicketGUID = ticket.Guid;

            Customer = CustomersService.GetCustomerWithAddress(CustomerGuid);
            // Without a customer, no addresses are loaded and the fee is not computed here.
            if (Customer != null)
            {
                FillCustomerAddressData(Customer, lastAddedcustomerAddress);
                UpdateAreaDeliveryFee(loadAreaDeliveryFee);
                CustomerName = Customer.ToString();
            }

            // Shops come before the payment type, and the down-payment check comes last. Its
            // setter raises IsPaymentTypeEnable once CanAddDownPayment is known.
            FillAssociatedShopsData();
            InitializePaymentTypes();
            await IsDownPaymentEnable();

            UpdateInterface();
        }
        #endregion
        void FillCustomerAddressData(Customer customer, Models.AddressModels.CustomerAddressModel lastAddedcustomerAddress = null)
        {
            Addresses = CustomerAddressService.GetCustomerAddesses(customer.GUID);
            // With no addresses the method returns before the item list is built or an address is
            // selected.
            if (Addresses is null || Addresses.Count < 1)
                return;
            FillAddressItemsList();
            SetCustomerAddress(customer, lastAddedcustomerAddress);
        }

        public void UpdateInterface()
        {
            UIChanged();
            EnableDoneButton();
        }

        public void UpdateAreaDeliveryFee(bool loadAreaDeliveryFee = false, ShopRelatedDeliveryArea shopRelatedDeliveryArea = null)
        {
            // There are three sources, in this order. First, the service fee for the address's
            // area, used when no shop area is given and either the caller asks for it or a pickup
            // has no fee yet. Second, the shop area's own fee. Third, the fee already stored in
            // the order. Whichever is chosen becomes the new baseline in
            // _initialAreaDeliveryFeeValue.
            if (shopRelatedDeliveryArea == null && SelectedCustomerAddress != null && (loadAreaDeliveryFee || (Ticket.OrderType == OrderType.Pickup && OrderInfo.DeliveryFee == 0)))
                AreaDeliveryFee = DeliveryAreasService.GetDeliveryFee(SelectedCustomerAddress.Area.Guid);
            else if (shopRelatedDeliveryArea != null)
                AreaDeliveryFee = shopRelatedDeliveryArea.DeliveryFee;
            else
                AreaDeliveryFee = OrderInfo.DeliveryFee;
            _initialAreaDeliveryFeeValue = AreaDeliveryFee;
        }

        /// <summary>
        /// Returns the segment index, 0 for delivery and 1 for pickup, and forces Ticket.OrderType
        /// onto a permitted type. Example: a pickup ticket for a user who cannot add pickups takes
        /// the first branch and becomes delivery, index 0. A null ticket or a type of 0 returns 1
        /// without any change.
        /// </summary>
        public int GetSelectedOrderType()
        {
            int selectedOrderType = 1;
            if (Ticket != null && Ticket.OrderType != 0)
            {
                if ((CanAddDeliveryOrder && Ticket.OrderType == OrderType.Delivery) || !CanAddPickUpOrder)
                {
                    Ticket.OrderType = OrderType.Delivery;
                    selectedOrderType = 0;
                }
                else if ((CanAddPickUpOrder && Ticket.OrderType == OrderType.Pickup) || !CanAddDeliveryOrder)
                {
                    Ticket.OrderType = OrderType.Pickup;
                    selectedOrderType = 1;
                }
            }
            OnIsDeliveryValueChanged();
            return selectedOrderType;
        }

        void UIChanged()
        {
            OnPropertyChanged(nameof(CanAddDeliveryOrder));
            OnPropertyChanged(nameof(CanAddPickUpOrder));
            // ETDSelectedTime is raised here because its setter does not notify.
            OnPropertyChanged(nameof(ETDSelectedTime));
        }

        /// <summary>
        /// Replaces Ticket and OrderInfo with new instances and resets the date and time controls.
        /// Addresses, shops and the fee are left as they are.
        /// </summary>
        public void ResetData()
        {
            IsEDDEnabled = false;
            IsDoneEnabled = true;
            ETDSelectedTime = new DateTime(DateTime.Today.Add(new TimeSpan(12, 0, 0)).Ticks).TimeOfDay;
            CustomerName = string.Empty;
            OrderInfo = new POSSDTicketOrderInfo();
            Ticket = new TicketViewModel();
            OnPropertyChanged(nameof(IsDoneEnabled));
            OnPropertyChanged(nameof(ShowDeliveryAreaErrorMsg));
            OnPropertyChanged(nameof(DeliveryAreaNotDefinedErrorMsg));
        }

        public void ProcessOrder()
        {
            BackToMaterialView();
        }

        #region Delivery Fees

        public void HandleAreaDeliveryFee()
        {
            // Setting the fee to zero also clears OrderInfo.DeliveryFee through the setter. No
            // notification is raised.
            if (IsPickup)
                AreaDeliveryFee = 0;
        }

        /// <summary>
        /// Down payments need a configured down payment account, a new, waiting or
        /// assigned ticket, and the ReceivePaymentFromCustomer permission.
        /// </summary>
        async Task IsDownPaymentEnable()
        {
            // The flag is cleared first, so every early return below leaves down payments
            // disabled.
            CanAddDownPayment = false;
            if (InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID.IsNullOrEmpty())
                return;
            if (Ticket == null)
                return;
            if (Ticket.State != (int)TicketState.New && Ticket.State != (int)TicketState.Waiting
                && Ticket.State != (int)TicketState.Assigned)
                return;
            if (CurrentUser == null)
                return;
            if (CurrentUser.IsHasPermission(EmployeePermissionType.ReceivePaymentFromCustomer))
            {
                // New tickets allow a down payment without further checks.
                if (Ticket.State == (int)TicketState.New)
                {
                    CanAddDownPayment = true;
                    return;
                }

                // Waiting or assigned tickets also need the ModifyDownPayment permission.
                if (!CurrentUser.IsHasPermission(EmployeePermissionType.ModifyDownPayment))
                    return;

                // Such a ticket is allowed when no AddOrder event records a shift, or when that
                // shift is the current one. Example: a waiting order added in an earlier shift has
                // a different shift GUID, so the flag stays false.
                Guid OrderShiftGUID = await GetOrderShiftGuid();
                if (OrderShiftGUID.IsNullOrEmpty())
                {
                    CanAddDownPayment = true;
                    return;
                }

                if (OrderShiftGUID == InMemoryDataRepository.CurrentShift.GUID)
                {
                    CanAddDownPayment = true;
                    return;
                }

            }
        }

        async Task<Guid> GetOrderShiftGuid()
        {
            // Returns Guid.Empty when the ticket has no order info or no AddOrder event exists.
            // The caller treats that result as allowed.
            if (Ticket.OrderInfo == null)
                return Guid.Empty;
            var OrderEvent = await DataRepository.OrderEventService.GetOrderEvent(Ticket.OrderInfo.GUID, OrderEventType.AddOrder);

            if (OrderEvent == null)
                return Guid.Empty;

            return OrderEvent.ShiftGUID;
        }

        #endregion

        #region Address
        public ImageSource AddNewAddressImage => IsAddNewAddressEnabled ? MarkupExtensions.ImageResourceExtension.GetImageSource("AddAddressEnable.png") : MarkupExtensions.ImageResourceExtension.GetImageSource("AddAddressDisable.png");
        /// <summary>
        /// CurrentUser must be set, because both permission checks read it.
        /// </summary>
        public bool IsAddNewAddressEnabled => CurrentUser.IsHasPermission(EmployeePermissionType.AddCustomerAddress) || CurrentUser.IsHasPermission(EmployeePermissionType.ModifyCustomerAddress);

        ObservableCollection<AddressComboBoxItemViewModel> _addressItems = new ObservableCollection<AddressComboBoxItemViewModel>();
        public ObservableCollection<AddressComboBoxItemViewModel> AddressItems
        {
            get
            {
                return _addressItems;
            }
            set
            {
                SetProperty(ref _addressItems, value);
            }
        }

        private List<Models.AddressModels.CustomerAddressModel> _addresses = new List<Models.AddressModels.CustomerAddressModel>();
        public List<Models.AddressModels.CustomerAddressModel> Addresses
        {
            get
            {
                return _addresses;
            }
            set
            {
                SetProperty(ref _addresses, value);
            }
        }

        public AddressComboBoxItemViewModel SelectedCustomerAddress
        {
            get
            {
                return _selectedCustomerAddress;
            }
            set
            {
                // When OrderInfo exists the value must be non-null, because its Guid and area Guid
                // are copied into the order. AreaDeliveryFee is raised but not recomputed.
                SetProperty(ref _selectedCustomerAddress, value);
                if (OrderInfo != null)
                {
                    OrderInfo.CustomerAddressGUID = _selectedCustomerAddress.Guid;
                    OrderInfo.AreaGUID = _selectedCustomerAddress.Area.Guid;
                }
                OnPropertyChanged("AreaDeliveryFee");
            }
        }

        void SetCustomerAddress(Customer customer, Models.AddressModels.CustomerAddressModel lastAddedcustomerAddress = null)
        {
            // Priority order: the address just added, then the order's stored address (flagged as
            // default when it matches the customer's default), then the customer's default. If the
            // chosen address has no area, the first address is used.
            var address = new Models.AddressModels.CustomerAddressModel();
            if (lastAddedcustomerAddress != null)
                address = lastAddedcustomerAddress;
            else
            {
                if (!OrderInfo.CustomerAddressGUID.IsNullOrEmpty())
                {
                    address = CustomerAddressService.GetCustomerAddress(OrderInfo.CustomerAddressGUID);
                    address.IsDefaultAddress = (!customer.DefaultAddressGUID.IsNullOrEmpty() && OrderInfo.CustomerAddressGUID == customer.DefaultAddressGUID);
                }
                else if (!customer.DefaultAddressGUID.IsNullOrEmpty())
                    address = CustomerAddressService.GetDefaultCustomerAddress(customer.GUID, customer.DefaultAddressGUID);

                // With neither a stored nor a default address, the new empty model has no
                // AreaGUID, so this falls back to the first address.
                if (address.AreaGUID.IsNullOrEmpty() && Addresses.Count > 0)
                    address = Addresses[0];
            }
            // The chosen address must exist in AddressItems. FirstOrDefault otherwise returns
            // null, which the next line dereferences.
            SelectedCustomerAddress = AddressItems.Where(c => c.Guid == address.Guid).FirstOrDefault();
            SelectedCustomerAddress.LocalizedName = address.LocalizedName;
            HighlightSelectedItem();
        }

        void HighlightSelectedItem()
        {
            // Recolors only the first item whose Guid matches. Other items keep their current
            // colors.
            for (int i = 0; i < AddressItems.Count; i++)
            {
                if (AddressItems[i].Guid == SelectedCustomerAddress.Guid)
                {
                    AddressItems[i].AddressNameTextColor = Xamarin.Forms.Color.White;
                    AddressItems[i].ShortAddressTextColor = Xamarin.Forms.Color.White;
                    AddressItems[i].ItemBackgroundColor = ApplicationResourceDictionary.DarkBlue;
                    return;
                }
            }
        }

        void FillAddressItemsList()
        {
            // The existing collection is cleared and refilled rather than replaced, which keeps
            // the same instance and preserves the order of Addresses.
            AddressItems.Clear();

            for (int i = 0; i < Addresses.Count; i++)
            {
                AddressItems.Add(new AddressComboBoxItemViewModel { Guid = Addresses[i].Guid, Area = Addresses[i].Area, LocalizedName = Addresses[i].LocalizedName, ShortAddressText = Addresses[i].ShortAddressText });
            }
        }

        public bool IsAreaDeliveryFeeValueChanged()
        {
            // True once the fee differs from the baseline set by the last UpdateAreaDeliveryFee
            // call.
            return _initialAreaDeliveryFeeValue != AreaDeliveryFee;
        }

        public double GetInitialAreaDeliveryFeeValue()
        {
            return _initialAreaDeliveryFeeValue;
        }

        public void RefreshAreaDeliveryFee()
        {
            OnPropertyChanged("AreaDeliveryFee");
        }

        public bool CanChangeDeliveryFees()
        {
            // Unlike CanAddDeliveryValue, this checks only the user's permission, not supervisors
            // or the order type.
            return CurrentUser != null && CurrentUser.IsHasPermission(EmployeePermissionType.AddDeliveryValue);
        }
        #endregion
    }
}
