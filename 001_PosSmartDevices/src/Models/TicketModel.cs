/*
 * Holds a point-of-sale ticket with its header, line items, payment rows, return coupons, customer
 * discount and order info, and copies edits into the local SQLite store as they happen. Most
 * header setters compare the old and new values and raise OnChangeEvent, but only while
 * TrackChange is on. SubscribeTrackChangeEvent connects that event, and the CollectionChanged
 * events of the four collections, to the handlers in this class. OnChangeEventHandler and
 * OnModelCollectionChanged send each change, by source type, to a TicketsService save or delete
 * call. Before doing so they save the ticket header through SaveTicketLocally if it has not been
 * saved yet. The remaining methods build the printed ticket code, and take the tax code, tax
 * number and GCC location from the customer or from the POS card's bill type for the ticket Type.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.PageModels;
using PosSmartDevices.Services.SqlLiteServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SQLite;
using Newtonsoft.Json;

namespace PosSmartDevices.Models
{
    /// <summary>
    /// Mapped to the SQLite table Ticket. Members marked Ignore get no column, and members marked
    /// JsonIgnore are left out of JSON serialization.
    /// </summary>
    [Table("Ticket")]
    public class TicketModel : ModelBase, IModel
    {
        #region Master Model Properties

        /// <summary>
        /// Primary key of the local row. SaveTicketLocally assigns a new value when this is still
        /// empty, so a ticket made with the parameterless constructor gets a key on its first save.
        /// </summary>
        [PrimaryKey, Column("Guid")]
        public Guid Guid { get; set; }
        /// <summary>
        /// Sequence number used by ComposeTicketCode and GetNewSalesTicketCode. When it is null it
        /// prints as an empty string, which padding turns into "0000".
        /// </summary>
        public int? Number { get; set; }
        public string Code { get; set; }
        public Guid? ShiftGUID { get; set; }
        public Guid? GCCLocationGUID { get; set; }

        /// <summary>
        /// Backing value of CustomerGUID. Writing it directly skips change detection and
        /// notification.
        /// </summary>
        public Guid? customerGUID;
        public Guid? CustomerGUID
        {
            get { return customerGUID; }
            set
            {
                // Null and a value count as different, and the values are compared only when both
                // are set. So null to null, or the same Guid again, raises nothing.
                if (customerGUID.HasValue != value.HasValue || (customerGUID.HasValue && value.HasValue && customerGUID.Value != value.Value))
                {
                    Guid? oldValue = customerGUID;
                    customerGUID = value;
                    // This is the pattern of every tracked setter here: the event carries the old
                    // and new values and is raised only while TrackChange is on. Once subscribed,
                    // OnChangeEventHandler saves the ticket header.
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(CustomerGUID), oldValue, value);
                }
            }
        }
        private string note;
        public string Note
        {
            get { return note; }
            set
            {
                if (value != note)
                {
                    string oldValue = note;
                    note = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(Note), oldValue, value);
                }
            }
        }

        private int ticketType;
        /// <summary>
        /// Stored as an int. The TicketType constructor converts the enum into it, and GetBillType
        /// and ComposeTicketCode branch on this number.
        /// </summary>
        public int Type
        {
            get { return ticketType; }
            set
            {
                if (value != ticketType)
                {
                    int oldValue = ticketType;
                    ticketType = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(Type), oldValue, value);
                }
            }
        }

        private Guid salesmanGuid;
        public Guid SalesmanGUID
        {
            get { return salesmanGuid; }
            set
            {
                if (value != salesmanGuid)
                {
                    Guid oldValue = salesmanGuid;
                    salesmanGuid = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(SalesmanGUID), oldValue, value);
                }
            }
        }
        public Guid RelatedTo { get; set; }
        public Guid RelatedFrom { get; set; }

        public string RelatedFromInfo { get; set; }
        public TicketRelationType RelationType { get; set; }
        public Guid? SpecialOfferGUID { get; set; }
        private bool isPrinted;
        public bool bIsPrinted
        {
            get { return isPrinted; }
            set
            {
                if (value != isPrinted)
                {
                    bool oldValue = isPrinted;
                    isPrinted = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(bIsPrinted), oldValue, value);
                }
            }
        }
        public Guid? SpecialOfferSlideGUID { get; set; }
        /// <summary>
        /// Its numeric value becomes part of the code in ComposeTicketCode when the order form of
        /// the code is used.
        /// </summary>
        public OrderType OrderType { get; set; }
        public string DeviceID { get; set; }
        private double discValue;
        public double DiscValue
        {
            get { return discValue; }
            set
            {
                if (value != discValue)
                {
                    double oldValue = discValue;
                    discValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(DiscValue), oldValue, value);

                    // While the net is not rounded, each discount change is copied into
                    // DiscountValueBeforRounding. Once NetIsRounded is true the copy stays frozen.
                    // Example: setting 10, then NetIsRounded true, then 12 leaves 10 in the copy.
                    if (!NetIsRounded)
                        DiscountValueBeforRounding = value;
                }
                
            }
        }
        private double addedValue;
        public double AddedValue
        {
            get { return addedValue; }
            set
            {
                if (value != addedValue)
                {
                    double oldValue = addedValue;
                    addedValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(AddedValue), oldValue, value);

                    // Same snapshot rule as DiscValue, applied to AdditionValueBeforRounding.
                    if (!NetIsRounded)
                        AdditionValueBeforRounding = value;
                }
                    
            }
        }

        /// <summary>
        /// Both constructors start this at -1. MarkTicketAsDeleted sets it to the number of
        /// TicketState.Deleted.
        /// </summary>
        private int? ticketState;
        public int? State
        {
            get { return ticketState; }
            set
            {
                if (value != ticketState)
                {
                    int? oldValue = ticketState;
                    ticketState = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(State), oldValue, value);
                }
            }
        }
        private int? ticketPreviousState;
        public int? PreviousState
        {
            get { return ticketPreviousState; }
            set
            {
                if (value != ticketPreviousState)
                {
                    int? oldValue = ticketPreviousState;
                    ticketPreviousState = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(PreviousState), oldValue, value);
                }
            }
        }

        public DateTime OpenDate { get; set; }

        private bool isDiscountPercentage;
        public bool IsDiscountPercentage
        {
            get { return isDiscountPercentage; }
            set
            {
                if (value != isDiscountPercentage)
                {
                    bool oldValue = isDiscountPercentage;
                    isDiscountPercentage = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(IsDiscountPercentage), oldValue, value);

                    // Keeps IsDiscountPercentageBeforRounding in step only until NetIsRounded is
                    // set, matching the DiscValue snapshot.
                    if (!NetIsRounded)
                        IsDiscountPercentageBeforRounding = value;

                }
            }
        }
        private bool isAdditionPercentage;
        public bool IsAdditionPercentage
        {
            get { return isAdditionPercentage; }
            set
            {
                if (value != isAdditionPercentage)
                {
                    bool oldValue = isAdditionPercentage;
                    isAdditionPercentage = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(IsAdditionPercentage), oldValue, value);

                    // Keeps IsAdditionPercentageBeforRounding in step under the same NetIsRounded
                    // rule.
                    if (!NetIsRounded)
                        IsAdditionPercentageBeforRounding = value;
                }
            }
        }


        private double collectedValue;
        public double CollectedValue
        {
            get { return collectedValue; }
            set
            {
                if (value != collectedValue)
                {
                    double oldValue = collectedValue;
                    collectedValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(CollectedValue), oldValue, value);
                }
            }
        }
        private double laterValue;
        public double LaterValue
        {
            get { return laterValue; }
            set
            {
                if (value != laterValue)
                {
                    double oldValue = laterValue;
                    laterValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(LaterValue), oldValue, value);
                }
            }
        }

        private double total;
        public double Total
        {
            get { return total; }
            set
            {
                if (value != total)
                {
                    double oldValue = total;
                    total = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(Total), oldValue, value);
                }
            }
        }

        public DateTime? PaymentDate { get; set; }

        private double net;
        public double Net
        {
            get { return net; }
            set
            {
                if (value != net)
                {
                    double oldValue = net;
                    net = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(Net), oldValue, value);
                }

            }
        }

        private TaxType taxType;
        public TaxType TaxType
        {
            get { return taxType; }
            set
            {
                if (value != taxType)
                {
                    var oldValue = taxType;
                    taxType = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(TaxType), oldValue, value);
                }
            }
        }

        private bool isTaxCalculationBeforeDiscount;
        public bool IsTaxCalculationBeforeDiscount
        {
            get { return isTaxCalculationBeforeDiscount; }
            set
            {
                if (value != isTaxCalculationBeforeDiscount)
                {
                    bool oldValue = isTaxCalculationBeforeDiscount;
                    isTaxCalculationBeforeDiscount = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(IsTaxCalculationBeforeDiscount), oldValue, value);
                }
            }
        }

        private bool isTaxCalculationBeforeAddition;
        public bool IsTaxCalculationBeforeAddition
        {
            get { return isTaxCalculationBeforeAddition; }
            set
            {
                if (value != isTaxCalculationBeforeAddition)
                {
                    bool oldValue = isTaxCalculationBeforeAddition;
                    isTaxCalculationBeforeAddition = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(IsTaxCalculationBeforeAddition), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Computed from the items on every read and not kept in a field. Returns 0 when
        /// TicketItems is null, and also for an empty list.
        /// </summary>
        public double TaxTotal
        {
            get
            {
                return TicketItems?.Sum(t => t.Tax) ?? 0;
            }
        }
        #endregion

        /// <summary>
        /// Display text kept only in memory; Ignore gives it no column.
        /// </summary>
        [Ignore]
        public string CustomerName { get; set; }

        [Ignore]
        public string SalesmanName { get; set; }

        [Ignore]
        public string StationName { get; set; }

        /// <summary>
        /// Both constructors set this to 0. JsonIgnore keeps it out of serialized tickets.
        /// </summary>
        [JsonIgnore]
        public int TransferState { get; set; }

        public bool IsCameFromOpenTickets { get; set; }

        [Ignore, JsonIgnore]
        public bool IsHasItemWithUnKnownMaterial { get; set; }

        [Ignore, JsonIgnore]
        public bool IsHasDifferentTaxType { get; set; }

        /// <summary>
        /// When true, ComposeTicketCode uses the POS card and shift form of the code even if an
        /// OrderType is set.
        /// </summary>
        [Ignore]
        public bool IsClosingOut { get; set; }

        /// <summary>
        /// Makes SaveTicketLocally write the header even when there are no items.
        /// MarkTicketAsDeleted sets it only for the length of its state change.
        /// </summary>
        [Ignore, JsonIgnore]
        public bool shouldSaveUpdate { get; set; }

        #region Overriden Method

        /// <summary>
        /// Builds Code in one of two forms. The first is POS card code + shift code + bill-type
        /// code + number. The second is bill-type code + order type number + number.
        /// </summary>
        public void ComposeTicketCode()
        {
            // The order form is used only when OrderType differs from its default value and the
            // ticket is not closing out. Otherwise the bill-type code is looked up with 0 in place
            // of the order number.
            bool posCardIdNeeded = OrderType != default(OrderType) && !IsClosingOut;
            int posCardId = posCardIdNeeded ? (int)OrderType : 0;

            string prefix = (BillTypesExtensions.GetBillTypeCode(Type, posCardId)).ToString();
            // PadLeft only adds zeros and never trims, so numbers above 9999 make the code longer.
            // Number 5 gives "0005".
            string number = Number.ToString().PadLeft(4, '0');
            if (!posCardIdNeeded)
            {
                // Example: POS card code "7", shift code "12", bill-type code P and Number 5 give
                // "007" + "0012" + P + "0005". Both codes come from the in-memory repository, so a
                // current POS card and shift must be set there.
                string posCardNumber = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Code.PadLeft(3, '0');
                string shiftNumber = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.Code.PadLeft(4, '0');
                Code = posCardNumber + shiftNumber + prefix + number;
            }
            else
            {
                // Example: an OrderType whose number is 2 and Number 37 give P + "2" + "0037",
                // with no POS card or shift part.
                string ticketOrderPrefix = ((int)OrderType).ToString();
                Code = prefix + ticketOrderPrefix + number;
            }
        }
        /// <summary>
        /// Returns the POS card and shift form of code as a Sales ticket would have it, whatever
        /// this ticket's Type or OrderType. Code itself is not changed.
        /// </summary>
        public string GetNewSalesTicketCode()
        {
            string prefix = (BillTypesExtensions.GetBillTypeCode((int)TicketType.Sales, 0)).ToString();
            string number = Number.ToString().PadLeft(4, '0');
            string posCardNumber = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Code.PadLeft(3, '0');
            string shiftNumber = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.Code.PadLeft(4, '0');
            return posCardNumber + shiftNumber + prefix + number;
        }
        public bool IsBillTypeMatchWith(BillType billType)
        {
            // Checks run in this order. A null bill type, or a difference in either of the two
            // tax-order flags, fails even when the GCC tax system is on. With GCC tax enabled on
            // the current POS card, TaxType is not compared; otherwise it must also be equal.
            if (billType == null || billType.IsTaxCalculationBeforeDiscount != IsTaxCalculationBeforeDiscount || billType.IsTaxCalculationBeforeAddition != IsTaxCalculationBeforeAddition)
                return false;
            else if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsGCCTaxSystemEnable)
                return true;
            else if (billType.TaxType != TaxType)
                return false;
            return true;
        }
        /// <summary>
        /// Returns true at the first item whose Material is set and has a nonzero TaxRatio. Items
        /// without a Material are skipped, and an empty list gives false.
        /// </summary>
        public bool IsMaterialsOfTicketHasTax()
        {
            foreach (var item in (TicketItems))
            {
                if (item.Material != null && item.Material.TaxRatio != 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Rounding 

        /// <summary>
        /// While this is false, the discount and addition setters keep the BeforRounding values
        /// below in step. Setting it to true freezes them.
        /// </summary>
        public bool NetIsRounded { get; set; }
        public bool IsDiscountPercentageBeforRounding { get; set; }
        public bool IsAdditionPercentageBeforRounding { get; set; }
        public double DiscountValueBeforRounding { get; set; }
        public double AdditionValueBeforRounding { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Both constructors create these four collections. SubscribeTrackChangeEvent hooks the
        /// CollectionChanged events of whichever instances are present when it runs, so a
        /// collection assigned later is not watched.
        /// </summary>
        public ObservableCollection<TicketItemModel> TicketItems;
        public ObservableCollection<CurrencyPaymentMethodModel> CurrencyPaymentMethods;
        public ObservableCollection<BankCardPaymentMethodModel> BankCardPaymentMethods;
        public ObservableCollection<POSSDTicketReturnCoupon> ReturnCouponPaymentMethods;

        private TicketCustomerDiscount _customerDiscount;
        /// <summary>
        /// Subscribing attaches OnChangeEventHandler to this object's own OnChangeEvent and turns
        /// its TrackChange on. Its edits are then stored through SaveTicketCustomerDiscountLocally.
        /// </summary>
        [Ignore]
        public TicketCustomerDiscount CustomerDiscount
        {
            get { return _customerDiscount; }
            set
            {
                if (value != _customerDiscount)
                {
                    TicketCustomerDiscount oldValue = _customerDiscount;
                    _customerDiscount = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(CustomerDiscount), oldValue, value);
                }
            }
        }

        /// <summary>
        /// SaveModelLocally sets these two when a non-receipt return coupon payment is added. Type
        /// 1 fills ReturnCard and any other type fills ReturnCoupon.
        /// </summary>
        public POSSDReturnCoupon ReturnCoupon;

        public POSSDReturnCoupon ReturnCard;

        private POSSDTicketOrderInfo orderInfo;

        /// <summary>
        /// Replacing this whole object is sent to the order-info save with both old and new values,
        /// not to the ticket header save.
        /// </summary>
        [Ignore]
        public POSSDTicketOrderInfo OrderInfo
        {
            get { return orderInfo; }
            set
            {
                if (value != orderInfo)
                {
                    POSSDTicketOrderInfo oldValue = orderInfo;
                    orderInfo = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(OrderInfo), oldValue, value);
                }
            }
        }

        /// <summary>
        /// Leaves Guid, Type, the dates and the tax settings at their defaults, and does not read
        /// the in-memory repository. State starts at -1, and OrderInfo and CustomerDiscount start
        /// as empty objects.
        /// </summary>
        public TicketModel()
        {
            State = -1;
            OrderType = OrderType.None;
            TicketItems = new ObservableCollection<TicketItemModel>();
            CurrencyPaymentMethods = new ObservableCollection<CurrencyPaymentMethodModel>();
            BankCardPaymentMethods = new ObservableCollection<BankCardPaymentMethodModel>();
            ReturnCouponPaymentMethods = new ObservableCollection<POSSDTicketReturnCoupon>();
            OrderInfo = new POSSDTicketOrderInfo();

            CustomerDiscount = new TicketCustomerDiscount();

            IsCameFromOpenTickets = false;
            TransferState = 0;
        }
        /// <summary>
        /// Starts a new ticket with a new Guid, open and payment dates set to now, and both
        /// percentage flags on. Tax type and the two tax-order flags are copied from the current
        /// sales bill type whatever ticketType is given, so that bill type must be loaded in the
        /// in-memory repository.
        /// </summary>
        public TicketModel(TicketType ticketType)
        {
            TicketItems = new ObservableCollection<TicketItemModel>();
            CurrencyPaymentMethods = new ObservableCollection<CurrencyPaymentMethodModel>();
            BankCardPaymentMethods = new ObservableCollection<BankCardPaymentMethodModel>();
            ReturnCouponPaymentMethods = new ObservableCollection<POSSDTicketReturnCoupon>();
            OrderInfo = new POSSDTicketOrderInfo();
            CustomerDiscount = new TicketCustomerDiscount();
            // NetIsRounded is still false at this point, so these setters also set both
            // BeforRounding flags to true.
            IsDiscountPercentage = true;
            IsAdditionPercentage = true;
            NetIsRounded = false;

            Type = Convert.ToInt32(ticketType);
            State = -1;
            OpenDate = DateTime.Now;
            PaymentDate = DateTime.Now;
            Note = string.Empty;
            IsCameFromOpenTickets = false;
            Guid = Guid.NewGuid();
            SpecialOfferGUID = Guid.Empty;
            OrderType = OrderType.None;
            TaxType = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesBillType.TaxType;
            IsTaxCalculationBeforeAddition = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesBillType.IsTaxCalculationBeforeAddition;
            IsTaxCalculationBeforeDiscount = InMemoryDataRepository.GetInMemoryDataRepository().CurrentSalesBillType.IsTaxCalculationBeforeDiscount;
            TransferState = 0;
        }
        private void OnChangeEventHandler(OnChangeEventArgument e)
        {
            // TicketModel derives from ModelBase, so the specific type checks must come before the
            // generic ModelBase branch. Otherwise ticket changes would fall into the generic save.
            if (e.Source is TicketModel)
            {
                // A replaced OrderInfo is saved with its old and new objects. Any other ticket
                // field triggers a full header save, which still needs items or shouldSaveUpdate
                // to write anything.
                if (e.FieldName.CompareTo(nameof(OrderInfo)) == 0)
                {
                    SaveOrderInfoLocallyAsync((TicketModel)e.Source, (POSSDTicketOrderInfo)e.NewValue, (POSSDTicketOrderInfo)e.OldValue, ChangeAction.Modified);
                }
                else
                {
                    SaveTicketLocally();
                }
            }
            else if (e.Source is TicketItemModel)
            {
                // A change to the serial number list passes both lists to the service. Any other
                // item field saves the item again, with its number and links refreshed.
                if (e.FieldName.CompareTo(nameof(TicketItemModel.SerialNumbers)) == 0)
                {
                    SaveTicketItemSerialNumberLocally((TicketItemModel)e.Source, (List<SerialNumberModel>)e.NewValue, (List<SerialNumberModel>)e.OldValue, ChangeAction.Modified);
                }
                else
                    SaveTicketItemLocally((TicketItemModel)e.Source, ChangeAction.Modified);

            }
            else if (e.Source is TicketCustomerDiscount)
            {
                SaveTicketCustomerDiscountLocally((TicketCustomerDiscount)e.Source);
            }
            else if (e.Source is ModelBase)
            {
                // Any other ModelBase source is handled by SaveModelLocally with the event's
                // NewValue and the Modified action.
                SaveModelLocally(e.NewValue, ChangeAction.Modified);
            }

        }

        private void SaveOrderInfoLocallyAsync(TicketModel source, POSSDTicketOrderInfo newValue, POSSDTicketOrderInfo oldValue, ChangeAction action)
        {
            SqlLiteDataRepository.TicketsService.SaveMemroyTicketOrderInfoAsync(newValue, oldValue, action);
        }

        public void SubscribeTrackChangeEvent(bool subScribe)
        {

            // SubScripeToEvents makes repeat calls harmless: subscribing twice or unsubscribing
            // twice does nothing, so handlers are never attached more than once.
            if (subScribe && !SubScripeToEvents)
            {
                OnChangeEvent += new OnChangeEventHandler(OnChangeEventHandler);
                if (TicketItems != null)
                    TicketItems.CollectionChanged += OnModelCollectionChanged;
                if (CurrencyPaymentMethods != null)
                    CurrencyPaymentMethods.CollectionChanged += OnModelCollectionChanged;
                if (BankCardPaymentMethods != null)
                    BankCardPaymentMethods.CollectionChanged += OnModelCollectionChanged;
                if (ReturnCouponPaymentMethods != null)
                    ReturnCouponPaymentMethods.CollectionChanged += OnModelCollectionChanged;
                if (CustomerDiscount != null)
                {
                    CustomerDiscount.OnChangeEvent += new OnChangeEventHandler(OnChangeEventHandler);
                    CustomerDiscount.TrackChange = subScribe;
                }
                SubScripeToEvents = true;
            }
            else if (!subScribe && SubScripeToEvents)
            {
                // Removing a newly created delegate works because delegates with the same target
                // and method compare as equal.
                OnChangeEvent -= new OnChangeEventHandler(OnChangeEventHandler);
                if (TicketItems != null)
                    TicketItems.CollectionChanged -= OnModelCollectionChanged;
                if (CurrencyPaymentMethods != null)
                    CurrencyPaymentMethods.CollectionChanged -= OnModelCollectionChanged;
                if (BankCardPaymentMethods != null)
                    BankCardPaymentMethods.CollectionChanged -= OnModelCollectionChanged;
                if (ReturnCouponPaymentMethods != null)
                    ReturnCouponPaymentMethods.CollectionChanged -= OnModelCollectionChanged;
                // Only the unsubscribe branch turns TrackChange off on ReturnCoupon, ReturnCard
                // and OrderInfo. Subscribing leaves their TrackChange as it was.
                if (ReturnCoupon != null)
                    ReturnCoupon.TrackChange = subScribe;
                if (ReturnCard != null)
                    ReturnCard.TrackChange = subScribe;
                if (OrderInfo != null)
                    OrderInfo.TrackChange = subScribe;
                if (CustomerDiscount != null)
                {
                    CustomerDiscount.OnChangeEvent -= new OnChangeEventHandler(OnChangeEventHandler);
                    CustomerDiscount.TrackChange = subScribe;
                }
                SubScripeToEvents = false;
            }
        }
        /// <summary>
        /// Reset deletes all stored ticket items for this ticket only when the item collection
        /// raised it. Replace and Move are ignored.
        /// </summary>
        void OnModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    if (sender == TicketItems)
                        DeleteTicketItemsLocally();
                    break;
                // Each added item is reduced to a ModelBase. A TicketItemViewModel contributes its
                // wrapped TicketItemModel, and anything not derived from ModelBase is skipped. The
                // item then gets tracking and this ticket's handler, so its later field edits
                // reach OnChangeEventHandler.
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                        foreach (var newItem in e.NewItems)
                        {
                            dynamic ticketItem = null;
                            if (newItem is TicketItemModel)
                                ticketItem = (TicketItemModel)newItem;
                            else if (newItem is TicketItemViewModel)
                                ticketItem = ((TicketItemViewModel)newItem).TicketItemModel;
                            else if (newItem is ModelBase)
                                ticketItem = newItem;
                            else if (!(newItem is ModelBase))
                                ticketItem = null;

                            if (ticketItem != null)
                            {
                                ((ModelBase)ticketItem).TrackChange = true;
                                ((ModelBase)ticketItem).OnChangeEvent += OnChangeEventHandler;
                                // The collection action is converted to ChangeAction by its
                                // underlying number. This relies on ChangeAction using the same
                                // numbers as NotifyCollectionChangedAction for Add and Remove.
                                SaveModelLocally(ticketItem, (ChangeAction)System.Enum.ToObject(typeof(ChangeAction), e.Action));
                            }
                        }
                    break;
                // Removal undoes the Add wiring, turning tracking off and detaching the handler
                // before the removal is saved. A removed item therefore no longer writes its own
                // edits.
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                        foreach (var oldItem in e.OldItems)
                        {
                            dynamic ticketItem = null;
                            if (oldItem is TicketItemModel)
                                ticketItem = (TicketItemModel)oldItem;
                            else if (oldItem is TicketItemViewModel)
                                ticketItem = ((TicketItemViewModel)oldItem).TicketItemModel;
                            else if (oldItem is ModelBase)
                                ticketItem = oldItem;
                            else if (!(oldItem is ModelBase))
                                ticketItem = null;

                            if (ticketItem != null)
                            {
                                ((ModelBase)ticketItem).TrackChange = false;
                                ((ModelBase)ticketItem).OnChangeEvent -= OnChangeEventHandler;
                                SaveModelLocally(ticketItem, (ChangeAction)System.Enum.ToObject(typeof(ChangeAction), e.Action));
                            }

                        }
                    break;
            }
        }
        /// <summary>
        /// Numbers the item by its 1-based position. If the item is not in TicketItems, IndexOf
        /// gives -1, the number becomes 0, and InitTicketItemModel falls back to the item count.
        /// </summary>
        private void SaveTicketItemLocally(TicketItemModel item, ChangeAction action)
        {
            if (!IsInitialStateSaved)
                SaveTicketLocally();
            InitTicketItemModel(item, TicketItems.IndexOf(item) + 1);
            SqlLiteDataRepository.TicketsService.SaveMemroyTicketItem(item, action);
        }

        /// <summary>
        /// Writes every current item with the Add action, without renumbering. Does nothing for a
        /// null or empty list.
        /// </summary>
        public void SaveMemroyTicketItems()
        {
            if (TicketItems != null && TicketItems.Count > 0)
            {
                foreach (TicketItemModel ticketItem in TicketItems)
                {
                    SqlLiteDataRepository.TicketsService.SaveMemroyTicketItem(ticketItem, ChangeAction.Add);
                }
            }
        }

        private void SaveModelLocally(dynamic model, ChangeAction action)
        {
            // The header is written first if it has not been saved yet. From a collection Add, the
            // new item is already in the list, so the item count is above zero and
            // SaveTicketLocally does write.
            if (!IsInitialStateSaved)
                SaveTicketLocally();

            if (model is TicketItemModel)
            {
                // Removed items are passed on as they are, without renumbering or relinking.
                if (action != ChangeAction.Remove)
                    InitTicketItemModel(model);
                SqlLiteDataRepository.TicketsService.SaveMemroyTicketItem(model, action);
                return;
            }

            if (action != ChangeAction.Remove)
                InitModel(model);
            if (model is POSSDTicketReturnCoupon)
            {
                POSSDTicketReturnCoupon returnCoupon = (POSSDTicketReturnCoupon)model;
                // Receipt coupons are only saved. For a non-receipt coupon being added, a
                // POSSDReturnCoupon record is built and saved first, its GUID is copied onto the
                // payment row, and then the row is saved.
                if (!returnCoupon.IsReceipt)
                {
                    if (action == ChangeAction.Add)
                    {
                        // Type 1 selects the return card settings and sets ReturnCard. Any other
                        // type uses the coupon settings and sets ReturnCoupon.
                        bool isCard = returnCoupon.Type == 1;
                        POSSDReturnCoupon mReturnCoupon = InitReturnCoupon(returnCoupon, isCard);
                        returnCoupon.ReturnCouponGUID = mReturnCoupon.GUID;
                        SqlLiteDataRepository.TicketsService.SaveMemroyModel(mReturnCoupon, action);
                        if (returnCoupon.Type == 1)
                            ReturnCard = mReturnCoupon;
                        else
                            ReturnCoupon = mReturnCoupon;
                    }
                    SqlLiteDataRepository.TicketsService.SaveMemroyModel(model, action);
                }
                else
                {
                    SqlLiteDataRepository.TicketsService.SaveMemroyModel(model, action);
                }
            }
            else
                SqlLiteDataRepository.TicketsService.SaveMemroyModel(model, action);
        }

        /// <summary>
        /// Turns tracking and subscriptions on just long enough for the State setter to raise
        /// OnChangeEvent, which reaches SaveTicketLocally. shouldSaveUpdate makes that save happen
        /// even when there are no items. Afterwards tracking, subscriptions and the flag are all
        /// off, whatever they were before. If State is already Deleted, the setter raises nothing
        /// and nothing is saved.
        /// </summary>
        public void MarkTicketAsDeleted()
        {
            TrackChange = true;
            SubscribeTrackChangeEvent(true);
            shouldSaveUpdate = true;
            State = Convert.ToInt32(TicketState.Deleted);
            TrackChange = false;
            SubscribeTrackChangeEvent(false);
            shouldSaveUpdate = false;
        }
        /// <summary>
        /// Runs on a Reset of TicketItems, as raised by Clear, and has the service delete every
        /// stored item of this ticket.
        /// </summary>
        private void DeleteTicketItemsLocally()
        {
            SqlLiteDataRepository.TicketsService.DeleteMemroyTicketItems(this);
        }

        void SaveTicketItemSerialNumberLocally(TicketItemModel model, List<SerialNumberModel> newList, List<SerialNumberModel> oldList, ChangeAction action)
        {
            SqlLiteDataRepository.TicketsService.SaveMemroyTicketItemSerialNumber(newList, oldList, action);
        }
        void SaveTicketCustomerDiscountLocally(TicketCustomerDiscount model)
        {
            SqlLiteDataRepository.TicketsService.SaveTicketCustomerDiscountLocally(model);
        }

        public void SaveTicketLocally()
        {
            if (Guid == default(Guid))
                Guid = Guid.NewGuid();

            // An empty ticket is not written unless shouldSaveUpdate is set, and
            // IsInitialStateSaved then stays false. The next item or model save tries the header
            // again.
            if ((TicketItems != null && TicketItems.Count > 0) || shouldSaveUpdate)
            {
                SqlLiteDataRepository.TicketsService.SaveMemroyTicket(this);
                if (!IsInitialStateSaved)
                    IsInitialStateSaved = true;
            }
        }

        /// <summary>
        /// Renumbers items by list position, starting at 1; does nothing for a null or empty
        /// argument.
        /// </summary>
        private void InitTicketItemModel(ObservableCollection<TicketItemModel> items)
        {
            if (items != null && items.Count > 0)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    TicketItemModel item = TicketItems[i];
                    InitTicketItemModel(item, i + 1);
                }
            }
        }

        /// <summary>
        /// With number 0 the item takes TicketItems.Count, which equals the 1-based position of an
        /// item just appended; a third item gets 3. The method also copies Material.GUID into
        /// MatGUID, so Material must be set, and links the item and its serial numbers to this
        /// ticket.
        /// </summary>
        private void InitTicketItemModel(TicketItemModel item = null, int number = 0)
        {
            if (item != null)
            {
                if (item.Guid == default(Guid))
                    item.Guid = Guid.NewGuid();
                item.Number = number == 0 ? TicketItems.Count : number;
                item.MatGUID = item.Material.GUID;
                item.TicketGUID = Guid;
                if (item.SerialNumbers != null && item.SerialNumbers.Count > 0)
                {
                    UpdateTicketItemSerialNumbers(item.SerialNumbers, item.Guid);
                }
            }
        }

        /// <summary>
        /// A customer, when one is found, takes precedence even if its GCCLocationGUID is null.
        /// Only when there is no customer does the POS card's bill type decide.
        /// </summary>
        public Guid? GetGCCLocation(PosCard posCard)
        {
            Guid? gCCLocationGUID = null;
            Customer customer = GetCustomer();
            if (customer != null)
                gCCLocationGUID = customer.GCCLocationGUID;
            else
                gCCLocationGUID = GetGCCLocationBasedOnBillType(posCard);
            return gCCLocationGUID;
        }

        /// <summary>
        /// Same customer-first rule as GetGCCLocation, reading TaxCodeCode from the customer or the
        /// bill type.
        /// </summary>
        public string GetTaxCode(PosCard posCard)
        {
            string TaxCodeCode = null;
            Customer customer = GetCustomer();
            if (customer != null)
                TaxCodeCode = customer.TaxCodeCode;
            else
                TaxCodeCode = GetTaxCodeBasedOnBillType(posCard);
            return TaxCodeCode;
        }

        /// <summary>
        /// Same customer-first rule as GetGCCLocation, reading TaxNumber from the customer or the
        /// bill type.
        /// </summary>
        public string GetTaxNumber(PosCard posCard)
        {
            string taxNumber = null;
            Customer customer = GetCustomer();
            if (customer != null)
                taxNumber = customer.TaxNumber;
            else
                taxNumber = GetTaxNoBasedOnBillType(posCard);
            return taxNumber;
        }

        /// <summary>
        /// Returns null when CustomerGUID is null or empty. Otherwise the customer, with its tax
        /// code, is read through the customers service, and callers treat a null result as no
        /// customer.
        /// </summary>
        public Customer GetCustomer()
        {
            Customer mCustomer = null;
            if (CustomerGUID.HasValue && !CustomerGUID.IsNullOrEmpty() && CustomerGUID.HasValue)
                mCustomer = SqlLiteDataRepository.CustomersService.GetCustomerWithTaxCode(CustomerGUID.Value);
            return mCustomer;
        }

        /// <summary>
        /// Returns null for a null POS card, or when the card has no bill type set for this ticket
        /// Type.
        /// </summary>
        public Guid? GetGCCLocationBasedOnBillType(PosCard posCard)
        {
            Guid? gCCLocationGUID = null;
            BillType billType = null;
            if (posCard == null)
                return gCCLocationGUID;
            billType = GetBillType(posCard);
            if (billType != null)
                gCCLocationGUID = billType.GCCLocationGUID;

            return gCCLocationGUID;
        }

        /// <summary>
        /// Maps Sales, ReturnedSales, Purchases and ReturnedPurchases to the matching bill type
        /// GUID on the card. Any other Type, or a card with that GUID unset, gives null. The card
        /// is dereferenced, so callers check it for null first, as the BasedOnBillType methods do.
        /// </summary>
        public BillType GetBillType(PosCard posCard)
        {
            BillType billType = null;
            switch (Type)
            {
                case (int)TicketType.Sales:
                    if (posCard.SaleBillTypeGUID.HasValue)
                        billType = new BillType(posCard.SaleBillTypeGUID.Value);
                    break;
                case (int)TicketType.ReturnedSales:
                    if (posCard.SaleReturnBillTypeGUID.HasValue)
                        billType = new BillType(posCard.SaleReturnBillTypeGUID.Value);
                    break;
                case (int)TicketType.Purchases:
                    if (posCard.PurchaseBillTypeGUID.HasValue)
                        billType = new BillType(posCard.PurchaseBillTypeGUID.Value);
                    break;
                case (int)TicketType.ReturnedPurchases:
                    if (posCard.PurchaseReturnBillTypeGUID.HasValue)
                        billType = new BillType(posCard.PurchaseReturnBillTypeGUID.Value);
                    break;
            }
            return billType;
        }
        /// <summary>
        /// Returns null for a null card or a missing bill type; otherwise returns the bill type's
        /// TaxCodeCode.
        /// </summary>
        public string GetTaxCodeBasedOnBillType(PosCard posCard)
        {
            BillType billType = null;
            string TaxCodeCode = null;
            if (posCard == null)
                return TaxCodeCode;
            billType = GetBillType(posCard);
            if (billType != null)
                TaxCodeCode = billType.TaxCodeCode;
            return TaxCodeCode;
        }
        /// <summary>
        /// Returns null for a null card or a missing bill type; otherwise returns the bill type's
        /// TaxNumber.
        /// </summary>
        public string GetTaxNoBasedOnBillType(PosCard posCard)
        {
            string taxNumber = null;
            BillType billType = null;
            if (posCard == null)
                return taxNumber;
            billType = GetBillType(posCard);
            if (billType != null)
                taxNumber = billType.TaxNumber;
            return taxNumber;
        }
        /// <summary>
        /// Sets GCCLocationGUID through the customer-first rule, then fills the tax code of each
        /// item.
        /// </summary>
        public void SetTicketGCCInfo(PosCard posCard)
        {
            GCCLocationGUID = GetGCCLocation(posCard);
            if (TicketItems != null && TicketItems.Count > 0)
            {
                // Material records are fetched once for all item MatGUIDs. Each item takes its tax
                // code from its attached Material when that coding is positive, and otherwise from
                // the fetched record with the same GUID. If the fetch returns nothing, no tax code
                // changes.
                List<Guid?> materialGuids = TicketItems.Select(model => model.MatGUID).ToList();
                List<Material> materials = SqlLiteDataRepository.MaterialsService.GetMaterialsByGuid(materialGuids);
                if (materials != null && materials.Count > 0)
                {
                    foreach (var ticketItemModel in TicketItems)
                    {
                        if (ticketItemModel.Material != null && ticketItemModel.Material.TaxCoding > 0)
                            ticketItemModel.TaxCode = ticketItemModel.Material.TaxCoding;
                        else
                        {
                            Material mMaterial = materials.Where(matModel => matModel.GUID == ticketItemModel.MatGUID).FirstOrDefault();
                            if (mMaterial != null)
                                ticketItemModel.TaxCode = mMaterial.TaxCoding;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Points every serial number that has no ticket item GUID, or a different one, at this
        /// item. An empty item guid leaves the list untouched, and the Any check skips the loop
        /// when all already match.
        /// </summary>
        private void UpdateTicketItemSerialNumbers(List<SerialNumberModel> serialNumbers, Guid guid)
        {
            if (guid != Guid.Empty)
            {
                bool isNeedUpdate = serialNumbers.Any(s => s.TicketItemGUID.IsNullOrEmpty() || s.TicketItemGUID != guid);
                if (isNeedUpdate)
                {
                    var listToUpdate = serialNumbers.Where(s => s.TicketItemGUID.IsNullOrEmpty() || s.TicketItemGUID != guid);
                    foreach (var item in listToUpdate)
                    {
                        item.TicketItemGUID = guid;
                    }
                }
            }
        }

        /// <summary>
        /// Only currency and bank card payment rows and return coupon rows are linked to this
        /// ticket; other models pass through unchanged. When the ticket Guid is still empty, the
        /// model also gets a new GUID.
        /// </summary>
        private void InitModel(dynamic model)
        {
            if (model is CurrencyPaymentMethodModel || model is BankCardPaymentMethodModel || model is POSSDTicketReturnCoupon)
            {
                if (Guid == default(Guid))
                    model.GUID = Guid.NewGuid();
                model.TicketGUID = Guid;
            }
        }
        /// <summary>
        /// Builds the stored coupon from the payment row's Type and Amount, the ticket's customer,
        /// this ticket's current Code, and the station setting's GUID and ExpiryDays. The matching
        /// card or coupon settings must be loaded in the in-memory repository.
        /// </summary>
        private POSSDReturnCoupon InitReturnCoupon(POSSDTicketReturnCoupon model, bool isCard)
        {
            POSSDReturnCoupon returnCoupon = new POSSDReturnCoupon();

            StationReturnCouponSetting couponSetting = isCard ? InMemoryDataRepository.GetInMemoryDataRepository().ReturnCardSettings
                : InMemoryDataRepository.GetInMemoryDataRepository().ReturnCouponSettings;
            returnCoupon.CustomerGUID = CustomerGUID;
            returnCoupon.TransactionDate = DateTime.Now;
            returnCoupon.Code = this.Code;
            returnCoupon.Type = model.Type;
            returnCoupon.Amount = model.Amount;
            returnCoupon.ReturnSettingsGUID = couponSetting.GUID;
            returnCoupon.ExpiryDays = couponSetting.ExpiryDays;
            return returnCoupon;
        }
        #endregion
    }
}
