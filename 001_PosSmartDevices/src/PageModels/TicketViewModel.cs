/*
 * Presents one point-of-sale ticket (a sale, purchase, return or delivery/pickup order) to the UI
 * by wrapping a TicketModel and a bindable collection of TicketItemViewModel. Most scalar
 * properties forward to the model and raise change notifications for the texts that depend on
 * them, while money values such as subtotal, net, discount and addition are recomputed from the
 * items each time they are read. Setting a ticket discount or addition checks it against the item
 * sums, notifies the UI, may raise OnSpecialOffersCanceled, and then asks every item to recompute
 * its net. The item collection is mirrored into TicketModel.TicketItems, either wholesale in the
 * TicketItems setter or item by item in OnCollectionChanged once that handler is attached.
 * Intialize resets an instance to a fresh sales ticket, and Copy builds a second view model that
 * shares the same item collection.
 */
using Plugin.Toasts;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Interfaces;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.Resources;
using PosSmartDevices.SpecialOffers;
using PosSmartDevices.Utilities;
using SQLite;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.Collections.Specialized;
using System.IO;

namespace PosSmartDevices.PageModels
{
    public class TicketViewModel : ViewCellViewModel, IModel
    {
        /// <summary>
        /// Passed to every TicketItemViewModel the first constructor creates, and used by
        /// CheckSubTotalTicketDiscount to show its error toast on platforms other than Windows.
        /// </summary>
        public readonly Plugin.Toasts.IToastNotificator toastNotificator;
        /// <summary>
        /// Decides in CheckSubTotalTicketDiscount whether the warning is a toast or a dialog. Both
        /// readonly fields are assigned only in the constructors; the second constructor leaves
        /// them null when given null arguments.
        /// </summary>
        public readonly PosSmartDevices.Interfaces.IRuntimePlatformChecker runtimePlatformChecker;
        /// <summary>
        /// Fetches the manager again on every access rather than caching it in a field.
        /// </summary>
        private StationSpecialOfferManager _specialOfferManager =>
            StationSpecialOfferManager.GetStationSpecialOfferManager() ;
        /// <summary>
        /// Records whether OnCollectionChanged and the model's track-change events are currently
        /// attached, so SubScribeTrackChangeEvent attaches them only once and detaches them only
        /// when attached.
        /// </summary>
        bool SubScripeToEvents;
        #region Fileds

        /// <summary>
        /// Backing value for CollectionValue; unlike most ticket values, it is held here and not in
        /// TicketModel.
        /// </summary>
        private double _collectionValue;

        /// <summary>
        /// These two flags are written by their setters only to raise change notifications; the
        /// IsTicketDiscount and IsTicketAddition getters ignore them and read the model's values.
        /// </summary>
        private bool _isTicketDiscount;
        private bool _isTicketAddition;
        private bool _isCustomerChangeable = true;
        private bool _isSalesmanChangeable = true;
        private int _ticketSaleSwitchHeight;
        private bool _isPayTicket;
        /// <summary>
        /// Written only while TicketItems is non-null; the setter silently drops the value
        /// otherwise.
        /// </summary>
        private double _discountableValueAfterSaveTicket;

        /// <summary>
        /// Holds the last GetSubTotal result pushed in by CalculateSubTotal. SubTotal returns this
        /// stored value, whereas SubNet and Net recompute from the items on every read.
        /// </summary>
        private double _subTotal;
        private double _subNet;
        private double _net;
        private double exchangeSalesTicketNet;
        private string _cartText;
        private string _ticketExchangeText;
        private string _stateText;
        private string _salesmanName;
        private string _stationName;
        /// <summary>
        /// Always 0; CollectOrdersBeforDeliveryNetText formats it so such orders show a zero net.
        /// </summary>
        private double ZeroNet = 0; // SUP-13208
        private int _exchangeSaleReturnNumber;
        private double _totalDiscountFromReturnedSale;
        private double _returnsValueInExchange;
        /// <summary>
        /// Backing model. The TicketModel getter refreshes its Total from the items on every read.
        /// </summary>
        private TicketModel _ticketModel;
        private ObservableCollection<TicketItemViewModel> _ticketItems;
        #endregion
        #region Attributes
        /// <summary>
        /// The SQLite attributes make Guid the primary-key column named "Guid"; the value itself
        /// lives in TicketModel.
        /// </summary>
        [PrimaryKey, Column("Guid")]
        public Guid Guid { get { return TicketModel.Guid; } set { TicketModel.Guid = value; } }
        public int? Number { get { return TicketModel.Number; } set { TicketModel.Number = value; } }
        public string Code { get { return TicketModel.Code; } set { TicketModel.Code = value; } }
        public Guid? ShiftGuid { get { return TicketModel.ShiftGUID; } set { TicketModel.ShiftGUID = value; } }
        /// <summary>
        /// Setting a customer changes every customer-derived text, so each is notified before the
        /// ticket is handed to CustomerDiscRatioHandler.HandelCustomerDisc, which therefore sees
        /// the new GUID.
        /// </summary>
        public Guid? CustomerGuid
        {
            get { return TicketModel.CustomerGUID; }
            set
            {
                TicketModel.CustomerGUID = value;
                OnPropertyChanged(nameof(CustomerAddress));
                OnPropertyChanged(nameof(CustomerName));
                OnPropertyChanged(nameof(CustomerPhone));
                OnPropertyChanged(nameof(CustomerArea));
                OnPropertyChanged(nameof(CustomerNameAndPhone));
                OnPropertyChanged(nameof(IsCustomerChangeable));
                OnPropertyChanged(nameof(AddCustomerImageSource));
                CustomerDiscRatioHandler.HandelCustomerDisc(this);
                
            }
        }


        /// <summary>
        /// CartText, the switch heights and the exchange texts all depend on Type, so the setter
        /// refreshes them through UpdateCartTextValue.
        /// </summary>
        public int Type
        {
            get
            {
                return TicketModel.Type;
            }
            set
            {
                TicketModel.Type = value;
                UpdateCartTextValue();
            }
        }

        /// <summary>
        /// An order is always a sales ticket: any value other than None forces Type to Sales, whose
        /// setter already refreshes the cart texts. IsOrder is then notified and the cart texts are
        /// refreshed again because they also read OrderType.
        /// </summary>
        public OrderType OrderType
        {
            get
            {
                return TicketModel.OrderType;
            }
            set
            {
                TicketModel.OrderType = value;
                if (OrderType != OrderType.None)
                    Type = (int)TicketType.Sales;
                OnPropertyChanged(nameof(IsOrder));
                UpdateCartTextValue();
            }
        }

        public bool IsClosingOut
        {
            get
            {
                return TicketModel.IsClosingOut;
            }
            set
            {
                TicketModel.IsClosingOut = value;
            }
        }

        /// <summary>
        /// Notifies CollectionValueText as well, because that text depends on this value.
        /// </summary>
        public double CollectionValue
        {
            get
            {
                return _collectionValue;
            }
            set
            {
                SetProperty(ref _collectionValue, value);
                OnPropertyChanged(nameof(CollectionValueText));
            }
        }
        /// <summary>
        /// Example: a Pickup order with IsClosingOut set is not an order here, and IsSales then
        /// reports it as a sale.
        /// </summary>
        public bool IsOrder { get => Type == (int)TicketType.Sales && OrderType != OrderType.None && !IsClosingOut; }

        public Guid SalesmanGuid
        {
            get
            {
                return TicketModel.SalesmanGUID;
            }
            set
            {
                TicketModel.SalesmanGUID = value;
                OnPropertyChanged(nameof(SalesmanName));
                OnPropertyChanged(nameof(SalesmanNameText));
            }
        }

        public Guid RelatedFrom
        {
            get
            {
                return TicketModel.RelatedFrom;
            }
            set
            {
                TicketModel.RelatedFrom = value;
            }
        }

        public string RelatedFromInfo
        {
            get
            {
                return TicketModel.RelatedFromInfo;
            }
            set
            {
                TicketModel.RelatedFromInfo = value;
            }
        }

        public Guid RelatedTo
        {
            get
            {
                return TicketModel.RelatedTo;
            }
            set
            {
                TicketModel.RelatedTo = value;
            }
        }

        public TicketRelationType RelationType
        {
            get
            {
                return TicketModel.RelationType;
            }
            set
            {
                TicketModel.RelationType = value;
            }
        }

        public bool bIsPrinted { get { return TicketModel.bIsPrinted; } set { TicketModel.bIsPrinted = value; } }

        /// <summary>
        /// Acts only when the value actually changes, so assigning the same value twice does not
        /// subscribe the events twice.
        /// </summary>
        public bool TrackChanges
        {
            get
            {
                return TicketModel.TrackChange;
            }
            set
            {
                if (TicketModel.TrackChange != value)
                {
                    TicketModel.TrackChange = value;
                    SubScribeTrackChangeEvent(TicketModel.TrackChange);
                }
            }
        }

        /// <summary>
        /// The model stores the state as an int, so it is cast in both directions.
        /// </summary>
        public TransferTicketState TransferState
        {
            get
            {
                return (TransferTicketState)TicketModel.TransferState;
            }
            set
            {
                TicketModel.TransferState = (int)value;
            }
        }

     
        public string Note { get { return TicketModel.Note; } set { TicketModel.Note = value; } }

        /// <summary>
        /// Routed through SetDiscountValue so every assignment, including the ones in Intialize and
        /// Copy, goes through the range check.
        /// </summary>
        public double DiscValue
        {
            get
            {
                return TicketModel.DiscValue;
            }
            set
            {
                SetDiscountValue(value);
            }
        }
        /// <summary>
        /// Takes a ticket-level discount and keeps it in range. A fixed value must lie between 0
        /// and the sum of item Value minus item ValueToDiscount; a percentage must lie between 0
        /// and 100. Out-of-range input is stored as 0 rather than rejected. Example: items after
        /// their own discounts sum to 80, so a fixed 90 becomes 0 while a fixed 60 is kept. The
        /// method then refreshes the discount texts and makes every item recompute its net.
        /// </summary>
        public void SetDiscountValue(double value)
        {
            // This local shadows the _subTotal field and holds the post-item-discount sum, not
            // SubTotal.
            var _subTotal = GetSubTotalAfterDiscount();
            // decimal value validation
            if ((!TicketModel.IsDiscountPercentage && value <= _subTotal && value >= 0)
                || (TicketModel.IsDiscountPercentage && value <= 100 && value >= 0))
            {
                TicketModel.DiscValue = value;
                // Raised only for an accepted value. The argument tells listeners whether any
                // applied SGP offer item exists. The event starts with an empty handler, so Invoke
                // has a target even with no subscribers.
                OnSpecialOffersCanceled.Invoke(AnyTicketItemRelatedToSGPOffer());
            }
            else
            {
                TicketModel.DiscValue = 0.0;
            }

            // The setter only stores a flag for notification; the getter still derives the answer
            // from DiscValue.
            IsTicketDiscount = !TicketModel.DiscValue.IsEqual(0) ? true : false;
            OnPropertyChanged(nameof(NetText));

            OnPropertyChanged(nameof(IsCustomerDisc));
            OnPropertyChanged(nameof(DiscountText));
            OnPropertyChanged(nameof(DiscountLabel));
            OnPropertyChanged(nameof(IsTicketDiscount));

            OnPropertyChanged(nameof(IsSpecialOfferImageVisible));

            // Passing null means no item is skipped, so every item recomputes its net with the new
            // ticket discount.
            UpdateTicketItemsNet(null);
        }

        /// <summary>
        /// Checks materials before the customer, so a ticket failing both reports
        /// MaterialGCCTaxNotAssigned.
        /// </summary>
        public CanEditTicketResult CanEditTicket()
        {
            if (!CheckMaterialsGCCTax())
                return CanEditTicketResult.MaterialGCCTaxNotAssigned;
            else if (!CheckCustomerGCCTax())
                return CanEditTicketResult.CustomerGCCTaxLocationNotAssigned;
            else
                return CanEditTicketResult.Ok;

        }

        /// <summary>
        /// Passes when GCC tax is off or the ticket has no customer. Fails when a customer GUID is
        /// set but the customer cannot be loaded, or when the customer has no GCC location.
        /// </summary>
        bool CheckCustomerGCCTax()
        {
            //if InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable = false then the return will be true. accordingly no need to check around GCC tax with every material in the checked ticket  
            if (!InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                return true;

            if (this == null)
                return true;
            // there is no customer with the checked ticket 
            if (CustomerGuid.IsNullOrEmpty())
                return true;

            Customer customer = CustomersService.GetCustomer(CustomerGuid);
            if (customer == null)
                return false;
            else if (customer.GCCLocationGUID.IsNullOrEmpty())
                return false;
            else
                return true;
        }

        /// <summary>
        /// When the ticket carries a returned value, only items with a quantity to return are
        /// checked; otherwise every item is checked. Any checked item whose material TaxCoding
        /// equals GCCTaxCoding.None fails the ticket.
        /// </summary>
        bool CheckMaterialsGCCTax()
        {

            //if InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable = false then the return will be true. accordingly no need to check around GCC tax with every material in the checked ticket  
            if (!InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable)
                return true;

            if (this == null)
                return true;

            //if there is a returned value then check only items with qty to return
            if (ReturnedValue > 0)
            {
                if (TicketItems.Any(ti => ti.QtyToReturn > 0 && ti.Material.TaxCoding == (int)GCCTaxCoding.None))
                    return false;
            }
            else
            {
                if (TicketItems.Any(ti => ti.Material.TaxCoding == (int)GCCTaxCoding.None))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// True for return tickets tied to a sale by exchange or return, for sales tickets with any
        /// relation, for orders and for closing-out tickets; false for every other ticket.
        /// </summary>
        public bool CanOpenNewTicketExecute()
        {
            if (
                ((Type == (int)TicketType.ReturnedSales || Type == (int)TicketType.ReturnedPurchases) &&
                 (RelationType == TicketRelationType.ExchangeFromSale ||
                  RelationType == TicketRelationType.ReturnFromSale)) ||
                (Type == (int)TicketType.Sales && RelationType != TicketRelationType.None)
                || IsOrder
                || IsClosingOut)
                return true;
            return false;
        }

        /// <summary>
        /// Derived from the model's DiscValue, so it stays correct even when the backing flag is
        /// stale.
        /// </summary>
        public bool IsTicketDiscount
        {
            get
            {
                return TicketModel.DiscValue.IsEqual(0) ? false : true;
            }
            set
            {
                SetProperty(ref _isTicketDiscount, value);
            }
        }

        /// <summary>
        /// Derived from the model's AddedValue, in the same way as IsTicketDiscount.
        /// </summary>
        public bool IsTicketAddition
        {
            get
            {
                return TicketModel.AddedValue.IsEqual(0) ? false : true;
            }
            set
            {
                SetProperty(ref _isTicketAddition, value);
            }
        }

        /// <summary>
        /// Gives a 50-unit row only to a plain sales ticket (not an order) that is related to
        /// another ticket, and 0 otherwise. The setter's stored value is never read by the getter.
        /// </summary>
        public int TicketSaleSwitchHeight
        {
            get
            {
                return TicketModel.Type == (int)TicketType.Sales && TicketModel.OrderType == OrderType.None &&
                RelationType != TicketRelationType.None ? 50 : 0;
            }
            set
            {
                SetProperty(ref _ticketSaleSwitchHeight, value);
            }
        }

        /// <summary>
        /// Gives a 50-unit row only to a returned-sales ticket related by ExchangeFromSale or
        /// ReturnFromSale; IsExchangeFromSaleVisible is true exactly when this is nonzero.
        /// </summary>
        public int ExchangeFromSaleHeight
        {
            get => (TicketModel.Type == (int)TicketType.ReturnedSales &&
                    (RelationType == TicketRelationType.ExchangeFromSale ||
                    RelationType == TicketRelationType.ReturnFromSale)) ? 50 : 0;

        }

        public bool IsExchangeFromSaleVisible => ExchangeFromSaleHeight > 0;

        /// <summary>
        /// Manual edits go through SetAddedValue marked as not coming from rounding, so they may
        /// cancel special offers.
        /// </summary>
        public double AddedValue
        {
            get
            {
                return TicketModel.AddedValue;
            }
            set
            {
                SetAddedValue(value,false);
         
               
            }
        }

        /// <summary>
        /// Takes a ticket-level addition, using the sum of item Value plus item ValueToAdd as the
        /// base. A zero base forces the addition to 0. A positive base stores the value with no
        /// range check. A negative base leaves the stored addition unchanged. Example: with items
        /// worth 0 (an empty ticket), setting 10 stores 0. With items worth 50, 10 is stored and
        /// the offer-cancel event may fire. Every item's net is then recomputed.
        /// </summary>
        public void SetAddedValue(double value,bool IsAddedFromRounding=false)
        {

            var _subTotal = GetSubTotalAfterAddition();
            if (_subTotal.IsEqual(0))
            {
                TicketModel.AddedValue = 0.0;
            }
            // decimal value validation
             else if (_subTotal > 0)
            {
                TicketModel.AddedValue = value;
                OnPropertyChanged(nameof(NetText));
                // Additions produced by rounding skip the cancel event so that rounding the net
                // does not drop offers already applied. Otherwise the event argument is true when
                // a ticket-level offer is set or any applied SGP item exists.
                if(!IsAddedFromRounding)
                OnSpecialOffersCanceled.Invoke(!SpecialOfferGUID.IsNullOrEmpty() || AnyTicketItemRelatedToSGPOffer());
            }

            IsTicketAddition = TicketModel.AddedValue.IsEqual(0) ? false : true;
            OnPropertyChanged(nameof(AdditionText));
            OnPropertyChanged(nameof(AdditionLabel));

            OnPropertyChanged(nameof(IsTicketAddition));
            UpdateTicketItemsNet(null);
        }

        public int? PreviousState { get { return TicketModel.PreviousState; } set { TicketModel.PreviousState = value; } }

        /// <summary>
        /// Refreshes the driver texts and the combined state text, which are computed from State.
        /// </summary>
        public int? State
        {
            get
            {
                return TicketModel.State;
            }
            set
            {
                TicketModel.State = value;
                OnPropertyChanged(nameof(DriverNameText));
                OnPropertyChanged(nameof(DriverImageSource));
                OnPropertyChanged(nameof(OrderStateAndDriver));
            }
        }

        public DateTime OpenDate
        {
            get
            {
                return TicketModel.OpenDate;
            }
            set
            {
                TicketModel.OpenDate = value;
            }
        }

        /// <summary>
        /// Switching between value and percentage only relabels the field; DiscValue is not
        /// converted.
        /// </summary>
        public bool IsDiscountPercentage
        {
            get
            {
                return TicketModel.IsDiscountPercentage;
            }
            set
            {
                TicketModel.IsDiscountPercentage = value;
                OnPropertyChanged(nameof(ValueOrPercentageDiscount));
            }
        }

        /// <summary>
        /// As with discounts, switching the mode only relabels the field and leaves AddedValue
        /// unchanged.
        /// </summary>
        public bool IsAdditionPercentage
        {
            get
            {
                return TicketModel.IsAdditionPercentage;
            }
            set
            {
                TicketModel.IsAdditionPercentage = value;
                OnPropertyChanged(nameof(ValueOrPercentageAddition));

            }
        }

        public bool IsHasItemWithUnKnownMaterial
        {
            get
            {
                return TicketModel.IsHasItemWithUnKnownMaterial;
            }
            set { TicketModel.IsHasItemWithUnKnownMaterial = value; }
        }

        public bool IsCameFromOpenTickets
        {
            get
            {
                return TicketModel.IsCameFromOpenTickets;
            }
            set { TicketModel.IsCameFromOpenTickets = value; }
        }

        public bool IsOpenedTicket
        {
            get => IsCameFromOpenTickets;
        }

        public bool IsHasDifferentTaxType => TicketModel.IsHasDifferentTaxType;

        /// <summary>
        /// Evaluated on every read from the exchange transaction held in InMemoryDataRepository;
        /// see GetTaxExpireDays.
        /// </summary>
        public bool IsTaxReturned => GetTaxExpireDays();

        /// <summary>
        /// Also refreshes the add-customer icon, which switches to the disabled image when this is
        /// false.
        /// </summary>
        public bool IsCustomerChangeable
        {
            get { return _isCustomerChangeable; }
            set {
                SetProperty(ref _isCustomerChangeable, value);
                OnPropertyChanged(nameof(AddCustomerImageSource));
            }
        }

        // SUP-12559
        public bool IsCustomerChangeableInTransactionView => IsCustomerChangeable && !InMemoryDataRepository.CurrentPosCard.AllowCustomerDiscRatio;

        public bool IsSalesmanChangeable
        {
            get { return _isSalesmanChangeable; }
            set { SetProperty(ref _isSalesmanChangeable, value); }
        }

        /// <summary>
        /// Tells whether money is paid out rather than collected. A sale pays out when its net is
        /// negative. For an exchange sale the signed ExchangeSaleTicketNet is checked, because Net
        /// returns an absolute value there. Purchases and returned sales always pay out; every
        /// other type never does. The setter's stored value is ignored by the getter.
        /// </summary>
        public bool IsPayTicket
        {
            get
            {
                switch (Type)
                {
                    case (int)TicketType.Sales:
                        if (IsExchangeSaleTicket)
                            return ExchangeSaleTicketNet < 0;
                        else
                            return Net < 0;

                    case (int)TicketType.Purchases:
                    case (int)TicketType.ReturnedSales:
                        return true;

                    default:
                        return false;
                }
            }
            set { SetProperty(ref _isPayTicket, value); }
        }

        public double CollectedValue
        {
            get { return TicketModel.CollectedValue; }
            set { TicketModel.CollectedValue = value; }
        }

        public double LaterValue
        {
            get { return TicketModel.LaterValue; }
            set { TicketModel.LaterValue = value; }
        }


        /// <summary>
        /// Set without notification; IsSpecialOfferImageVisible is refreshed later by
        /// SetDiscountValue or UpdateValuesRelatedToTicketItemsChanges.
        /// </summary>
        public Guid? SpecialOfferGUID
        {
            get { return TicketModel.SpecialOfferGUID; }
            set
            {
                TicketModel.SpecialOfferGUID = value;
            }
        }

        /// <summary>
        /// These three offer values are plain properties of the view model and are not stored in
        /// TicketModel.
        /// </summary>
        public SpecialOfferType SpecialOfferType { get; set; }
        public bool IsOfferApplied { get; set; }
        public bool IsNotifyWhenSpecialOfferCloseToApplied { get; set; }

        public bool IsSpecialOfferImageVisible => !SpecialOfferGUID.IsNullOrEmpty() ;

        /// <summary>
        /// Starts with an empty lambda so SetDiscountValue and SetAddedValue can call Invoke
        /// directly.
        /// </summary>
        public event Action<bool> OnSpecialOffersCanceled  = a => { };

        /// <summary>
        /// These three totals are summed over the current items on every read.
        /// </summary>
        public double Total => GetTotalSales();
        public double ItemsDiscount => GetItemsDiscountValue();
        public double ItemsAddition => GetItemsAdditionsValue();

        /// <summary>
        /// Base for a fixed ticket discount after the ticket has been saved; the SubTotal setter
        /// refreshes it.
        /// </summary>
        public double DiscountableValueAfterSaveTicket
        {
            get => _discountableValueAfterSaveTicket;
            set
            {
                //if ticket modal is saved
                if (TicketItems != null)
                    _discountableValueAfterSaveTicket = value;
            }
        }

        /// <summary>
        /// Reacts only to a real change. It recomputes the discountable base. If the existing
        /// discount no longer fits (a fixed value above the base, or a percentage above 100), it
        /// warns first and then clears the discount. Example: a fixed discount of 50 and items
        /// removed until the base is 30 lead to the alert, then a DiscValue of 0.
        /// </summary>
        public double SubTotal
        {
            get
            {
                return _subTotal;
            }
            set
            {
                if (_subTotal.IsNotEqual(value))
                {
                    _subTotal = value;

                    DiscountableValueAfterSaveTicket = GetSubTotalAfterDiscount();


                    if ((!IsDiscountPercentage && DiscValue > 0 && DiscValue > DiscountableValueAfterSaveTicket)
                        || (IsDiscountPercentage && DiscValue > 100))
                    {
                        // Must run before DiscValue is zeroed, because the alert is shown only
                        // while DiscValue is still nonzero.
                        CheckSubTotalTicketDiscount();
                        // Goes through SetDiscountValue, so 0 is accepted and the offer-cancel
                        // event and item net updates also fire here.
                        DiscValue = 0;
                        IsTicketDiscount = false;
                    }

                    OnPropertyChanged(nameof(SubTotalText));
                }
            }
        }

        /// <summary>
        /// The getter ignores _subNet and always recomputes through GetNet.
        /// </summary>
        public double SubNet
        {
            get
            {
                return GetNet();
            }
            set
            {
                SetProperty(ref _subNet, value);
            }
        }

        /// <summary>
        /// Reading Net also writes TicketModel.Net, so bindings that read NetText keep the model's
        /// net current. An exchange sale stores the signed ExchangeSaleTicketNet in the model but
        /// returns its absolute value; any other ticket stores and returns GetNet unchanged.
        /// </summary>
        public double Net
        {
            get
            {
                var net = 0.0;

                if (IsExchangeSaleTicket)
                {
                    TicketModel.Net = ExchangeSaleTicketNet;
                    net = Math.Abs(ExchangeSaleTicketNet);
                }
                else
                    net = TicketModel.Net = GetNet();

                return net;
            }
            set
            {
                SetProperty(ref _net, value);
            }

        }

        //to avoid changing the system behaviour, SUP-12113
        public double NetWithDownPayment => GetNetWithOrderDownPayment();

        public string NetWithDownPaymentText => NetWithDownPayment.ToPrice();

        /// <summary>
        /// Serves as the discount base when a ticket-level special offer is set, and as the
        /// denominator of ReturnedTotalDiscount.
        /// </summary>
        public double PriceWithoutAdditionsAndTax =>
            TicketItems.Sum(t => t.NetPriceWithoutAdditions);

        /// <summary>
        /// Adds the down payment back onto the absolute net. Example: if GetNet gives 70 after a
        /// down payment of 30, the result is 100.
        /// </summary>
        public double NetWithOrderDownPayment =>
            NetValue + OrderDownPaymentValue;

        public string NetWithOrderDownPaymentText =>
            NetWithOrderDownPayment.ToPrice();

        public string OrderDownPaymentText =>
            OrderDownPaymentValue.ToPrice();

        public TaxType TaxType
        {
            get { return TicketModel.TaxType; }
            set { TicketModel.TaxType = value; }
        }

        public bool IsTaxCalculationBeforeDiscount
        {
            get { return TicketModel.IsTaxCalculationBeforeDiscount; }
            set { TicketModel.IsTaxCalculationBeforeDiscount = value; }
        }

        public bool IsTaxCalculationBeforeAddition
        {
            get { return TicketModel.IsTaxCalculationBeforeAddition; }
            set { TicketModel.IsTaxCalculationBeforeAddition = value; }
        }


        /// <summary>
        /// Signed net of an exchange sale, kept in the view model; Net, IsPayTicket and the model's
        /// net all read it.
        /// </summary>
        public double ExchangeSaleTicketNet
        {
            get { return exchangeSalesTicketNet; }
            set { SetProperty(ref exchangeSalesTicketNet, value); }
        }
        /// <summary>
        /// flag Ticket Net Already Rounded 
        /// </summary>
        public bool NetIsRounded
        {
            get { return TicketModel.NetIsRounded; }
            set { TicketModel.NetIsRounded = value; }
        }
        /// <summary>
        /// flag  keep the type of discount before rounding the Net 
        /// </summary>
        public bool IsDiscountPercentageBeforRounding
        {
            get { return TicketModel.IsDiscountPercentageBeforRounding; }
            set { TicketModel.IsDiscountPercentageBeforRounding = value; }
        }
        /// <summary>
        /// flag  keep the type of Addition before rounding the Net 
        /// </summary>
        public bool IsAdditionPercentageBeforRounding
        {
            get { return TicketModel.IsAdditionPercentageBeforRounding; }
            set { TicketModel.IsAdditionPercentageBeforRounding = value; }
        }
        /// <summary>
        /// the value of discount before rounding the Net 
        /// </summary>
        public double DiscountValueBeforRounding
        {
            get { return TicketModel.DiscountValueBeforRounding; }
            set { TicketModel.DiscountValueBeforRounding = value; }
        }
        /// <summary>
        /// the value of addition before rounding the Net 
        /// </summary>
        public double AdditionValueBeforRounding
        {
            get { return TicketModel.AdditionValueBeforRounding;}
            set { TicketModel.AdditionValueBeforRounding = value; }
        }


        /// <summary>
        /// this value will be used in pos card always price tax affected by the total discount (Check for customer disc -> Check for special offer disc (item) -> Check for ticket disc(item) -> check for ticket disc)
        /// </summary>

        public double TotalWithoutShareOfTotalDiscount => TicketItems.Sum(ti => ti.TaxState.ItemNetWithoutShareOfTotalDiscount) - OrderDownPaymentValue + OrderDeliveryFees;
        /// <summary>
        /// this value will be used in pos card always price tax affected by the total addition 
        /// </summary>

        public double TotalWithoutShareOfTotalAddition => TicketItems.Sum(ti => ti.TaxState.ItemNetWithoutShareOfTotalAddition) - OrderDownPaymentValue + OrderDeliveryFees;
        /// <summary>
        /// this value will be used in Pos card if IsTaxCalculationBeforeDiscount is true total value item Tax with discount
        /// </summary>

        public double TotalItemValueTaxWithDiscount => BillTypeData.IsTaxCalculationBeforeDiscount ? 1 : TicketItems.Sum(ti => ti.TaxState.ItemValueTaxWithDiscount);
        /// <summary>
        /// this value will be used in Pos card if IsTaxCalculationBeforeAddition is true total value item Tax with Addition 
        /// </summary>

        public double TotalItemValueTaxWithAddition => BillTypeData.IsTaxCalculationBeforeAddition ? 1 : TicketItems.Sum(ti => ti.TaxState.ItemValueTaxWithAddition);
        /// <summary>
        /// this value will be used in Pos card if IsTaxCalculationBeforeDiscount is true price total value item, name of AddedItemValueWithDisc in pos card side will be return ItemValueTaxWithAddition+the total value item
        /// that will be shown in ui as (item net - credit note value)
        /// </summary>

        public double TotalItemValueWithItemDiscount => TicketItems.Sum(ti => ti.ValueWithDiscount);
        /// <summary>
        /// this price total value item since taxCalculationBeforAddition is false in ui it will be shown as (item after additon) - credit note value (not include shar of disc)
        /// </summary>
        public double TotalItemValueWithItemAddition => TicketItems.Sum(ti => ti.ValueWithAddition);

        /// <summary>
        /// this addded field used to reflect these attrubutes on transactions print receipt without chnaging the current data that returned from the core because this attributes not used with pos smart devices 
        /// at all except on transactions print receipt
        /// </summary>

        public double ExchangeSaleNetWithoutTax { get; set; }
        /// <summary>
        /// Set from outside this class; SpendingAmountForSGPOffer uses its absolute value for
        /// exchange sales.
        /// </summary>
        public double ExchangeSaleNetWithoutTaxAndSGPDiscounts { get; set; }
        /// <summary>
        /// Set from outside this class; SpendingAmount uses its absolute value for exchange sales.
        /// </summary>
        public double ExchangeSaleNetWithoutTaxAndWithOutDiscount { get; set; }

        #endregion attributes

        #region WrapperProperties
        //SUP-11881 wrapper properties
        public string ValueOrPercentageDiscount => !TicketModel.IsDiscountPercentage ? AppResources.Value : AppResources.Percentage;
        /// <summary>
        /// Label counterpart of ValueOrPercentageDiscount for the addition field.
        /// </summary>
        public string ValueOrPercentageAddition => !TicketModel.IsAdditionPercentage ? AppResources.Value : AppResources.Percentage;

        /// <summary>
        /// A percentage addition applies to the sum of item Value plus item ValueToAdd. Example: a
        /// base of 200 at 5 percent gives 10; a fixed addition is returned as is.
        /// </summary>
        public double ValueToAdd => TicketModel.IsAdditionPercentage ? GetSubTotalAfterAddition() * AddedValue / 100 : AddedValue;

        /// <summary>
        /// Converts the ticket discount into money. Without a ticket-level offer, a percentage
        /// applies to the sum after item discounts. With an offer, it applies to the sum of
        /// NetPriceWithoutAdditions, less ReturnsValueInExchange on an exchange sale. Example: that
        /// sum is 150, returns are 50 and the discount is 10 percent, giving 10.
        /// </summary>
        public double ValueToDiscount
        {
            get
            {
                if (SpecialOfferGUID.IsNullOrEmpty())
                    return TicketModel.IsDiscountPercentage ? GetSubTotalAfterDiscount() * DiscValue / 100 : DiscValue;
                else
                {
                    double extToNetTax = IsExchangeSaleTicket ? ReturnsValueInExchange : 0;

                    double Nt = this.PriceWithoutAdditionsAndTax - extToNetTax;

                    var disc = TicketModel.IsDiscountPercentage ? Nt * DiscValue / 100 : DiscValue;
                    return disc;

                }
            }
        }

        /// <summary>
        /// Notifies itself because the model property is not observable here.
        /// </summary>
        public DateTime? PaymentDate
        {
            get
            {
                return TicketModel.PaymentDate;
            }
            set
            {
                TicketModel.PaymentDate = value;
                OnPropertyChanged(nameof(PaymentDate));

            }
        }
        /// <summary>
        /// Returns 0 when no item collection has been assigned yet.
        /// </summary>
        public int TicketItemsCount => TicketItems != null ? TicketItems.Count : 0;

        /// <summary>
        /// Picks the bill type that matches the ticket type. Sales and any other type fall through
        /// to the sales bill type.
        /// </summary>
        public BillType BillTypeData =>
            Type == (int)TicketType.ReturnedSales ? InMemoryDataRepository.CurrentSalesReturnBillType
            : (Type == (int)TicketType.Purchases ? InMemoryDataRepository.CurrentPurchasesBillType
            : (Type == (int)TicketType.ReturnedPurchases ? InMemoryDataRepository.CurrentPurchasesReturnBillType
            : InMemoryDataRepository.CurrentSalesBillType));
        // for SUP-12468 add IsExchangeSaleTicket true to get the Ticket Net
        public double SpendingAmount => IsExchangeSaleTicket ? Math.Abs(ExchangeSaleNetWithoutTaxAndWithOutDiscount) : (GetSubTotalWithouTax() + ValueToAdd);

        /// <summary>
        /// Adds the item discounts of SGP-linked items back onto the net without tax, so the result
        /// is the spend before those SGP discounts. An exchange sale uses the absolute externally
        /// set ExchangeSaleNetWithoutTaxAndSGPDiscounts instead.
        /// </summary>
        public double SpendingAmountForSGPOffer
        {
            get
            {
                var specialOfferTotalDiscount = 0.0;
                if (TicketSpecialOffer != null && TicketSpecialOffer.Count > 0)
                {
                    var specialOfferTicketItems = TicketSpecialOffer.Where(t => t.SpecialOfferType.Equals(SpecialOfferType.SGP)).ToList();
                    if (specialOfferTicketItems != null && specialOfferTicketItems.Count > 0)
                    {
                        foreach (var item in specialOfferTicketItems)
                        {

                            // Entries point at items by GUID; entries whose item is no longer on
                            // the ticket are skipped.
                            var ticketItem = TicketItems.FirstOrDefault(t => t.GUID == item.TicketItemGuid);
                            if (ticketItem != null)
                                specialOfferTotalDiscount += ticketItem.ValueToDiscount;
                        }
                    }
                }
                return IsExchangeSaleTicket ? Math.Abs(ExchangeSaleNetWithoutTaxAndSGPDiscounts) : (GetNetWithoutTax() + specialOfferTotalDiscount);
            }
        }
        /// <summary>
        /// Builds the type label plus ticket number. A closing-out ticket gets a second line with
        /// the pickup order number, which requires OrderInfo to be set. The setter's stored value
        /// is never read by the getter.
        /// </summary>
        public string CartText
        {
            get
            {
                return string.Format(TicketTypeText + " {0}", Number).ToLocalizedString() + (IsClosingOut ? Environment.NewLine + string.Format(AppResources.PickupOrderTextForClosingOut, OrderInfo.Number).ToLocalizedString() : "");
            }
            set
            {
                SetProperty(ref _cartText, value);
            }
        }

        /// <summary>
        /// The return side of an exchange shows the plain exchange label. The sale side shows the
        /// label with ExchangeSaleReturnNumber. Every other ticket shows nothing.
        /// </summary>
        public string TicketExchangeText
        {
            get
            {
                if (IsReturnTicketForExchangeFromSale || IsReturnTicketForGeneralExchange)
                    return AppResources.ForExchange;
                else if (IsSaleTicketForExchangeFromSale || IsSaleTicketForGeneralExchange)
                    return string.Format(AppResources.ForExchangeReturn + " {0}", ExchangeSaleReturnNumber).ToLocalizedString();
                else
                    return string.Empty;
            }
            set
            {
                SetProperty(ref _ticketExchangeText, value);
            }
        }

        public bool IsTicketExchangeTextVisible => (RelationType != TicketRelationType.None);

        /// <summary>
        /// Sum of item Value, not of the net.
        /// </summary>
        public string TotalText => GetTotal().ToPrice();

        public string TicketNumberText => Number.ToString().ToLocalizedString();

        /// <summary>
        /// Shows only the time for tickets opened today and the time plus date otherwise. The hh
        /// specifier is a 12-hour clock.
        /// </summary>
        public string OpenDateText => OpenDate.Date == DateTime.Today.Date ? string.Format("{0:hh:mm}",OpenDate).ToLocalizedString() : string.Format("{0:hh:mm    dd/MM/yyyy}", OpenDate).ToLocalizedString();

        /// <summary>
        /// Reads PaymentDate.Value, so it is meant for tickets that already have a payment date.
        /// Only the day of month and the time are shown.
        /// </summary>
        public string PaymentDateText => string.Format("{0:dd    hh:mm}", PaymentDate.Value).ToLocalizedString();

        /// <summary>
        /// Replaces the add-customer placeholder coming from CustomerName with the no-customer
        /// label.
        /// </summary>
        public string CustomerNameText => CustomerName == AppResources.AddCustomerLable ? AppResources.NoCustomer : CustomerName;

        public string CustomerAddress => GetCustomerAddress();

        /// <summary>
        /// Looks the phone up through CustomersService on every read.
        /// </summary>
        public string CustomerPhone => CustomerGuid.IsNullOrEmpty() ? string.Empty : CustomersService.GetCustomerPhone(CustomerGuid);

        /// <summary>
        /// Area comes from the order's address, not from the customer record; it is empty when
        /// there is no order information or no area.
        /// </summary>
        public string CustomerArea => OrderInfo != null && OrderInfo.CustomerAddress.Area != null ? OrderInfo.CustomerAddress.Area.LocalizedName : string.Empty;

        /// <summary>
        /// Uses the name stored on the model rather than the CustomerName property, so no service
        /// lookup happens here.
        /// </summary>
        public string CustomerNameAndPhone => TicketModel.CustomerName + "  " + CustomerPhone;

        public string CodeText => Code.ToLocalizedString();

        public string SubTotalText => SubTotal.ToPrice();

        /// <summary>
        /// Both the text and NetValue strip the sign that Net may carry.
        /// </summary>
        public string NetText => Math.Abs(Net).ToPrice();

        public double NetValue => Math.Abs(Net);

        public int OpenDateYear => OpenDate.Date.Year;

        public int OpenDateMonth => OpenDate.Date.Month;

        public string OpenOrderDateText => OpenDate.ToString("dd/MM    hh:mm").ToLocalizedString();

        public string NamedOpenDate => OpenDate.ToNamedDate();

        /// <summary>
        /// These order texts are empty when no order information is attached.
        /// </summary>
        public string EDDText => OrderInfo == null ? "" : OrderInfo.EDDText;
        public string ETDText => OrderInfo == null ? "" : OrderInfo.ETDText;

        /// <summary>
        /// Looks the driver's name up by the order's driver GUID on every read.
        /// </summary>
        public string DriverNameText => OrderInfo == null ? "" : DriversService.GetDriverName(OrderInfo.DriverGUID);


        /// <summary>
        /// Any value other than Delivery, None included, yields the pickup label.
        /// </summary>
        public string OrderTypeText => OrderType == OrderType.Delivery ? AppResources.Delivery : AppResources.Pickup;
        public string OrderText => OrderInfo == null ? "" : string.Format(OrderTypeText + "  {0}", OrderInfo.Number).ToLocalizedString();



        /// <summary>
        /// Only the in-delivery and waiting states have a label; every other state shows nothing.
        /// </summary>
        public string OrderStateText
        {
            get
            {
                return
                    State ==(int)TicketState.InDelivery ? AppResources.InDelivery :
                    State == (int)TicketState.Waiting ? AppResources.Waiting :
                   string.Empty;

            }
        }


        public string OrderStateAndDriver => GetOrderState();

        /// <summary>
        /// Returns fixed English keys rather than resources. State 6 is matched by number and reads
        /// "Assigned", matching GetOrderState's mapping of 6.
        /// </summary>
        public string StateText
        {
            get
            {
                return
                    State ==(int)TicketState.InDelivery ? "InDelivery" :
                    State == (int)TicketState.Waiting ? "Waiting" :
                    State == 6 ? "Assigned" :
                    string.Empty;
            }
            set => SetProperty(ref _stateText, value);
        }

        // SUP-12113 to show net to cassir by deducting amout of down payment
        public string OrderNetText
             => (OrderType == OrderType.Delivery && OrderInfo != null ? OrderInfo.CreditMethodText : string.Empty) + "  " + NetText;

        //SUP-14006
        public string CollectOrdersBeforDeliveryNetText =>
            (OrderType == OrderType.Delivery && OrderInfo != null && OrderInfo.PayType == (int)OrderPaymentMethods.CollectOrdersBeforDelivery)
            ? ZeroNet.ToPrice() : NetText;


        /// <summary>
        /// Delivery orders with order information get the credit method text as a prefix; the
        /// amount is the absolute net of NetWithDownPaymentText.
        /// </summary>
        public string OrderNetWithDownPaymentText
         => (OrderType == OrderType.Delivery && OrderInfo != null ? OrderInfo.CreditMethodText : string.Empty) + "  " + NetWithDownPaymentText;

        public string OrderNetWithOrderDownPaymentText
         => (OrderType == OrderType.Delivery && OrderInfo != null ? OrderInfo.CreditMethodText : string.Empty) + "  " + NetWithOrderDownPayment.ToPrice();

        /// <summary>
        /// Shown when a collection value exists, or for a collect-before-delivery order in state 0
        /// (which GetOrderState labels Delivered), where it can show a zero price; otherwise the
        /// text is empty.
        /// </summary>
        public string CollectionValueText => CollectionValue > 0 ||
                (OrderInfo != null
                    && OrderInfo.PayType == (int)OrderPaymentMethods.CollectOrdersBeforDelivery
                    && State == 0) ? CollectionValue.ToPrice() : "";

        /// <summary>
        /// The driver icon is enabled only once the order has a driver GUID.
        /// </summary>
        public ImageSource DriverImageSource =>
            OrderInfo != null && OrderInfo.DriverGUID != Guid.Empty
            ? ImageResourceExtension.GetImageSource("Driver.png") : ImageResourceExtension.GetImageSource("DisabledDriver.png");
        #endregion


        #region Methods
       
        /// <summary>
        /// Prefers the order's own address text. Otherwise it loads the customer and asks
        /// CustomerAddressService for the default address. It returns empty when the customer
        /// cannot be loaded.
        /// </summary>
        string GetCustomerAddress()
        {
            // bug SUP-11896 : Load default address other than the first one
            if (OrderInfo != null && OrderInfo.CustomerAddress != null && !OrderInfo.CustomerAddress.FullAddressText.IsNullOrEmpty())
                return OrderInfo.CustomerAddress.FullAddressText;
            else
            {
                var customer = CustomersService.GetCustomer(CustomerGuid);
                if (customer == null)
                    return string.Empty;

                return CustomerAddressService.GetDefaultCustomerAddress(customer.GUID, customer.DefaultAddressGUID).FullAddressText;
            }

        }

        /// <summary>
        /// Expresses a fixed DiscValue as a percentage of its base, and returns 0 for a zero base.
        /// Example: 20 on a base of 80 gives 25. Without a ticket-level offer the base is the sum
        /// after item discounts. With an offer it is the net price without tax, or the absolute
        /// ExchangeSaleNetWithoutTax on an exchange sale.
        /// </summary>
        public double GetDiscountPercentage()
        {
            var subTotalAfterDiscount = 0.0;
            if (SpecialOfferGUID.IsNullOrEmpty())
            {
                subTotalAfterDiscount = GetSubTotalAfterDiscount();
                return subTotalAfterDiscount.IsEqual(0) ? 0 : DiscValue / (subTotalAfterDiscount) * 100;
            }
            else
            {
                subTotalAfterDiscount = IsExchangeSaleTicket ? ExchangeSaleNetWithoutTax : GetSubTotalWithouTax();
                return subTotalAfterDiscount.IsEqual(0) ? 0 : DiscValue / (Math.Abs(subTotalAfterDiscount)) * 100;
            }

        }

        /// <summary>
        /// Treats DiscValue as a percentage of the same base as GetDiscountPercentage, using the
        /// base's absolute value. Example: 10 on a base of 200 gives 20.
        /// </summary>
        public double GetDiscountValue()
        {
            var subTotalAfterDiscount = SpecialOfferGUID.IsNullOrEmpty() ? GetSubTotalAfterDiscount() : (IsExchangeSaleTicket ? ExchangeSaleNetWithoutTax : GetSubTotalWithouTax());
            return Math.Abs(subTotalAfterDiscount) * DiscValue / 100;
        }

        /// <summary>
        /// Pairs the money amount with DiscValue in percentage mode, or the derived percentage with
        /// DiscValue in value mode. The boolean flags tell GetFormattedString which form is given.
        /// </summary>
        public FormattedString DiscountText
        {
            get
            {
                double discountPercentage = GetDiscountPercentage();
                double discountValue = GetDiscountValue();
                //SUP-11881 customer disc
                return TicketModel.IsDiscountPercentage
                    ? StringExtension.GetFormattedString(ValueToDiscount, DiscValue, false, true)
                    : StringExtension.GetFormattedString(discountPercentage, DiscValue, true, true);

            }
        }

        /// <summary>
        /// Same pairing as DiscountText for additions, using the sum of item Value plus item
        /// ValueToAdd. Example: a base of 200 with AddedValue 10 gives 20 in percentage mode, or 5
        /// percent in value mode.
        /// </summary>
        public FormattedString AdditionText
        {
            get
            {
                double additionValue = GetSubTotalAfterAddition();
                double additionPercentage = (additionValue.IsEqual(0) ? 0 : AddedValue / (additionValue) * 100);
                double addition = additionValue * AddedValue / 100;
                return TicketModel.IsAdditionPercentage
                    ? StringExtension.GetFormattedString(addition, AddedValue, false, true)
                    : StringExtension.GetFormattedString(additionPercentage, AddedValue, true, true);
            }
        }
        public string SalesmanNameText => SalesmanName == AppResources.Undefined ? AppResources.Undefined : SalesmanName;

        public ImageSource AddCustomerImageSource => IsCustomerChangeable
            ? ImageResourceExtension.GetImageSource("PlusSignAdd.png") : ImageResourceExtension.GetImageSource("disablePlusSignAdd.png");

        // SUP-12559
        public ImageSource TransactionViewAddCustomerImageSource => IsCustomerChangeableInTransactionView
            ? ImageResourceExtension.GetImageSource("PlusSignAdd.png") : ImageResourceExtension.GetImageSource("disablePlusSignAdd.png");

        /// <summary>
        /// Call after items change. It refreshes every ticket-level text that depends on item sums,
        /// then copies the recomputed discount into the customer discount.
        /// </summary>
        public void UpdateValuesRelatedToTicketItemsChanges()
        {
            OnPropertyChanged(nameof(DiscountText));
            OnPropertyChanged(nameof(AdditionText));
            OnPropertyChanged(nameof(ExchangeSaleTicketNet));
            OnPropertyChanged(nameof(ExchangeSaleNetWithoutTax));
            OnPropertyChanged(nameof(NetText));
            OnPropertyChanged(nameof(IsSpecialOfferImageVisible));

            OnPropertyChanged(nameof(IsCustomerDisc));

            OnPropertyChanged(nameof(DiscountLabel));
            OnPropertyChanged(nameof(AdditionLabel));
            UpdatetTotalCustomerDisc();
        }

        /// <summary>
        /// Raises every property whose value depends on Type, OrderType or the relation, for the
        /// Type and OrderType setters.
        /// </summary>
        public void UpdateCartTextValue()
        {
            OnPropertyChanged(nameof(CartText));
            OnPropertyChanged(nameof(TicketSaleSwitchHeight));
            OnPropertyChanged(nameof(ExchangeFromSaleHeight));
            OnPropertyChanged(nameof(IsExchangeFromSaleVisible));
            OnPropertyChanged(nameof(TicketExchangeText));
            OnPropertyChanged(nameof(IsTicketExchangeTextVisible));

        }

        /// <summary>
        /// A ticket with no customer counts as valid; it fails only when a customer GUID is set but
        /// the service cannot find the customer. The model's customerGUID field is read directly.
        /// </summary>
        public bool IsCustomerExist()
        {
            var customerGuid = TicketModel.customerGUID;
            if (customerGuid.IsNullOrEmpty())
                return true;
            var customer = CustomersService.GetCustomer(customerGuid);
            if (customer == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns the placeholder label when there is no customer or the stored name is the
        /// placeholder; otherwise the name always comes from the service by GUID, not from the
        /// stored name. The setter only writes the stored name.
        /// </summary>
        public string CustomerName
        {
            get
            {
                if (TicketModel.customerGUID.IsNullOrEmpty() || TicketModel.CustomerName == AppResources.AddCustomerLable)
                    return AppResources.AddCustomerLable;
                else
                    return CustomersService.GetCustomerName(CustomerGuid);

            }
            set
            {
                TicketModel.CustomerName = value;
                OnPropertyChanged(nameof(CustomerName));
                OnPropertyChanged(nameof(CustomerGuid));
                OnPropertyChanged(nameof(CustomerNameText));

            }
        }


        /// <summary>
        /// Rebuilds the list of offer entries. It walks the items that are not switched items,
        /// cheapest PriceWithoutTax first, and adds one unapplied entry with an empty quantity map
        /// for each item that has an offer, so entries come out in ascending price order.
        /// </summary>
        public void PrepareTicketSpecialOffersList()
        {
            if(TicketSpecialOffer!=null)
                TicketSpecialOffer.Clear();

            var orderTicketItems = TicketItems.Where(ti => !ti.IsSwitchedItem).OrderBy(t => t.PriceWithoutTax);
            foreach (var ticketItem in orderTicketItems)
            {
                SpecialOffer specialOffer = ticketItem.GetItemSpecialOffer();
                if (specialOffer != null)
                {
                    TicketSpecialOffer.Add(new TicketSpecialOffer
                    {
                        SpecialOfferType = specialOffer.Type,
                        SpecialOfferGuid = specialOffer.GUID,
                        TicketItemGuid = ticketItem.GUID,
                        IsOfferApplied = false,
                        IsNotifyWhenSpecialOfferCloseToApplied = specialOffer.IsNotifyWhenclosetoOffer.IsTrue(),
                        CountOfSpecialOfferApplied = 0,
                        AvailableQty=new Dictionary<Guid, float>()
                    });
                }
            }
        }
        /// <summary>
        /// Asks the offer manager about each entry and stops at the first offer reported as having
        /// an expire quantity.
        /// </summary>
        public bool IsThereOffersWithExpireQty()
        {
            if(TicketSpecialOffer!=null )
            {
                foreach (var specialOffer in TicketSpecialOffer)
                {
                    var isOfferExpireQty = _specialOfferManager.DoesSpecialOfferHaveExpireQty(specialOffer.SpecialOfferGuid);
                    if (isOfferExpireQty) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// For each item, only the first entry pointing at it is checked. When that offer has an
        /// expire quantity, the item's offer is cancelled through the item itself.
        /// </summary>
        public void DeleteOffersHaveExpireQty()
        {
            foreach (var item in TicketItems)
            {
                var specialOffer = TicketSpecialOffer.FirstOrDefault(t => t.TicketItemGuid == item.GUID);
                if (specialOffer != null)
                {
                    var isOfferExpireQty = _specialOfferManager.DoesSpecialOfferHaveExpireQty(specialOffer.SpecialOfferGuid);
                    if (isOfferExpireQty)
                    {
                        item.CancelSpecialOffer();
                    }
                }
            }
        }


        /// <summary>
        /// Order of checks matters. Sales is tested first, so closing-out tickets read as sales.
        /// Delivery and pickup are tested only after the four plain types, which all require
        /// OrderType None.
        /// </summary>
        public string TicketTypeText
            =>
            IsSales ? AppResources.SalesType
            : (IsPurchases ? AppResources.PurchasesType
            : (IsReturnedSales ? AppResources.ReturnedSalesType
            : (IsReturnedPurchases ? AppResources.ReturnedPurchasesType
            : (IsDelivery ? AppResources.DeliverySaleOrder
            : (IsPickup ? AppResources.PickupSaleOrder : "")))));

        /// <summary>
        /// The closed-ticket label folds delivery and pickup orders into the sales label and uses
        /// the return-type labels for returns.
        /// </summary>
        public string TicketTypeClosedText =>
            IsSales || IsDelivery || IsPickup? AppResources.SalesType
           : (IsPurchases?AppResources.PurchasesType
           : (IsReturnedSales ? AppResources.SaleReturnType
           : (IsReturnedPurchases ? AppResources.PurchaseReturnType :"")));


        /// <summary>
        /// Same order as TicketTypeText but with the return-type labels used by
        /// TicketTypeClosedText.
        /// </summary>
        public string TicketTypeAbbText
        => IsSales ? AppResources.SalesType
           : (IsPurchases ? AppResources.PurchasesType
           : (IsReturnedSales ? AppResources.SaleReturnType
           : (IsReturnedPurchases ? AppResources.PurchaseReturnType
           : (IsDelivery ? AppResources.DeliverySaleOrder
           : (IsPickup ? AppResources.PickupSaleOrder : "")))));

        /// <summary>
        /// A closing-out ticket counts as a sale whatever its order type.
        /// </summary>
        public bool IsSales
            => (OrderType == OrderType.None || IsClosingOut) &&
            Type == (int)TicketType.Sales;
        /// <summary>
        /// These two do not check Type; the OrderType setter already forces Sales for any order
        /// type.
        /// </summary>
        public bool IsDelivery
            => !IsClosingOut && OrderType == Enum.OrderType.Delivery;
        public bool IsPickup
            => !IsClosingOut && OrderType == Enum.OrderType.Pickup;
        public bool IsPurchases
            => OrderType == OrderType.None &&
           Type == (int)TicketType.Purchases;
        public bool IsReturnedSales
            => OrderType == OrderType.None &&
            Type == (int)TicketType.ReturnedSales;
        public bool IsReturnedPurchases
            => OrderType == OrderType.None &&
          Type == (int)TicketType.ReturnedPurchases;

        /// <summary>
        /// Shows the undefined label without a salesman. Otherwise it uses the stored name when it
        /// is not blank, and falls back to a service lookup by GUID.
        /// </summary>
        public string SalesmanName
        {
            get
            {
                // add test for SUP-9608
                return SalesmanGuid.IsNullOrEmpty() ? AppResources.Undefined :
                    string.IsNullOrWhiteSpace(TicketModel.SalesmanName) ? SalesmenService.GetSalesmanName(SalesmanGuid) : TicketModel.SalesmanName;
            }
            set
            {
                _salesmanName = value;
                TicketModel.SalesmanName = value;
                OnPropertyChanged(nameof(SalesmanName));
                OnPropertyChanged(nameof(SalesmanGuid));
                OnPropertyChanged(nameof(SalesmanNameText));

            }
        }

        public string StationName
        {
            get { return TicketModel.StationName; }
            set
            {
                _stationName = value;
                TicketModel.StationName = value;
            }
        }

        /// <summary>
        /// A customer discount takes precedence in the label. Otherwise the label is marked
        /// supervisor when a ChangeTicketDiscount permission record exists, keyed by the order GUID
        /// for orders with order information and by the ticket GUID otherwise.
        /// </summary>
        public FormattedString DiscountLabel
        {
            get
            {
                if (IsCustomerDisc)
                    return (FormattedString)AppResources.DiscountTicket.GetFormattedString(AppResources.CustomerDiscount);
                else
                {
                    Guid orderGuid = IsOrder && OrderInfo != null ? OrderInfo.GUID : Guid;
                    if (OperationPermissionsService.IsExist(orderGuid,
                                                             (int)OperationType.Ticket,
                                                             Enum.EmployeePermissionType.ChangeTicketDiscount.ToString()))
                        return (FormattedString)AppResources.DiscountTicket.GetFormattedString(AppResources.SuperVisor);
                    else
                        return (FormattedString)AppResources.DiscountTicket.GetFormattedString(string.Empty);

                }
            }
        }

        /// <summary>
        /// Same permission lookup as DiscountLabel, using ChangeTicketAddition, with no customer
        /// case.
        /// </summary>
        public FormattedString AdditionLabel
        {
            get
            {
                Guid orderGuid = IsOrder && OrderInfo != null ? OrderInfo.GUID : Guid;
                if (OperationPermissionsService.IsExist(orderGuid,
                                                             (int)OperationType.Ticket,
                                                             Enum.EmployeePermissionType.ChangeTicketAddition.ToString()))
                    return (FormattedString)AppResources.AdditionTicket.GetFormattedString(AppResources.SuperVisor);
                else
                    return (FormattedString)AppResources.AdditionTicket.GetFormattedString(string.Empty);

            }
        }

        /// <summary>
        /// Any relation makes a plain sales ticket the sale side of an exchange; Net,
        /// ValueToDiscount and the spending amounts switch formulas on this.
        /// </summary>
        public bool IsExchangeSaleTicket => Type == (int)TicketType.Sales && TicketModel.OrderType == OrderType.None && RelationType != TicketRelationType.None;
        /// <summary>
        /// The return side of an exchange, whether from a specific sale or general.
        /// </summary>
        public bool IsExchangeReturnTicket => Type == (int)TicketType.ReturnedSales &&
            (RelationType == TicketRelationType.ExchangeFromSale || RelationType == TicketRelationType.GeneralExchange);

        public bool IsReturnTicketReturnedFromSale => Type == (int)TicketType.ReturnedSales && RelationType == TicketRelationType.ReturnFromSale;

        public bool IsSaleTicketForExchangeFromSale => Type == (int)TicketType.Sales && TicketModel.OrderType == OrderType.None && RelationType == TicketRelationType.ExchangeFromSale;
        public bool IsSaleTicketForGeneralExchange => Type == (int)TicketType.Sales && TicketModel.OrderType == OrderType.None && RelationType == TicketRelationType.GeneralExchange;

        public bool IsReturnTicketForExchangeFromSale => Type == (int)TicketType.ReturnedSales && RelationType == TicketRelationType.ExchangeFromSale;
        public bool IsReturnTicketForGeneralExchange => Type == (int)TicketType.ReturnedSales && RelationType == TicketRelationType.GeneralExchange;

        public int ExchangeSaleReturnNumber
        {
            get { return _exchangeSaleReturnNumber; }
            set { SetProperty(ref _exchangeSaleReturnNumber, value); }
        }

        public double SaleReturnAmount { get; set; }


        /// <summary>
        /// Sum of the items' returned values; CheckMaterialsGCCTax uses it to decide which items to
        /// check.
        /// </summary>
        public double ReturnedValue => TicketItems.Sum(t => t.ReturnedValue);

        /// <summary>
        /// Share of the ticket discount that belongs to the returned items, in proportion to their
        /// value. Example: 40 returned out of 200 with a ticket discount of 20 gives 4.
        /// </summary>
        public double ReturnedTotalDiscount => ReturnedValue / PriceWithoutAdditionsAndTax * ValueToDiscount;

        /// <summary>
        /// Continuing the example, 40 minus 4 gives 36.
        /// </summary>
        public double ReturnValueNet => ReturnedValue - ReturnedTotalDiscount;


        public double TotalDiscountFromReturnedSale
        {
            get => _totalDiscountFromReturnedSale;
            set => SetProperty(ref _totalDiscountFromReturnedSale, value);
        }

        /// <summary>
        /// Net of an exchange sale depends on this value, so NetText is refreshed along with the
        /// text form.
        /// </summary>
        public double ReturnsValueInExchange
        {
            get => _returnsValueInExchange;

            set
            {
                SetProperty(ref _returnsValueInExchange, value);
                OnPropertyChanged(nameof(ReturnsValueInExchangeStr));
                OnPropertyChanged(nameof(NetText));
            }
        }

        /// <summary>
        /// Same condition as IsExchangeSaleTicket, read straight from the model.
        /// </summary>
        public bool ReturnsValueIsVisible => TicketModel.Type == (int)TicketType.Sales && TicketModel.OrderType == OrderType.None
            && TicketModel.RelationType != TicketRelationType.None;

        public string ReturnsValueInExchangeStr => "-" + ReturnsValueInExchange.ToPrice();
        /// <summary>
        /// Every read refreshes the model's Total from the items' Value sum (0 when no items are
        /// assigned), so code reading TicketModel always sees a current Total. It returns null
        /// until a model has been assigned.
        /// </summary>
        public TicketModel TicketModel
        {
            get
            {
                if (_ticketModel == null)
                    return null;
                _ticketModel.Total = TicketItems != null ? TicketItems.Sum(t => t.Value) : 0;
                return _ticketModel;
            }
            set { _ticketModel = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Collections and offer states are created before the model is assigned, so the
        /// TicketItems setter finds no model and leaves the model's item list alone. With an
        /// existing model, each stored item model is wrapped in a TicketItemViewModel and added.
        /// OnCollectionChanged is not attached yet, so adding these items does not copy them back
        /// into the model.
        /// </summary>
        public TicketViewModel(Plugin.Toasts.IToastNotificator toastNotificator,PosSmartDevices.Interfaces.IRuntimePlatformChecker runtimePlatformChecker, BillType billType, TicketType ticketType = TicketType.Sales, TicketModel model = null)
        {
            this.toastNotificator = toastNotificator;
            this.runtimePlatformChecker = runtimePlatformChecker;
            TicketItems = new ObservableCollection<TicketItemViewModel>();
            TicketSpecialOffer = new List<TicketSpecialOffer>();
            ApplySpecialOfferState = ApplyOfferState.ThereIsNoOfferToApply;
            ApplySpecialOfferStateforTicket = ApplyOfferState.ThereIsNoOfferToApply;
            CustomerModel = null;
            IsDevliveryOrderSummary = false;

            if (model == null)
            {
                TicketModel = new TicketModel(ticketType);
            }
            else
            {
                TicketModel = model;
                foreach (TicketItemModel ticketItemModel in TicketModel.TicketItems)
                {
                    var item = TicketItemViewModel.Create(this, ticketItemModel.Material, billType,  toastNotificator, runtimePlatformChecker,ticketItemModel);
                    // IsOrder is read from the newly assigned model, so restored order items are
                    // initialized as order items.
                    item.Initialize(ticketItemModel.PriceType, IsOrder);
                    TicketItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Storing the subtotal may clear a ticket discount that no longer fits. An addition left
        /// on a ticket whose items were all removed is cleared. The net text is then refreshed.
        /// </summary>
        public void CalculateSubTotal()
        {
            SubTotal = GetSubTotal();
            if (AddedValue > 0 && TicketItemsCount == 0)
                AddedValue = 0;

            OnPropertyChanged(nameof(NetText));
        }

        public void UpdateNetText()
        {
            OnPropertyChanged(nameof(NetText));
        }

        /// <summary>
        /// Skips the item that triggered the update, which has already recomputed its own net.
        /// </summary>
        public void UpdateTicketItemsNet(TicketItemViewModel sender = null)
        {
            foreach (var ticketItem in TicketItems)
            {
                if (ticketItem == sender)
                    continue;
                ticketItem.UpdateNet();
            }
        }

        /// <summary>
        /// Base for ticket discounts: each item's Value less its own discount.
        /// </summary>
        public double GetSubTotalAfterDiscount() => TicketItems.Sum(t => t.Value - t.ValueToDiscount);

        /// <summary>
        /// Base for ticket additions: each item's Value plus its own addition.
        /// </summary>
        public double GetSubTotalAfterAddition() => TicketItems.Sum(t => t.Value + t.ValueToAdd);

        public double GetSubTotal() => TicketItems.Sum(t => t.NetPriceWithTax);

        /// <summary>
        /// Same as GetSubTotal but using the items' NetPrice without tax.
        /// </summary>
        public double GetSubTotalWithouTax() => TicketItems.Sum(t => t.NetPrice);

        public double GetTotal() => TicketItems.Sum(t => t.Value);

        public double GetTotalSales() => TicketItems.Sum(t => t.Total);

        /// <summary>
        /// Example: a subtotal of 100, a ticket discount of 10, an addition of 5, a down payment of
        /// 20 and a delivery fee of 3 give 78. Down payments can make this negative, and
        /// IsPayTicket reads that sign.
        /// </summary>
        public double GetNet() => GetSubTotal() - ValueToDiscount + ValueToAdd - OrderDownPaymentValue + OrderDeliveryFees;

        /// <summary>
        /// Same as GetNet without subtracting the down payment; in the example above it gives 98.
        /// </summary>
        public double GetNetWithOrderDownPayment() => GetSubTotal() - ValueToDiscount + ValueToAdd + OrderDeliveryFees;

        /// <summary>
        /// Leaves out down payments and delivery fees as well as tax.
        /// </summary>
        public double GetNetWithoutTax() => GetSubTotalWithouTax() - ValueToDiscount + ValueToAdd;

        /// <summary>
        /// Maps order state numbers to labels. States 6, 7 and 8 append the driver name, and 7 and
        /// 8 share the in-delivery label. Unknown states give an empty string.
        /// </summary>
        string GetOrderState()
        {
            switch (State)
            {
                case 5: return AppResources.Waiting;
                case 6: return AppResources.OrderAssigned + " - " + DriverNameText;
                case 7: return AppResources.InDelivery + " - " + DriverNameText;
                case 8: return AppResources.InDelivery + " - " + DriverNameText;
                case 0: return AppResources.Delivered;
                case 2: return AppResources.Cancelled;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Each item's visuals are reset before its read-only flag is set. Pass false to unlock the
        /// items.
        /// </summary>
        public void MakeItemsReadOnly(bool readOnly = true)
        {
            foreach (TicketItemViewModel ticketItemViewModel in TicketItems)
            {
                ticketItemViewModel.Reset();
                ticketItemViewModel.IsReadOnly = readOnly;
            }
        }

        public bool IsTicketReadOnly()
        {
            return IsReturnTicketForExchangeFromSale || IsReturnTicketReturnedFromSale;
        }

        /// <summary>
        /// Restores the default list-row colors used when the ticket appears in a list.
        /// </summary>
        public override void Reset()
        {
            TextColor = Color.Gray;
            SecondaryTextColor = ApplicationResourceDictionary.ListItemTextColor;
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
        }

        /// <summary>
        /// Returns the instance to an empty sales ticket. Both item lists are cleared because
        /// ObservableCollection.Clear raises a Reset with no old items, so OnCollectionChanged
        /// would not remove them from the model. The handler is removed before being added so it is
        /// attached exactly once. Since this is async void, the caller cannot await it, and
        /// everything after the number fetch is applied later.
        /// </summary>
        public async void Intialize()
        {
            
            TicketItems.Clear();
            TicketModel.TicketItems.Clear();
            TicketItems.CollectionChanged -= OnCollectionChanged;
            TicketItems.CollectionChanged += OnCollectionChanged;

            TicketSpecialOffer.Clear();
            ApplySpecialOfferState = ApplyOfferState.ThereIsNoOfferToApply;
            ApplySpecialOfferStateforTicket = ApplyOfferState.ThereIsNoOfferToApply;
            // Type must be Sales before the next number is requested, because numbering is per
            // ticket type.
            Type = (int)TicketType.Sales;
            Number = await Data.DataRepository.TicketsService.GetNextNewTicketNumber(Type);
            RelationType = TicketRelationType.None;

            IsCustomerChangeable = true;
            IsSalesmanChangeable = true;
            // Goes through the CustomerGuid setter, so the customer texts and the customer
            // discount handler run for the empty customer.
            CustomerGuid = Guid.Empty;
            CustomerName = string.Empty;
            SalesmanGuid = Guid.Empty;
            SalesmanName = string.Empty;
            IsDiscountPercentage = true;
            // Runs SetDiscountValue, which also recomputes every item's net.
            DiscValue = 0;
            IsTicketDiscount = false;
            OrderType = OrderType.None;
            IsClosingOut = false;
            OrderInfo = new POSSDTicketOrderInfo();
            CustomerDiscount = new TicketCustomerDiscount();
        }

        /// <summary>
        /// Asks every item to refresh its display texts.
        /// </summary>
        public void UpdateItemsText()
        {
            foreach (var ticketItem in TicketItems)
                ticketItem.UpdateTexts();
        }

        /// <summary>
        /// Unlike CustomerName, this returns an empty string rather than the placeholder when there
        /// is no customer.
        /// </summary>
        public string GetCustomerName()
        {
            return TicketModel.CustomerGUID.IsNullOrEmpty() ? string.Empty : CustomerName;
        }

        public string GetSalesmanName()
        {
            return TicketModel.SalesmanGUID.IsNullOrEmpty() ? string.Empty : SalesmanName;
        }

        /// <summary>
        /// An item counts when it has a discount or a present quantity, has no offer GUID of its
        /// own, and has an entry in the offer list. For Bundle and BOGSE entries the item must also
        /// satisfy that offer's conditions. Items without an entry never count.
        /// </summary>
        public bool IsThereItemsDiscount()
        {
            if (TicketItems != null)
            {
                foreach (var item in TicketItems)
                {
                    var subOffers = TicketSpecialOffer.FirstOrDefault(i => i.TicketItemGuid == item.GUID);
                    // Defaults to 0 when the item has no entry, so the Bundle and BOGSE checks
                    // fail.
                    var subOfferType = subOffers?.SpecialOfferType ?? 0;
                    bool isBundleOrBogse = subOfferType.Equals(SpecialOfferType.Bundle) || subOfferType.Equals(SpecialOfferType.BOGSE);
                    bool IsThereDisc = ((item.DiscountValue > 0 || item.PresentQty > 0) && item.SpecialOfferGUID.IsNullOrEmpty() && subOffers!=null) ? true : false;
                    if ((subOffers != null) && isBundleOrBogse)
                    {
                        
                        var specialOffer = _specialOfferManager.GetSpecialOfferWithGuid(subOffers.SpecialOfferGuid);
                        bool itemValid = specialOffer.DoesItemSatisfiesSpecialOfferConditions(item);
                        if (itemValid && IsThereDisc)
                        {
                            return true;

                        }

                    }
                    else
                    {
                        if (IsThereDisc)
                            return true;
                    }


                }


            }
            return false;
        }

        /// <summary>
        /// True only for a positive ticket discount that does not come from a ticket-level special
        /// offer.
        /// </summary>
        public bool IsThereTicketDiscountValue()
        {
            if (this != null)
                if (DiscValue > 0 && SpecialOfferGUID.IsNullOrEmpty())
                    return true;
            return false;
        }

        /// <summary>
        /// For a live ticket with entries, the answer is whether any entry is applied. Opened
        /// tickets, and orders or State -1 tickets with no entries, fall back to checking whether
        /// any item carries an offer GUID. Every other case is false.
        /// </summary>
        public bool AnyTicketItemRelatedToOffer()
        {
            var result = false;

            if (!IsOpenedTicket && TicketSpecialOffer != null && TicketSpecialOffer.Count > 0)
            {
                var specialOfferTicketItems = TicketSpecialOffer.Where(s => s.IsOfferApplied)
                                            .ToList();
                if (specialOfferTicketItems != null && specialOfferTicketItems.Count > 0)
                {
                    result = true;
                }
                return result;
            }
            //else for opened tickets and suspended orders
            else if (IsOpenedTicket ||
                ((IsOrder || TicketModel.State == -1) && TicketSpecialOffer.Count == 0))
            {
                int countOfTicketItemsRelatedToOffer = TicketItems.Count(item => !item.SpecialOfferGUID.IsNullOrEmpty());
                if (countOfTicketItemsRelatedToOffer > 0)
                {
                    result = true;
                }

            }
            return result;
        }

        /// <summary>
        /// For a live ticket, it requires an applied SGP entry and then an SGP-linked item while
        /// the net is not rounded, so a rounded ticket reports false. For an opened ticket, any
        /// SGP-linked item is enough.
        /// </summary>
        public bool AnyTicketItemRelatedToSGPOffer()
        {
            if (!IsOpenedTicket  && TicketSpecialOffer != null)
            {
                var specialOfferTicketItems = TicketSpecialOffer.Where(s => s.IsOfferApplied && s.SpecialOfferType == SpecialOfferType.SGP)
                                            .ToList();
                if (specialOfferTicketItems != null && specialOfferTicketItems.Count > 0)
                {
                    foreach (var item in TicketItems)
                        if (!item.SpecialOfferGUID.IsNullOrEmpty() && item.SpecialOfferType == SpecialOfferType.SGP && !NetIsRounded )
                            return true;
                }
            }
            else if (IsOpenedTicket)
            {
                foreach (var item in TicketItems)
                    if (!item.SpecialOfferGUID.IsNullOrEmpty() && item.SpecialOfferType == SpecialOfferType.SGP)
                        return true;
            }
            return false;
        }
        #endregion Methods
        #region Collections

        //SUP-11230 public 
        public ObservableCollection<TicketItemViewModel> TicketItems
        {
            get { return _ticketItems; }
            set
            {
                // After replacing the collection, the model's item list is rebuilt from the new
                // items' models. Assigning an empty collection empties the model's list. Copy
                // relies on this to fill the copy's model.
                SetProperty(ref _ticketItems, value);
                if (TicketModel != null && TicketModel.TicketItems != null && TicketModel.TicketItems.Count > 0)
                {
                    TicketModel.TicketItems.Clear();
                }
                if (_ticketItems != null && _ticketItems.Count > 0 && TicketModel != null && TicketModel.TicketItems != null)
                {
                    foreach (var item in _ticketItems)
                    {
                        TicketModel.TicketItems.Add(item.TicketItemModel);
                    }
                }
            }
        }

        //SUP-11230 public 
        public ObservableCollection<CurrencyPaymentMethodModel> CurrencyPaymentMethods
        {
            // The getter hands out the model's own collection. The setter copies entries into the
            // existing model collection instead of replacing it.
            get { return TicketModel.CurrencyPaymentMethods; }
            set
            {
                if (TicketModel != null && TicketModel.CurrencyPaymentMethods != null && TicketModel.CurrencyPaymentMethods.Count > 0)
                {
                    TicketModel.CurrencyPaymentMethods.Clear();
                }
                ObservableCollection<CurrencyPaymentMethodModel> _currencyPaymentMethods = value;
                if (_currencyPaymentMethods != null && _currencyPaymentMethods.Count > 0 && TicketModel != null && TicketModel.CurrencyPaymentMethods != null)
                {
                    foreach (var item in _currencyPaymentMethods)
                    {
                        TicketModel.CurrencyPaymentMethods.Add(item);
                    }
                }
            }
        }

        //SUP-11230 public 
        public ObservableCollection<BankCardPaymentMethodModel> BankCardPaymentMethods
        {
            // Creates the model collection when it is missing, then copies the entries in, as
            // CurrencyPaymentMethods does.
            get { return TicketModel.BankCardPaymentMethods; }
            set
            {
                if (TicketModel != null && TicketModel.BankCardPaymentMethods != null && TicketModel.BankCardPaymentMethods.Count > 0)
                {
                    TicketModel.BankCardPaymentMethods.Clear();
                }
                ObservableCollection<BankCardPaymentMethodModel> _bankCardPaymentMethods = value;
                if (TicketModel != null && TicketModel.BankCardPaymentMethods == null)
                    TicketModel.BankCardPaymentMethods = new ObservableCollection<BankCardPaymentMethodModel>();
                if (_bankCardPaymentMethods != null && _bankCardPaymentMethods.Count > 0 && TicketModel != null && TicketModel.BankCardPaymentMethods != null)
                {
                    foreach (var item in _bankCardPaymentMethods)
                    {
                        TicketModel.BankCardPaymentMethods.Add(item);
                    }
                }
            }
        }

        //SUP-11230 public 
        public ObservableCollection<POSSDTicketReturnCoupon> ReturnCouponPaymentMethods
        {
            // Same create-then-copy pattern for return coupons.
            get { return TicketModel.ReturnCouponPaymentMethods; }
            set
            {
                if (TicketModel != null && TicketModel.ReturnCouponPaymentMethods != null && TicketModel.ReturnCouponPaymentMethods.Count > 0)
                {
                    TicketModel.ReturnCouponPaymentMethods.Clear();
                }
                ObservableCollection<POSSDTicketReturnCoupon> _returnCouponPaymentMethods = value;
                if (TicketModel != null && TicketModel.ReturnCouponPaymentMethods == null)
                    TicketModel.ReturnCouponPaymentMethods = new ObservableCollection<POSSDTicketReturnCoupon>();
                if (_returnCouponPaymentMethods != null && _returnCouponPaymentMethods.Count > 0 && TicketModel != null && TicketModel.ReturnCouponPaymentMethods != null)
                {
                    foreach (var item in _returnCouponPaymentMethods)
                    {
                        TicketModel.ReturnCouponPaymentMethods.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// One entry per offer-linked item, built by PrepareTicketSpecialOffersList; Copy shares
        /// this same list instance.
        /// </summary>
        public List<TicketSpecialOffer> TicketSpecialOffer { get; set; }

        /// <summary>
        /// Null assignments are ignored. A new coupon inherits the ticket's track-change flag, and
        /// while tracking is on, the old and new values are reported through NotifyOnChangeEvent.
        /// </summary>
        public POSSDReturnCoupon ReturnCoupon
        {
            get { return TicketModel.ReturnCoupon; }
            set
            {
                if (value != null)
                {
                    var oldReturnCoupon = TicketModel.ReturnCoupon;
                    TicketModel.ReturnCoupon = value;

                    if (TicketModel != null && TicketModel.ReturnCoupon != null)
                    {
                        TicketModel.ReturnCoupon.TrackChange = TicketModel.TrackChange;
                        if (TicketModel.TrackChange)
                            TicketModel.NotifyOnChangeEvent(nameof(ReturnCoupon), oldReturnCoupon, value);
                    }
                }
            }
        }

        /// <summary>
        /// Same handling as ReturnCoupon for the return card.
        /// </summary>
        public POSSDReturnCoupon ReturnCard
        {
            get { return TicketModel.ReturnCard; }
            set
            {
                if (value != null)
                {
                    var oldReturnCard = TicketModel.ReturnCard;
                    TicketModel.ReturnCard = value;

                    if (TicketModel != null && TicketModel.ReturnCard != null)
                    {
                        TicketModel.ReturnCard.TrackChange = TicketModel.TrackChange;
                        if (TicketModel.TrackChange)
                            TicketModel.NotifyOnChangeEvent(nameof(ReturnCard), oldReturnCard, value);
                    }
                }
            }
        }

        #endregion Collections

        #region Customer Disc
        /// <summary>
        /// A customer discount counts only with a positive percentage.
        /// </summary>
        public bool IsCustomerDisc
        {
            get => CustomerDiscount != null && CustomerDiscount.DiscPercentage > 0 ? true : false;
        }

        /// <summary>
        /// Keeps the customer discount's money value equal to the ticket discount. Once the net is
        /// rounded, the stored value is left as it is.
        /// </summary>
        void UpdatetTotalCustomerDisc()
        {
                if (CustomerDiscount!=null && CustomerDiscount.DiscPercentage > 0 && !NetIsRounded)
                          CustomerDiscount.DiscValue = ValueToDiscount;
        }

        /// <summary>
        /// Null assignments are ignored, so an existing customer discount cannot be cleared through
        /// this property.
        /// </summary>
        public TicketCustomerDiscount CustomerDiscount
        {
            get { return TicketModel.CustomerDiscount; }
            set
            {
                if (value != null)
                {
                    var oldCustomerDiscount = TicketModel.CustomerDiscount;
                    TicketModel.CustomerDiscount = value;
                }
            }
        }


        /// <summary>
        /// The getter tolerates a missing model. Null assignments are ignored, which is why
        /// Intialize and ResetOrderChanges assign a fresh object instead.
        /// </summary>
        public POSSDTicketOrderInfo OrderInfo
        {
            get
            {
                return TicketModel == null ? null : TicketModel.OrderInfo;
            }
            set
            {
                if (value != null)
                {
                    var oldOrderInfo = TicketModel.OrderInfo;
                    TicketModel.OrderInfo = value;
                }
            }
        }

        public bool IsTicket => !IsOrder;
        /// <summary>
        /// A down payment counts only when it is positive; OrderDownPaymentValue is 0 otherwise.
        /// </summary>
        public bool HasDownPayment => OrderInfo?.DownPayment > 0 ? true : false;
        /// <summary>
        /// Fees are flagged only for delivery orders with a positive fee, while OrderDeliveryFees,
        /// used in GetNet, adds the fee whenever order information exists.
        /// </summary>
        public bool HasDeliveryFees => IsOrder && OrderType == OrderType.Delivery && OrderInfo != null && OrderInfo.DeliveryFee > 0;
        public double OrderDownPaymentValue => HasDownPayment && OrderInfo != null ? OrderInfo.DownPayment : 0;
        public string OrderDeliveryArea => !(HasDeliveryFees && OrderInfo != null && OrderInfo.CustomerAddress.Area != null)? string.Empty : OrderInfo.CustomerAddress.Area.LocalizedName;
        public double OrderDeliveryFees => OrderInfo != null ? OrderInfo.DeliveryFee : 0;

        /// <summary>
        /// The salesman rule is checked first. It applies to sales and returned sales when the POS
        /// card forces a salesman, except for returns from a sale. A deferred (later) amount then
        /// requires a customer.
        /// </summary>
        public TicketValidationResult IsValid()
        {
            if ((Type == (int)TicketType.Sales || Type == (int)TicketType.ReturnedSales) && (InMemoryDataRepository.CurrentPosCard.bForceSalesman && SalesmanGuid == Guid.Empty) && !IsReturnTicketReturnedFromSale)
                return TicketValidationResult.MustSetSalesman;
            else if (LaterValue > 0 && CustomerGuid.IsNullOrEmpty())
                return TicketValidationResult.LaterValueWithoutCustomer;
            else
                return TicketValidationResult.Success;
        }

        public double GetItemsDiscountValue() => TicketItems.Sum(t => t.ValueToDiscount);

        public double GetItemsAdditionsValue() => TicketItems.Sum(t => t.ValueToAdd);

        public double GetTaxTotalValue() => TicketItems.Sum(t => t.Tax);

        /// <summary>
        /// Item discounts plus the ticket discount; GetTotalAdditionValue mirrors this for
        /// additions.
        /// </summary>
        public double GetTotalDiscountValue() => TicketItems.Sum(t => t.ValueToDiscount) + ValueToDiscount;

        public double GetTotalAdditionValue() => TicketItems.Sum(t => t.ValueToAdd) + ValueToAdd;


        /// <summary>
        /// Builds a bare view model with a new empty model and no item collection, so
        /// TicketModel.Total reads 0 until items are assigned. Copy uses this constructor.
        /// </summary>
        public TicketViewModel(IRuntimePlatformChecker runtimePlatformChecker = null,
                               IToastNotificator toastNotificator = null)
        {
            TicketModel = new TicketModel();
            if (runtimePlatformChecker != null)
                this.runtimePlatformChecker = runtimePlatformChecker;
            if (toastNotificator != null)
                this.toastNotificator = toastNotificator;
        }

        /// <summary>
        /// Delegates persistence of the items to the model.
        /// </summary>
        public void SaveInMemoryTicketItems()
        {
            if(TicketModel == null  && TicketModel.TicketItems == null && TicketModel.TicketItems.Count ==0 )
            {
                return;
            }
            TicketModel.SaveMemroyTicketItems();
        }
      
        /// <summary>
        /// Delegates saving the whole ticket locally to the model.
        /// </summary>
        public void SaveInMemoryTicket()
        {
            if (TicketModel == null && TicketModel.TicketItems == null && TicketModel.TicketItems.Count == 0)
            {
                return;
            }
            TicketModel.SaveTicketLocally();
        }
        /// <summary>
        /// Attaches or detaches the model's track-change events and the collection handler
        /// together, guarded by SubScripeToEvents so repeated calls with the same value do nothing.
        /// </summary>
        public void SubScribeTrackChangeEvent(bool subScribe)
        {
            if (subScribe && SubScripeToEvents == false)
            {
                TicketModel.SubscribeTrackChangeEvent(subScribe);
                TicketItems.CollectionChanged += OnCollectionChanged;
                SubScripeToEvents = true;


            }
            else if (!subScribe && SubScripeToEvents == true)
            {
                TicketModel.SubscribeTrackChangeEvent(subScribe);
                TicketItems.CollectionChanged -= OnCollectionChanged;
                SubScripeToEvents = false;


            }
        }

        /// <summary>
        /// Mirrors additions and removals in TicketItems into the model. View models are unwrapped
        /// to their TicketItemModel, and currency payment entries are also handled. Contains checks
        /// stop duplicates and skip removing absent items. For a Replace, the new item is added
        /// before the old one is removed. A Reset from Clear carries no items, so clearing is not
        /// mirrored here.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This handles new item added from App Side after our SubscribeToEvent()
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    dynamic collectionItem;

                    if (item is TicketItemModel || item is TicketItemViewModel)
                    {
                        collectionItem = item is TicketItemModel ? (TicketItemModel)item : ((item is TicketItemViewModel) ? ((TicketItemViewModel)item).TicketItemModel : null);

                        if (collectionItem != null &&
                            !TicketModel.TicketItems.Contains(collectionItem))
                        {
                            TicketModel.TicketItems.Add(collectionItem);
                        }
                    }
                    else if (item is CurrencyPaymentMethodModel)
                    {
                        collectionItem = (CurrencyPaymentMethodModel)item;

                        if (!TicketModel.CurrencyPaymentMethods.Contains(item))
                        {
                            TicketModel.CurrencyPaymentMethods.Add(collectionItem);
                        }
                    }

                }
            }

            // This handles removed items from App Side after our SubscribeToEvent()
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    dynamic collectionItem;

                    if (item is TicketItemModel || item is TicketItemViewModel)
                    {
                        collectionItem = item is TicketItemModel ? (TicketItemModel)item : ((item is TicketItemViewModel) ? ((TicketItemViewModel)item).TicketItemModel : null);

                        if (collectionItem != null &&
                            TicketModel.TicketItems.Contains(collectionItem))
                        {
                            TicketModel.TicketItems.Remove(collectionItem);
                        }
                    }
                    else if (item is CurrencyPaymentMethodModel)
                    {
                        collectionItem = (CurrencyPaymentMethodModel)item;

                        if (TicketModel.CurrencyPaymentMethods.Contains(item))
                        {
                            TicketModel.CurrencyPaymentMethods.Remove(collectionItem);
                        }
                    }

                }
            }

        }

        public float GetItemsTotalQty() => TicketItems.Sum(t => t.Qty);

        /// <summary>
        /// These three properties read the current shift, POS card and user from
        /// InMemoryDataRepository.
        /// </summary>
        public Shift CurrentShift => InMemoryDataRepository != null ? InMemoryDataRepository.CurrentShift : null;

        public PosCard CurrentPOSCard => InMemoryDataRepository != null ? InMemoryDataRepository.CurrentPosCard : null;

        public PosEmployee CurrentEmployee => InMemoryDataRepository != null ? InMemoryDataRepository.CurrentUser : null;

        /// <summary>
        /// Only code in the same assembly can change the offer states; Intialize and Copy reset or
        /// copy them.
        /// </summary>
        public ApplyOfferState ApplySpecialOfferState { get; internal set; }

        public ApplyOfferState ApplySpecialOfferStateforTicket { get; internal set; }

        /// <summary>
        /// Returns Guid.Empty when the manager has no available SXGD offer.
        /// </summary>
        public Guid GetSXGDSpecialOfferGuid()
        {
            var sxgdOffer = StationSpecialOfferManager.GetStationSpecialOfferManager().GetAvailableSXGDOffer();
            if (sxgdOffer == null)
                return Guid.Empty;

            return sxgdOffer.GUID;
        }

        /// <summary>
        /// An empty GUID gives false without asking the manager. Otherwise the offer's nullable
        /// notify flag is read through Value.
        /// </summary>
        public bool IsNotifyWhenSpecialOfferCloseToBeApplied(Guid offerGuid)
        {
            if (offerGuid != Guid.Empty)
            return StationSpecialOfferManager.GetStationSpecialOfferManager().GetSpecialOfferWithGuid(offerGuid).IsNotifyWhenclosetoOffer.Value;

            return false;
        }

        /// <summary>
        /// Only tickets with a ticket-level offer GUID cancel anything. The offer handler is
        /// created from SpecialOfferType, so that type must match the GUID.
        /// </summary>
        public void CancelSpecialOffer()
        {
            if (!this.SpecialOfferGUID.IsNullOrEmpty())
            {
                ISpecialOffer specialOffer = SpecialOffers.SpecialOfferFactory.Create(SpecialOfferType);
                specialOffer.CancelSpecialOffer(this, null);
            }
        }

        public Customer CustomerModel { get; set; }

        public bool IsDevliveryOrderSummary { get; set; }

        /// <summary>
        /// Returns a shallow copy. The item collection (the argument when non-empty, otherwise this
        /// ticket's), order information, customer discount and offer list are shared, not cloned.
        /// Values go through their setters in order: items come first, so DiscValue and AddedValue
        /// are checked against the copied items, and Type is set before OrderType. Any exception
        /// returns null, so callers must handle null.
        /// </summary>
        public TicketViewModel Copy(ObservableCollection<TicketItemViewModel> ticketItems = null)
        {
            try
            {
                return new TicketViewModel(runtimePlatformChecker, toastNotificator)
                {
                    TicketItems = ticketItems != null && ticketItems.Count > 0 ? ticketItems : this.TicketItems,
                    Guid = this.Guid,
                    Type = this.Type,
                    Number = this.Number,
                    Code = this.Code,
                    ShiftGuid = this.ShiftGuid,
                    SalesmanGuid = this.SalesmanGuid,
                    RelatedFrom = this.RelatedFrom,
                    RelatedTo = this.RelatedTo,
                    RelationType = this.RelationType,
                    bIsPrinted = this.bIsPrinted,
                    Note = this.Note,
                    DiscValue = this.DiscValue,
                    IsTicketDiscount = this.IsTicketDiscount,
                    IsTicketAddition = this.IsTicketAddition,
                    TicketSaleSwitchHeight = this.TicketSaleSwitchHeight,

                    SpecialOfferGUID = this.SpecialOfferGUID,
                    SpecialOfferType = this.SpecialOfferType,
                    IsOfferApplied = this.IsOfferApplied,
                    IsNotifyWhenSpecialOfferCloseToApplied = this.IsNotifyWhenSpecialOfferCloseToApplied,
                    AddedValue = this.AddedValue,
                    State = this.State,
                    OpenDate = this.OpenDate,
                    IsDiscountPercentage = this.IsDiscountPercentage,
                    IsAdditionPercentage = this.IsAdditionPercentage,
                    IsCustomerChangeable = this.IsCustomerChangeable,
                    CollectedValue = this.CollectedValue,
                    LaterValue = this.LaterValue,
                    OrderType = this.OrderType,
                    IsClosingOut = this.IsClosingOut,
                    OrderInfo = this.OrderInfo,
                    CustomerDiscount = this.CustomerDiscount,
                    ApplySpecialOfferState = this.ApplySpecialOfferState,
                    ApplySpecialOfferStateforTicket = this.ApplySpecialOfferStateforTicket,
                    TicketSpecialOffer = this.TicketSpecialOffer,
                    TrackChanges = this.TrackChanges,
                    IsHasItemWithUnKnownMaterial = this.IsHasItemWithUnKnownMaterial,
                    ExchangeSaleTicketNet = this.ExchangeSaleTicketNet,
                    CustomerGuid = this.CustomerGuid,
                    NetIsRounded = this.NetIsRounded,
                    IsDiscountPercentageBeforRounding = this.IsDiscountPercentageBeforRounding,
                    IsAdditionPercentageBeforRounding = this.IsAdditionPercentageBeforRounding,
                    DiscountValueBeforRounding = this.DiscountValueBeforRounding,
                    AdditionValueBeforRounding = this.AdditionValueBeforRounding,
                    IsCameFromOpenTickets=this.IsCameFromOpenTickets,
                    TransferState = this.TransferState
                   
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Subtracts the discounts of SGP-linked items from the net without tax. It walks the
        /// entries and, for each, finds an SGP item with the entry's GUID.
        /// </summary>
        public double GetNetWithoutTaxAndSGPDiscounts()
        {
            double specialOfferTotalDiscount = 0;
            if (TicketSpecialOffer != null && TicketSpecialOffer.Count > 0)
            {
                foreach (var item in TicketSpecialOffer)
                {
                    var ticketItem = TicketItems.FirstOrDefault(t => t.GUID == item.TicketItemGuid && t.SpecialOfferType == SpecialOfferType.SGP);
                    if (ticketItem != null)
                        specialOfferTotalDiscount += ticketItem.ValueToDiscount;
                }

            }

            var net = GetNetWithoutTax() - specialOfferTotalDiscount;

            return net;
        }

        /// <summary>
        /// Subtotal without tax plus the ticket addition, ignoring all discounts.
        /// </summary>
        public double GetNetWithoutTaxAndDiscounts() => GetSubTotalWithouTax() + ValueToAdd;

        public string GenerateOrderNote()
        {
            {
                // Plain tickets and orders without order information get no note.
                if (OrderType == OrderType.None || OrderInfo == null)
                    return string.Empty;

                string orderType = OrderType == OrderType.Pickup ? AppResources.Pickup : AppResources.DeliveryOrderType;
                return $"{AppResources.SalesOrderType}: {orderType} {OrderInfo.Number} {AppResources.Customer}: {CustomerName}";
            }
        }

        /// <summary>
        /// Turns an order back into a plain sale. CustomerName is read after the GUID has been
        /// emptied, so it becomes an empty string.
        /// </summary>
        public void ResetOrderChanges()
        {
            if (OrderType != OrderType.None)
            {
                OrderType = OrderType.None;
                IsCustomerChangeable = true;
                CustomerGuid = Guid.Empty;
                CustomerName = GetCustomerName();
                OrderInfo = new POSSDTicketOrderInfo();
            }
        }

        /// <summary>
        /// Refreshes every order-related binding after order information changes outside the
        /// setters.
        /// </summary>
        public void UpdateOrderUIData()
        {
            OnPropertyChanged(nameof(IsOrder));
            OnPropertyChanged(nameof(IsTicket));
            OnPropertyChanged(nameof(HasDownPayment));
            

            OnPropertyChanged(nameof(HasDeliveryFees));
            OnPropertyChanged(nameof(OrderDownPaymentValue));
            OnPropertyChanged(nameof(OrderDeliveryArea));
            OnPropertyChanged(nameof(OrderDeliveryFees));

            OnPropertyChanged(nameof(OrderText));
        }

        /// <summary>
        /// False when there is no exchange transaction, original sale or returned-sales options.
        /// When the options enforce tax expiry, it compares calendar days since the original
        /// payment with the limit; otherwise it is true. Example: paid 10 days ago with a 14-day
        /// limit gives true; 15 days gives false.
        /// </summary>
        bool GetTaxExpireDays()
        {
            if (InMemoryDataRepository.ExchangeTransaction == null ||
                InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket == null ||
                InMemoryDataRepository.ReturenedSalesOptions == null)
                return false;

            double daysBetweenSales = (DateTime.Now.Date - InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket.PaymentDate.Value.Date).TotalDays;

            return InMemoryDataRepository.ReturenedSalesOptions.bTaxExpireDays
                    ? daysBetweenSales <= InMemoryDataRepository.ReturenedSalesOptions.TaxExpireDays
                    : true;

        }

        /// <summary>
        /// Warns that the ticket discount was cleared. It warns only while a discount is set, the
        /// state is not 2 (labelled Cancelled by GetOrderState), and the ticket is not a return or
        /// exchange from a sale. Other platforms get a six-second error toast and Windows gets a
        /// dialog.
        /// </summary>
        void CheckSubTotalTicketDiscount()
        {
            var showAlert = false;
            if (DiscValue != 0
                && TicketModel.State != 2
                && RelationType != TicketRelationType.ReturnFromSale
                && RelationType != TicketRelationType.ExchangeFromSale
               )
                showAlert = true;


            if (!runtimePlatformChecker.IsWindows() && showAlert)
                toastNotificator.Notify(ToastNotificationType.Error, AppResources.DiscountTicket, AppResources.TicketDiscountMsg, TimeSpan.FromSeconds(6), null, true);
            if (runtimePlatformChecker.IsWindows() && showAlert)
                   AlertManager.DisplayAlert(AppResources.Warning, AppResources.TicketDiscountMsg,AppResources.Ok);
        }

        #endregion Customer Disc
    }


}
