/*
 * Drives the sales screen of the point-of-sale app. It holds the ticket being built, pages and
 * filters materials for the grid, adds and removes ticket items, applies and cancels special
 * offers, and saves, pays, cancels or parks tickets through the tickets service. Each non-null
 * ticket given to CurrentTicket gets collection and property handlers in OnCurrentTicketChanged,
 * so item edits flow through OnTicketItemPropertyChanged or OnTicketItemsChanged into
 * CalculateSubTotal and the bound button texts. The ticket is mirrored into
 * InMemoryDataRepository.CurrentTicket, which InitializeTicket reads back when the screen is
 * rebuilt. ExchangeTransaction pairs a return ticket with a sale ticket across the two exchange
 * steps, and SaveTicket saves either one ticket or both halves, return first.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Pages;
using PosSmartDevices.Utilities;
using PosSmartDevices.SpecialOffers;
using PosSmartDevices.Resources;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using System.Collections.Generic;
using System;
using Plugin.Toasts;
using System.ComponentModel;
using PosSmartDevices.PageModels.Printing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using PosSmartDevices.Round;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Pages.SpecialOffers;
using PosSmartDevices.Pages.Orders;

namespace PosSmartDevices.PageModels
{
    /// <summary>
    /// Bound view model of the material grid and ticket panel. Most members read or replace
    /// CurrentTicket, and most changes end by raising property-changed notifications so the page
    /// re-reads the computed properties.
    /// </summary>
    public class MaterialViewModel : ViewModelBase
    {
        /// <summary>
        /// State value written to a ticket that is abandoned while switching into or out of an
        /// exchange. It is always set together with TrackChanges = false on that ticket.
        /// </summary>
        private const int DiscardedTicketState = 4;

        /// <summary>
        /// Starts with an empty handler, so the class can invoke it with no subscribers without a
        /// null check. It is raised from _currentTicket_PropertyChanged when the ticket's Type or
        /// CartText changes.
        /// </summary>
        public event Action CurrentTicketChanged = () => { };

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action<List<MatExBarcode>> CommonBarcodeMaterialsEvents = (a) => { };

        /// <summary>
        /// Raised by HandelReturnedSaleTicket and HandelExchangeFromSaleTicket when the
        /// returned-sales options allow picking a sale to return from, asking the page to show that
        /// selection.
        /// </summary>
        public event Action ShowExchangeFromSalePage = () => { };

        /// <summary>
        /// Links the return half (SaleReturnTicket), the sale half (SaleTicket) and, for exchanges
        /// from a sale, OriginalSaleTicket. It is set to null after a successful pay, cancel or
        /// park, so later code treats the next ticket as a plain one.
        /// </summary>
        public ExchangeTransactionViewModel ExchangeTransaction;

        private ReturenedSalesOptions _returenedSalesOptions;

        #region GeneralProperties
        /// <summary>
        /// Set by the navigating page before InitializeTicket runs. When true, InitializeTicket
        /// neither loads stored new tickets nor replaces the in-memory ticket with a fresh one.
        /// </summary>
        public bool _isNavigationFromReturnFromSale;
        /// <summary>
        /// Checked by SetSelectedTicketWithOriginalSaleTicket to decide whether the selection page
        /// starts from the exchange's original sale ticket.
        /// </summary>
        public bool _isNavigationToReturnFromSale = false;
        /// <summary>
        /// When true, InitializeTicket keeps the ticket that is already current and only refreshes
        /// its read-only state. It does not touch the in-memory ticket.
        /// </summary>
        public bool IsNavigationFromNoSale;
        private TicketViewModel _currentTicket;
        private string _enteredBarcode;
        private bool _barcodeEntryVisible;
        private int _ticketItemsCount;
        private int _openTicketsCount;
        private string _groupName;
        private string _pagePositionText;
        private string _saleButtonTitleText;
        private string _saleButtonNetText;

        private ObservableCollection<Material> _subMaterials = null;
        private List<Material> _allMaterials = null;
        private List<CollectiveGroupItem> _collectiveGroups = null;
        /// <summary>
        /// Starts at the screen height less a fixed 115 and can be replaced through
        /// CarouselColumnHeight.
        /// </summary>
        private double _carouselColumnHeight = App.ScreenHeight - 115;

        /// <summary>
        /// Expression-bodied, so every use calls GetStationSpecialOfferManager again rather than
        /// holding one instance in this object.
        /// </summary>
        private StationSpecialOfferManager stationSpecialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();
        #endregion

        /// <summary>
        /// Builds the commands first. The TicketItemsCount setter calls ChangeCanExecute on both,
        /// so any count change before they exist would throw a NullReferenceException.
        /// </summary>
        public MaterialViewModel()
        {
            MaterialSourceHasChanged = false;

            MaterialPages = new List<GridViewModel>();
            CancelTicketCommand = new Command(CancelCurrentTicket, CanCancelCurrentTicketExecute);
            NewTicketCommand = new Command(OpenNewTicket, CanOpenNewTicketExecute);

            // A POS card without a default group is treated as Guid.Empty, which selects the
            // all-materials label and leaves GroupGuid at its default.
            Guid defaultGroup = InMemoryDataRepository.CurrentPosCard.DefaultGroupGUID.HasValue ? InMemoryDataRepository.CurrentPosCard.DefaultGroupGUID.Value : Guid.Empty;
            if (defaultGroup == Guid.Empty)
                GroupName = AppResources.AllMaterialsLabel;
            else
            {
                // A default group GUID that no longer resolves to a group falls back to the
                // all-materials label, and GroupGuid is reset to Guid.Empty.
                Group group = GroupsService.GetByGuid(defaultGroup);
                if (group != null)
                {
                    GroupViewModel gvm = new GroupViewModel(group);
                    GroupName = gvm != null ? gvm.LocalizedName : string.Empty;
                    GroupGuid = defaultGroup;
                }
                else
                {
                    GroupName = AppResources.AllMaterialsLabel;
                    GroupGuid = Guid.Empty;
                }
            }

            // Picks up any exchange transaction and returned-sales options already held in the
            // repository, so a page rebuilt partway through an exchange keeps its return and sale
            // halves.
            ExchangeTransaction ??= InMemoryDataRepository.ExchangeTransaction;
            _returenedSalesOptions ??= InMemoryDataRepository.ReturenedSalesOptions;

            // Both flags are read once here; changes made later in the data are not seen until a
            // new view model is built.
            HasCrossSaleMaterial = CrossSaleMaterialService.HasCrossSaleMaterial();
            HasUpSaleMaterial = UpSaleMaterialService.HasUpSaleMaterial();
            // Lets the discount button re-read DiscountAdditionIsEnabled. It is false at this
            // point because no ticket has been assigned and TicketItemsCount is still 0.
            OnPropertyChanged("DiscountAdditionIsEnabled");
        }

        /// <summary>
        /// When the page is heading to return-from-sale and an original sale is known, the passed
        /// ticket is swapped for that original sale, and every item's QtyToReturn is set to 0 so
        /// the user picks quantities from scratch. In any other case the argument comes back
        /// unchanged.
        /// </summary>
        public TicketViewModel SetSelectedTicketWithOriginalSaleTicket(TicketViewModel selectedTicket)
        {
            if (_isNavigationToReturnFromSale && ExchangeTransaction != null && ExchangeTransaction.OriginalSaleTicket != null)
            {
                selectedTicket = ExchangeTransaction.OriginalSaleTicket;
                foreach (TicketItemViewModel item in selectedTicket.TicketItems)
                {
                    item.QtyToReturn = 0;
                }
            }
            return selectedTicket;
        }

        /// <summary>
        /// async void, so callers cannot await it, and all failures surface only through the catch
        /// as an error message. It decides between reusing the in-memory ticket, loading stored new
        /// tickets, or starting a fresh ticket, and then reattaches item handlers and reloads the
        /// opened-ticket count.
        /// </summary>
        public async void InitializeTicket()
        {
            bool isOpen = false;
            bool isTicketItemsReadOnly = false;
            try
            {
                TicketViewModel inMemoryTicket = InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket;
                // An in-memory order is taken as-is and its items are made editable, since
                // isTicketItemsReadOnly is still false at this point. HandleDeliveryPickupOrder
                // then turns on tracking and refreshes its number and texts.
                if (inMemoryTicket != null && inMemoryTicket.IsOrder)
                {
                    CurrentTicket = inMemoryTicket;
                    CurrentTicket.MakeItemsReadOnly(isTicketItemsReadOnly);
                    CurrentTicket.UpdateItemsText();
                    HandleDeliveryPickupOrder();
                }
                else if (!IsNavigationFromNoSale && !_isNavigationFromReturnFromSale && inMemoryTicket == null)
                {
                    isTicketItemsReadOnly = await LoadTicketWithNewState();
                    inMemoryTicket = InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket;
                }
                if (!IsNavigationFromNoSale)
                {
                    // A ticket whose State is -1 with PreviousState 1 is the pair EditTicket also
                    // checks for a taken-over opened ticket. It counts as open, which keeps it
                    // from being replaced even when it has no items.
                    if (inMemoryTicket != null && inMemoryTicket.State == -1 && inMemoryTicket.PreviousState == 1)
                        isOpen = true;
                    // Passes the view model's IsOrder, which reflects whatever CurrentTicket is at
                    // this moment, not the in-memory ticket.
                    if (ShouldCreateNewTicket(inMemoryTicket, IsOrder, _isNavigationFromReturnFromSale, isOpen))
                        await InitializeNewTicket();
                    else
                    {
                        // Reached only with a non-null ticket, since ShouldCreateNewTicket returns
                        // true for null. Read-only state follows the ticket's own IsTicketReadOnly
                        // check.
                        CurrentTicket = inMemoryTicket;
                        CurrentTicket.MakeItemsReadOnly(CurrentTicket.IsTicketReadOnly());
                        CurrentTicket.UpdateItemsText();
                    }
                }
                else
                {
                    // Coming back from the no-sale flow keeps the current ticket. Only its item
                    // read-only flags are refreshed.
                    if (CurrentTicket != null)
                        CurrentTicket.MakeItemsReadOnly(CurrentTicket.IsTicketReadOnly());
                }
                OpenTicketsCount = await GetOpenTicketsCount();
                if (CurrentTicket != null)
                {
                    // Removes the rounding that NavigateToPaymentPage applies, so totals shown on
                    // the sales screen are unrounded again after leaving the payment pages.
                    RoundingFactory.CancelRounding(CurrentTicket);
                    if (CurrentTicket != null && CurrentTicket.IsSaleTicketForGeneralExchange)
                        UpdateTicketPropertiesText();
                    // SubscribeToTicketItemEvents detaches before attaching, so running
                    // InitializeTicket again does not stack duplicate handlers on the same items.
                    foreach (TicketItemViewModel item in CurrentTicket.TicketItems)
                        SubscribeToTicketItemEvents(item);
                }
            }
            catch (Exception ex)
            {
                ErrorMessageRequest(ex.Message);
            }
        }

        /// <summary>
        /// Returns true for a null ticket. For an existing ticket it returns true only when the
        /// view model is not on an order, the page did not come from return-from-sale, the ticket
        /// is neither half of an exchange, is not an open ticket being edited, has an items
        /// collection with zero entries and has no customer. For example, an empty sales ticket
        /// with a customer chosen is kept rather than replaced.
        /// </summary>
        protected virtual bool ShouldCreateNewTicket(TicketViewModel ticket, bool isOrder, bool isNavigationFromReturnFromSale, bool isOpen)
        {
            return ticket == null || (!IsOrder && !isNavigationFromReturnFromSale && ticket != null && 
            !ticket.IsSaleTicketForGeneralExchange && !ticket.IsSaleTicketForExchangeFromSale 
            && !isOpen && ticket.TicketItems != null && ticket.TicketItems.Count == 0 && ticket.CustomerGuid.IsNullOrEmpty());
        }

        #region Materials
        /// <summary>
        /// Loaded once on first call and cached for the life of the view model. Later calls return
        /// the same collection even if the data changes.
        /// </summary>
        private ObservableCollection<Material> LoadSubMaterials()
        {
            return _subMaterials ?? (_subMaterials = new ObservableCollection<Material>(MaterialsService.GetAllSubMaterials().ToList()));
        }

        /// <summary>
        /// Holds the last page loaded by FilterMaterialsByGroup or FilterMaterialsByName, and is
        /// null until one of them runs.
        /// </summary>
        public List<Material> AllMaterials
        {
            get { return _allMaterials; }
        }

        /// <summary>
        /// Same lazy cache pattern as LoadSubMaterials: the first call queries the service and
        /// later calls reuse the list.
        /// </summary>
        private List<CollectiveGroupItem> LoadCollectiveGroups()
        {
            if (_collectiveGroups == null)
            {
                _collectiveGroups = CollectiveGroupsService.GetCollectiveGroupItems().ToList();
            }

            return _collectiveGroups;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null for a null or empty barcode without querying. Otherwise it returns whatever
        /// the barcode service returns, including null or an empty list.
        /// </summary>
        public List<MatExBarcode> GetMaterialInfoByBarcode(string barcode)
        {
            if (!string.IsNullOrEmpty(barcode))
            {
                List<MatExBarcode> barcodes = MaterialBarcodesService.GetMaterialBarcodeList(barcode);

                if (barcodes != null)
                    return barcodes;
                else
                    return null;
            }

            return null;
        }

        /// <summary>
        /// If the ticket's own CanOpenNewTicketExecute returns true, this returns false. Otherwise
        /// the command is enabled only while the ticket has items. EditTicket also calls it to
        /// decide whether to park the current ticket.
        /// </summary>
        private bool CanOpenNewTicketExecute()
        {
            if (CurrentTicket != null && CurrentTicket.CanOpenNewTicketExecute())
                return false;
            else
                return TicketItemsCount != 0;
        }

        /// <summary>
        /// Cancelling is offered only while TicketItemsCount is nonzero. The command re-queries
        /// this whenever the TicketItemsCount setter runs.
        /// </summary>
        private bool CanCancelCurrentTicketExecute()
        {
            return TicketItemsCount != 0;
        }

        /// <summary>
        /// Both flags, and the image sources built on them, are computed on every read. The
        /// TicketItemsCount setter raises their names so the bound buttons refresh.
        /// </summary>
        public bool IsOpenNewTicketEnabled => CanOpenNewTicketExecute();

        public bool IsDeleteTicketEnabled => CanCancelCurrentTicketExecute();

        public ImageSource NewTicketImageSource => IsOpenNewTicketEnabled ? ImageResourceExtension.GetImageSource("PlusSignAdd.png") :
                                                ImageResourceExtension.GetImageSource("disablePlusSignAdd.png");

        public ImageSource DeleteTicketImageSource => IsDeleteTicketEnabled ? ImageResourceExtension.GetImageSource("deleteticket32.png") :
                                                ImageResourceExtension.GetImageSource("disabledeleteticket32.png");

        public ImageSource DiscountTicketImageSource => DiscountAdditionIsEnabled ? ImageResourceExtension.GetImageSource("lowpriceEnabled40.png") :
                                                ImageResourceExtension.GetImageSource("lowpricedisabled40.png");

        #endregion

        #region Commands

        public Command CancelTicketCommand { get; set; }
        public Command NewTicketCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning the same ticket again is harmless: its handlers are detached, then reattached
        /// by OnCurrentTicketChanged, so each handler stays attached once.
        /// </summary>
        public TicketViewModel CurrentTicket
        {
            get { return _currentTicket; }
            set
            {
                // The change handlers are attached only for a non-null ticket. The earlier
                // ticket's handlers are detached first.
                if (_currentTicket != null)
                {
                    if (_currentTicket.TicketItems != null)
                        _currentTicket.TicketItems.CollectionChanged -= OnTicketItemsChanged;
                    _currentTicket.PropertyChanged -= _currentTicket_PropertyChanged;
                    _currentTicket.OnSpecialOffersCanceled -= CancelSpecialOffers;
                }
                // SetProperty runs between detach and attach, so bindings that read back through
                // CurrentTicket on the change notification already see the new value.
                SetProperty(ref _currentTicket, value);
                if (_currentTicket != null)
                    OnCurrentTicketChanged();
            }
        }
   
        public string EnteredBarcode
        {
            get { return _enteredBarcode; }
            set { SetProperty(ref _enteredBarcode, value); }
        }
   
        public bool BarcodeEntryVisible
        {
            get { return _barcodeEntryVisible; }
            set { SetProperty(ref _barcodeEntryVisible, value); }
        }

        /// <summary>
        /// Many bound properties derive from this count without their own setters. Each change
        /// therefore re-queries both commands and raises every dependent property by name,
        /// including NoSaleText and the payment button colours.
        /// </summary>
        public int TicketItemsCount
        {
            get { return _ticketItemsCount; }
            set
            {
                SetProperty(ref _ticketItemsCount, value);
                CancelTicketCommand.ChangeCanExecute();
                NewTicketCommand.ChangeCanExecute();
                OnPropertyChanged("DiscountAdditionIsEnabled");
                OnPropertyChanged("NoSaleText");
                OnPropertyChanged("DeleteTicketImageSource");
                OnPropertyChanged("IsDeleteTicketEnabled");
                OnPropertyChanged("NewTicketImageSource");
                OnPropertyChanged("IsOpenNewTicketEnabled");
                OnPropertyChanged("PaymentButtonsColor");
                OnPropertyChanged("PaymentButtonsTextColor");
            }
        }

        /// <summary>
        /// Visibility and colour of the opened-tickets label are computed from other state, so they
        /// are raised by name on every assignment. Assigning the same value still raises them.
        /// </summary>
        public int OpenTicketsCount
        {
            get { return _openTicketsCount; }
            set
            {
                SetProperty(ref _openTicketsCount, value);
                OnPropertyChanged("OpenTicketsCountVisible");
                OnPropertyChanged("OpenTicketsLabelColor");
            }         
        }

        /// <summary>
        /// Hidden when the count is zero or when the current ticket is an order.
        /// </summary>
        public bool OpenTicketsCountVisible => _openTicketsCount != 0 && !IsOrder;

        /// <summary>
        /// The label colour depends only on whether the current shift is closed, not on the count.
        /// </summary>
        public Color OpenTicketsLabelColor => InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.IsClosedShift
        ? ApplicationResourceDictionary.LabelTextColor : ApplicationResourceDictionary.ActiveLabelTextColor;

        /// <summary>
        /// With no ticket, the cart label falls back to the localized sales-type text.
        /// </summary>
        public string CartText => CurrentTicket != null ? CurrentTicket.CartText : string.Format(AppResources.SalesType).ToLocalizedString();

        public string TicketExchangeText => CurrentTicket != null ? CurrentTicket.TicketExchangeText : string.Empty;

        public bool IsTicketExchangeTextVisible => CurrentTicket != null ? CurrentTicket.IsTicketExchangeTextVisible : false;

        /// <summary>
        /// Ticket-level discount and addition are available only when there are items, a ticket
        /// exists and it is not being closed out.
        /// </summary>
        public bool DiscountAdditionIsEnabled => TicketItemsCount != 0 && CurrentTicket != null && CurrentTicket.IsClosingOut == false;

        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        public Guid GroupGuid { get; set; }

        public bool HasUpSaleMaterial { get; private set; }

        public bool HasCrossSaleMaterial { get; private set; }

        public List<GridViewModel> MaterialPages { get; set; }

        public List<GridViewModel> MaterialPagesByIndex { get; set; }

        /// <summary>
        /// Shows the NOSALE text at zero items, otherwise the ticket total text. A nonzero count
        /// comes from a ticket's items, so CurrentTicket is set whenever the second branch is read.
        /// </summary>
        public string NoSaleText => TicketItemsCount == 0 ? AppResources.NOSALE : CurrentTicket.TotalText;

        public string PagePositionText
        {
            get { return _pagePositionText; }
            set { SetProperty(ref _pagePositionText, value); }
        }

        /// <summary>
        /// Computed on each read from the ticket's type, order type and exchange relation. Type 0
        /// with an order type gives Save, or Receive when closing out. In an exchange, type 2 gives
        /// SalesTransaction, and type 0 gives Receive only for a positive ExchangeSaleNet,
        /// otherwise PayReturnedSales. Outside exchanges, types 1 and 2 give PayReturnedSales and
        /// everything else gives Receive. The page learns of changes through
        /// UpdateTicketPropertiesText.
        /// </summary>
        public string SaleButtonTitleText
        {
            get
            {
                if (CurrentTicket == null)
                    return AppResources.Receive;
                if (CurrentTicket.Type == 0 && CurrentTicket.OrderType != Enum.OrderType.None)
                    return (CurrentTicket.IsClosingOut ? AppResources.Receive : AppResources.Save);
                if (CurrentTicket.RelationType == TicketRelationType.GeneralExchange || CurrentTicket.RelationType == TicketRelationType.ExchangeFromSale)
                {
                    if (CurrentTicket.Type == 2)
                        return AppResources.SalesTransaction;
                    else if (CurrentTicket.Type == 0)
                    {
                        if (ExchangeSaleNet > 0)
                            return AppResources.Receive;
                        else
                            return AppResources.PayReturnedSales;
                    }
                }
                else if (CurrentTicket.Type == 2 || CurrentTicket.Type == 1)
                    return AppResources.PayReturnedSales;
                return AppResources.Receive;
            }
            set
            {
                SetProperty(ref _saleButtonTitleText, value);
            }
        }

        /// <summary>
        /// Shows the ticket's formatted net, or "0.00" before any ticket exists.
        /// </summary>
        public string SaleButtonNetText
        {
            get
            {
                if (CurrentTicket != null)
                {
                    return CurrentTicket.NetText;
                }

                return "0.00";
            }
            set { SetProperty(ref _saleButtonNetText, value); }
        }

        /// <summary>
        /// Payment buttons look disabled (light gray with dark gray text) while the ticket has no
        /// items.
        /// </summary>
        public Color PaymentButtonsColor => TicketItemsCount == 0 ? Color.LightGray : ApplicationResourceDictionary.DarkBlue;

        public Color PaymentButtonsTextColor => TicketItemsCount == 0 ? ApplicationResourceDictionary.DarkGrayTextColor : Color.White;

        /// <summary>
        /// Passes the last loaded material page. Before any page has been loaded this is null.
        /// </summary>
        public void SetDiscountSpecialOfferMaterials()
        {
            stationSpecialOfferManager.SetDiscountSpecialOfferMaterials(_allMaterials);
        }

        public bool IsExchangeFromSaleVisible => CurrentTicket != null && CurrentTicket.IsExchangeFromSaleVisible;

        public int ExchangeFromSaleHeight => CurrentTicket == null ? 0 : CurrentTicket.ExchangeFromSaleHeight;

        /// <summary>
        /// Each layout height is either 50 or 0, so a row collapses entirely when its ticket flag
        /// is off or no ticket exists. OnCurrentTicketChanged raises all of them after each ticket
        /// switch.
        /// </summary>
        public int DeliveryLayoutHeightRequest => CurrentTicket != null && CurrentTicket.HasDeliveryFees == true ? 50 : 0;

        public int DownPaymentLayoutHeightRequest => CurrentTicket != null && CurrentTicket.HasDownPayment == true ? 50 : 0;

        public int TicketSaleSwitchHeight => CurrentTicket == null ? 0 : CurrentTicket.TicketSaleSwitchHeight;

        public int DiscountLayoutHeightRequest => CurrentTicket != null && CurrentTicket.IsTicketDiscount == true ? 50 : 0;

        public int AdditionLayoutHeightRequest => CurrentTicket != null && CurrentTicket.IsTicketAddition == true ? 50 : 0;

        /// <summary>
        /// Without a ticket, the customer row shows the add-customer label, stays changeable and
        /// uses the add icon.
        /// </summary>
        public string SelectedCustomerName => CurrentTicket != null ? CurrentTicket.CustomerName : AppResources.AddCustomerLable;

        public bool IsCustomerChangeable => CurrentTicket != null ? CurrentTicket.IsCustomerChangeable : true;

        public ImageSource AddCustomerImageSource => CurrentTicket != null ? CurrentTicket.AddCustomerImageSource : ImageResourceExtension.GetImageSource("PlusSignAdd.png");

        public double CarouselColumnHeight
        {
            get { return _carouselColumnHeight; }
            set
            {
                SetProperty(ref _carouselColumnHeight, value);
            }
        }

        private List<Material> _materials;

        private List<Material> _filteredMaterials;

        /// <summary>
        /// Starts false in the constructor and becomes true on the first assignment to Materials.
        /// Nothing in this class sets it back.
        /// </summary>
        public bool MaterialSourceHasChanged { get; private set; }

        public List<Material> Materials
        {
            get { return _materials; }
            set
            {
                MaterialSourceHasChanged = true;
                SetProperty(ref _materials, value);
            }
        }

        public int FilteredMaterialCount { get; set; }

        /// <summary>
        /// Each non-null assignment also stores a separate copy in FilteredMaterialList. Clearing
        /// or editing FilteredMaterials in place afterwards therefore leaves that copy intact. A
        /// null assignment keeps the previous copy.
        /// </summary>
        public List<Material> FilteredMaterials
        {
            get { return _filteredMaterials; }
            set
            {
                SetProperty(ref _filteredMaterials, value);

                if (value != null)
                    FilteredMaterialList = value.ToList();
            }
        }

        public List<Material> FilteredMaterialList { get; set; }

        #endregion

        #region Handle Ticket

        /// <summary>
        /// Command handler, declared async void. It stops without a message from this method when
        /// there is no connection, and refuses with UnableToSaveTicket when the server rejects the
        /// current date for the shift. Only then does it ask for confirmation.
        /// </summary>
        public virtual async void CancelCurrentTicket()
        {
            if (!await IsInternetConnected())
                return;

            if (!await DataRepository.TicketsService.IsServerCurrentDateValidAsync(InMemoryDataRepository.CurrentShift.GUID))
            {
                ErrorMessageRequest(AppResources.UnableToSaveTicket);
                return;
            }

            HandleCancelCurrentTicket();
        }

        /// <summary>
        /// Picks the confirmation text by priority: exchange sale, then an order being changed
        /// (state 5 or 6), then an order being cancelled (state -1), then closing-out, then a plain
        /// ticket. For example, a closing-out order in state 5 shows the order-changes text. The
        /// deletion itself runs only if the user accepts.
        /// </summary>
        protected void HandleCancelCurrentTicket()
        {
            bool isOrder = CurrentTicket != null && CurrentTicket.IsOrder;
            bool isOrderCancel = isOrder && CurrentTicket.State == -1;
            bool isOrderChange = isOrder && (CurrentTicket.State == 5 || CurrentTicket.State == 6);

            bool isExchangeSaleTransaction = CurrentTicket != null && CurrentTicket.IsExchangeSaleTicket;
            bool isClosingsOut = CurrentTicket.IsClosingOut;
            // The exchange message names the return ticket's number, taken from
            // ExchangeTransaction.
            string message = isExchangeSaleTransaction ? string.Format(AppResources.TicketsWillBeCancelledSure, ExchangeTransaction.SaleReturnTicket.Number) :
               isOrderChange ? AppResources.OrderChangesDeleteMsg :
               isOrderCancel ? AppResources.OrderWillBeCancelledSure :
               isClosingsOut ? AppResources.ClosingOutWillBeCancelledSure :
               AppResources.TicketWillBeCancelledSure;
            AcceptCancelMessageRequest(
                message,
                async () => 
                {
                    await deleteTicketAsync();
                },
                AppResources.Yes, null, AppResources.Warning);
        }

        /// <summary>
        /// Closing-out tickets and changed orders are not saved as cancelled. They are dropped by
        /// starting a new sales ticket. Re-assigning OpenTicketsCount to itself raises its
        /// visibility and colour notifications, which depend on IsOrder and may now differ.
        /// </summary>
        private async Task deleteTicketAsync()
        {
            if (CurrentTicket.IsClosingOut || (CurrentTicket != null && CurrentTicket.IsOrder && (CurrentTicket.State == 5 || CurrentTicket.State == 6)))
            {
                await InitializeNewTicket(TicketType.Sales);
                OpenTicketsCount = OpenTicketsCount;
                TicketTypeChanged();
                return;
            }

            // Cancels a copy made with Copy(null), so the ticket still on screen keeps its state
            // while the copy's state changes and is saved. A copy with zero net is not cancelled
            // at all, and the screen keeps the current ticket.
            var CanceledTicket = CurrentTicket.Copy(null);

            if (CanceledTicket.Net == 0)
                return;
                

            if (await this.CancelTicket(CanceledTicket))
            {
                CurrentTicket = await CreateTicket();
                TicketTypeChanged();
            }

        }

        /// <summary>
        /// Marks the ticket cancelled, and both halves as well for an exchange sale, then saves it.
        /// On success it removes the ticket's temporary serial numbers and clears the repository
        /// ticket and ExchangeTransaction. On failure the state read at entry is written back, to
        /// both halves for an exchange or to the ticket otherwise. The result is true only for
        /// Success.
        /// </summary>
        public async Task<bool> CancelTicket(TicketViewModel ticket)
        {
            Nullable<int> prevState = ticket.State;
            ticket.State = (int)TicketState.Canceled;

            bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;
            if (isSaleToExchange)
            {
                ExchangeTransaction.SaleReturnTicket.State = (int)TicketState.Canceled;
                ExchangeTransaction.SaleTicket.State = (int)TicketState.Canceled;
            }

            ReturnCouponResultStatus result = await SaveTicket(ticket);

            if (result == ReturnCouponResultStatus.Success)
            {
                CleanTicketSerialNumbers(ticket);
                InMemoryDataRepository.CurrentTicket = null;
                ExchangeTransaction = null;
            }
            else if (isSaleToExchange)
            {
                ExchangeTransaction.SaleReturnTicket.State = prevState;
                ExchangeTransaction.SaleTicket.State = prevState;
            }
            else
                ticket.State = prevState;

            return result == ReturnCouponResultStatus.Success;
        }

        /// <summary>
        /// Removes, for every item, the serial numbers registered in the duplicate-check store,
        /// keyed by the ticket's type.
        /// </summary>
        private void CleanTicketSerialNumbers(TicketViewModel ticket)
        {
            foreach (TicketItemViewModel ticketItem in ticket.TicketItems)
            {
                CleanTicketItemSerialNumbers(ticketItem, ticket.Type);
            }
        }

        /// <summary>
        /// Items with no serial numbers, or an empty list, are skipped, so the service is called
        /// only when there is something to delete.
        /// </summary>
        private void CleanTicketItemSerialNumbers(TicketItemViewModel ticketItem, int ticketType)
        {
            if (ticketItem != null && ticketItem.SerialNumbers != null && ticketItem.SerialNumbers.Count > 0)
                SNCheckDuplicateService.DeleteTicketItemSerialNumbers(ticketItem.SerialNumbers, ticketType);
        }

        /// <summary>
        /// When the serial-number count equals the item quantity, the user must confirm before the
        /// callback runs; otherwise it runs at once. The quantity is truncated by the int cast, so
        /// Qty 2.7 with 2 serial numbers counts as equal and asks first.
        /// </summary>
        public void IsSerialNumbersCountEqualTicketItemQty(List<SerialNumberItemViewModel> serialNumbers, TicketItemViewModel item, Action<List<SerialNumberItemViewModel>, TicketItemViewModel> updateTicketItemQtyFromSerialNumbersCount)
        {
            if (serialNumbers.Count == (int)item.Qty)
            {
                AcceptCancelMessageRequest(AppResources.ThereAreNoNewSerialNumbers,
                    () =>
                    {
                        updateTicketItemQtyFromSerialNumbersCount(serialNumbers, item); 
                    },
                    AppResources.Yes, AppResources.Cancel, AppResources.Warning);
            }
            else
                updateTicketItemQtyFromSerialNumbersCount(serialNumbers, item);
        }

        /// <summary>
        /// Pays the current ticket. On success it records closing-out events when needed, then
        /// either prints or tries the cash drawer, and starts a new ticket. On failure it reloads
        /// the repository ticket, which PayTicket leaves in place. Any exception becomes an error
        /// message and an Error status.
        /// </summary>
        public async Task<ReturnCouponResultStatus> PayCurrentTicket(bool isPrinterSelected)
        {
            try
            {
                ReturnCouponResultStatus result = await PayTicket(CurrentTicket);
                if (result == ReturnCouponResultStatus.Success)
                {
                    if (CurrentTicket.IsClosingOut)
                        await SaveOrderClosingOutEvents();
                    if (isPrinterSelected)
                    {
                        bool status = await Print();
                    }
                    else
                    {
                        await HandelOpenCashDrawer(CurrentTicket);
                    }
                    // Once per item, this switches off the ticket model's change-tracking
                    // subscription before the paid ticket is replaced by a new one.
                    for (int x = 0; x < CurrentTicket.TicketItems.Count; x++)
                    {
                        TicketItemViewModel item = CurrentTicket.TicketItems[x];
                        item = null;
                        CurrentTicket.TicketModel.SubscribeTrackChangeEvent(false);
                        for(int z = 0; z < CurrentTicket.TicketModel.TicketItems.Count; z++)
                        {
                            TicketItemModel clean = CurrentTicket.TicketModel.TicketItems[z];
                            clean = null;
                        }

                    }
                    CurrentTicket = await CreateTicket();
                }
                else
                    CurrentTicket = InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket;

                // A resulting ticket that is an opened ticket lowers the local count by one
                // without asking the server. Whatever ticket ends up current is written back to
                // the repository.
                if (CurrentTicket != null)
                {
                    if (CurrentTicket.IsOpenedTicket)
                        OpenTicketsCount--;
                    InMemoryDataRepository.CurrentTicket = CurrentTicket;
                }
                return result;
            }
            catch (Exception ex)
            {
                ErrorMessageRequest(ex.Message);
                return ReturnCouponResultStatus.Error;
            }
        }

        /// <summary>
        /// This sets the ticket, and in an exchange both halves, to the paid state before
        /// saving. The earlier state is restored when the save does not succeed.
        /// </summary>
        public async Task<ReturnCouponResultStatus> PayTicket(TicketViewModel ticket)
        {
            Nullable<int> prevState = ticket.State;

            bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;
            if (isSaleToExchange)
            {
                ExchangeTransaction.SaleReturnTicket.State = (int)TicketState.Paid;
                ExchangeTransaction.SaleTicket.State = (int)TicketState.Paid;
            }
            ticket.State = (int)TicketState.Paid;
            ReturnCouponResultStatus success = await SaveTicket(ticket);
            if (success == ReturnCouponResultStatus.Success)
            {
                // Clearing the repository ticket and the exchange on success stops
                // InitializeTicket from reloading a ticket that has already been paid.
                InMemoryDataRepository.CurrentTicket = null;
                ExchangeTransaction = null;
            }
            else
            {
                if (isSaleToExchange)
                {
                    ExchangeTransaction.SaleReturnTicket.State = prevState;
                    ExchangeTransaction.SaleTicket.State = prevState;
                }
                else
                    ticket.State = prevState;
            }

            return success;
        }

        /// <summary>
        /// Only a positive down payment produces an external operation. It debits the orders
        /// down-payment account, credits the POS card's shift-control account, is tied to the order
        /// GUID and names the order, ticket and customer in its note. CustomerGuid.Value requires a
        /// customer on the ticket. Being async void, the save result is not returned.
        /// </summary>
        private async void SaveClosingOutExternalOperation(TicketViewModel ticket)
        {
            if (ticket.OrderInfo.DownPayment > 0)
            {
                ExternalOperationModel externalOperation = new ExternalOperationModel
                {
                    Amount = ticket.OrderInfo.DownPayment,
                    IsPayment = true,
                    Type = (int)ExternalOperationType.Downpayment,
                    GenerateState = (int)TransferTicketState.Transferred,
                    RelatedToGUID = ticket.OrderInfo.GUID,
                    RelatedToType = 2,
                    DebitAccountGUID = InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID,
                    DebitAccountName = AccountsService.GetAccountName(InMemoryDataRepository.OrdersOptions.DownPaymentAccountGUID),
                    CreditAccountGUID = InMemoryDataRepository.CurrentPosCard.ShiftControlGUID,
                    CustomerGUID = ticket.CustomerGuid.Value,
                    Note = string.Format(AppResources.ClosingOutExternalOperationNote, ticket.OrderInfo.Number, ticket.Number, ticket.CustomerName)
                };
                await DataRepository.ExternalOperationService.SaveExternalOperation(externalOperation, true);
            }
        }

        /// <summary>
        /// Returns false without checking the network when no offer carries an expiring quantity.
        /// Otherwise it returns true only when the connection check fails, honouring the POS card's
        /// mix mode.
        /// </summary>
        public async Task<bool> IsInternetNotAvailableForSpecialOffer()
        {
            bool isNotAvailableForSpecialOffer = CurrentTicket.IsThereOffersWithExpireQty();
            if (isNotAvailableForSpecialOffer) isNotAvailableForSpecialOffer = !await IsConnectionAvailable(false, InMemoryDataRepository.CurrentPosCard.IsMixMode);
            return isNotAvailableForSpecialOffer;
        }

        /// <summary>
        /// Builds the ticket's offer list, then handles item-level offers when any exist, or clears
        /// item offers and handles only the ticket-level SXGD offer. When a prompt is shown,
        /// navigation to the payment page happens inside its accept callback, and the state
        /// returned here is the value held when the method returns.
        /// </summary>
        private async Task<ApplyOfferState> ApplySpecialOffer()
        {
            ApplyOfferState applyOfferState = ApplyOfferState.OfferNotApplyUserReject;
            
            CurrentTicket.PrepareTicketSpecialOffersList();

            if (CurrentTicket.TicketSpecialOffer.Count > 0)
            {
                if (await IsInternetNotAvailableForSpecialOffer())
                {
                    // Offers with expiring quantities need the server. Without a connection the
                    // user may continue offline, which drops those offers and goes on to payment.
                    AcceptCancelMessageRequest(AppResources.NoInternetToApplyOffers,
                        async () =>
                        {
                            await ApplyOfflineSpecialOffers();
                        },
                        AppResources.Ok, AppResources.Cancel, AppResources.Warning);
                }
                else
                    applyOfferState = await ApplySpecialOffersOnTicketItems();
            }
            else
            {
                DeleteSpecialOffersForTicketItems();
                // With no item offers, the result is OfferNotApplyUserReject when a
                // not-yet-accepted SXGD offer and a ticket discount are both present, and
                // ThereIsNoOfferToApply otherwise. The ticket-level offer is attempted after that
                // either way.
                bool isUserAskedForTicketOffer = CurrentTicket.ApplySpecialOfferStateforTicket != ApplyOfferState.OfferAppliedUserAccept
                    && !CurrentTicket.GetSXGDSpecialOfferGuid().IsNullOrEmpty() && CurrentTicket.IsThereTicketDiscountValue();
                applyOfferState = isUserAskedForTicketOffer ? ApplyOfferState.OfferNotApplyUserReject : ApplyOfferState.ThereIsNoOfferToApply;
                await ApplySpecialOffersForTickets();
            }

            return applyOfferState;
        }

        /// <summary>
        /// Removes offers that need live quantities, applies the ticket-level offer (with no prompt
        /// when there is a ticket discount and the station has an SXGD offer), then opens the
        /// payment page.
        /// </summary>
        private async Task ApplyOfflineSpecialOffers()
        {
            CurrentTicket.DeleteOffersHaveExpireQty();
            bool isThereTicketDiscount = CurrentTicket.IsThereTicketDiscountValue() && stationSpecialOfferManager.DoesStationHaveSXGDOffer();
            await ApplySpecialOffersForTickets(isThereTicketDiscount);
            await NavigateToPaymentPage();
        }

        /// <summary>
        /// Does nothing once the ticket-level offer has been accepted, or when the ticket has no
        /// SXGD offer GUID. Otherwise it stores the result on the ticket.
        /// </summary>
        public async Task ApplySpecialOffersForTickets(bool isShowThereTicketDiscount = false)
        {
            if (CurrentTicket.ApplySpecialOfferStateforTicket != ApplyOfferState.OfferAppliedUserAccept)
            {
                Guid specialOfferGuid = CurrentTicket.GetSXGDSpecialOfferGuid();
                if (specialOfferGuid.IsNullOrEmpty()) return;

                CurrentTicket.ApplySpecialOfferStateforTicket = await ApplySpecialOffersOnTicket(SpecialOfferType.SXGD, specialOfferGuid, isShowThereTicketDiscount);
            }
        }

        /// <summary>
        /// Asks first when a ticket discount already exists and the caller did not pre-approve it;
        /// accepting applies the offer and moves to payment. Without a prompt it applies directly
        /// and reports OfferAppliedUserAccept, or ThereIsNoOfferToApply when the offer did not
        /// apply. The callback's update to applyOfferState reaches the caller only if the callback
        /// runs before the method returns.
        /// </summary>
        private async Task<ApplyOfferState> ApplySpecialOffersOnTicket(SpecialOfferType specialOfferType, Guid specialOfferGuid, bool isShowThereTicketDiscount = false)
        {
            ApplyOfferState applyOfferState = ApplyOfferState.OfferNotApplyUserReject;
            if (!isShowThereTicketDiscount && CurrentTicket.IsThereTicketDiscountValue())
            {
                string msg = AppResources.ApplySpecialOfferOnTicketMsg;
                AcceptCancelMessageRequest(msg,
                    async () =>
                    {
                        ISpecialOffer offer = SpecialOfferFactory.Create(specialOfferType);
                        bool isAppliedOffer = await offer.ApplySpecialOffer(CurrentTicket, null, specialOfferGuid);
                        if (!isAppliedOffer) applyOfferState = ApplyOfferState.ThereIsNoOfferToApply;
                        await NavigateToPaymentPage();
                    },
                    AppResources.Ok, AppResources.Cancel, AppResources.Warning);
            }
            else
            {
                applyOfferState = ApplyOfferState.OfferAppliedUserAccept;
                ISpecialOffer offer = SpecialOfferFactory.Create(specialOfferType);
                bool isAppliedOffer = await offer.ApplySpecialOffer(CurrentTicket, null, specialOfferGuid);
                if (!isAppliedOffer) applyOfferState = ApplyOfferState.ThereIsNoOfferToApply;
            }

            return applyOfferState;
        }

        /// <summary>
        /// Existing item discounts, or a ticket discount at a station with an SXGD offer, mean
        /// applying offers would interact with manual discounts, so the user is asked; the
        /// item-discount message takes priority. Without either, offers are applied silently, and
        /// the ticket-level offer is tried only when at least one item offer was applied.
        /// </summary>
        private async Task<ApplyOfferState> ApplySpecialOffersOnTicketItems()
        {
            ApplyOfferState applyOfferState = ApplyOfferState.OfferNotApplyUserReject;

            bool isThereItemsDiscount = CurrentTicket.IsThereItemsDiscount();
            bool isThereTicketDiscount = CurrentTicket.IsThereTicketDiscountValue() && stationSpecialOfferManager.DoesStationHaveSXGDOffer();
            string msg = isThereItemsDiscount ? AppResources.ApplySpecialOfferMsg :
                        isThereTicketDiscount ? AppResources.ApplySpecialOfferOnTicketMsg :
                        string.Empty;
            if (isThereItemsDiscount | isThereTicketDiscount)
            {
                AcceptCancelMessageRequest(msg,
                        async () =>
                        {
                            await ApplySpecialOfferForEachTicketItem();
                            await ApplySpecialOffersForTickets(isThereTicketDiscount);
                            await NavigateToPaymentPage();
                        },
                        AppResources.Ok, AppResources.Cancel, AppResources.Warning);
            }
            else
            {
                await ApplySpecialOfferForEachTicketItem();
                if (CurrentTicket.TicketSpecialOffer.FirstOrDefault(s => s.IsOfferApplied) != null)
                    applyOfferState = ApplyOfferState.OfferAppliedUserAccept;
                else
                    applyOfferState = ApplyOfferState.ThereIsNoOfferToApply;
                if (applyOfferState != ApplyOfferState.ThereIsNoOfferToApply) await ApplySpecialOffersForTickets();
            }

            return applyOfferState;
        }

        /// <summary>
        /// Walks the offer list by index and applies each offer to the ticket item with the
        /// matching GUID. An offer that does not apply is cancelled to undo partial changes. A null
        /// entry ends the loop, so offers after it are not processed.
        /// </summary>
        private async Task ApplySpecialOfferForEachTicketItem()
        {
            List<TicketSpecialOffer> ticketItemSpecialOffers = CurrentTicket.TicketSpecialOffer;
            for (int i = 0; i < ticketItemSpecialOffers.Count; i++)
            {
                TicketSpecialOffer item = ticketItemSpecialOffers[i];
                if (item == null) return;
                TicketItemViewModel ticketItem = CurrentTicket.TicketItems.FirstOrDefault(t => t.GUID == item.TicketItemGuid);
                ISpecialOffer offer = SpecialOfferFactory.Create(item.SpecialOfferType);
                bool isAppliedOffer = await offer.ApplySpecialOffer(CurrentTicket, ticketItem, item.SpecialOfferGuid);
                if (!isAppliedOffer) offer.CancelSpecialOffer(CurrentTicket, ticketItem);
            }
        }

        /// <summary>
        /// Attached to ticket and item OnSpecialOffersCanceled events and called after each item
        /// add or removal. With false it does nothing.
        /// </summary>
        public void CancelSpecialOffers(bool isThereAnyChanges = true)
        {
            CancelAllSpecialOffers(isThereAnyChanges);
        }

        /// <summary>
        /// Both cancellations run before the check, so ticket-level and item-level offers are each
        /// removed, and one information message covers both. Orders get their own wording.
        /// </summary>
        private void CancelAllSpecialOffers(bool isThereAnyChanges)
        {
            if (isThereAnyChanges)
            {
                bool isCancelForTicket = CancelSpecialOfferForTicket();
                bool isCancelForTicketItem = CancelSpecialOfferForTicketItems();
                if (isCancelForTicket || isCancelForTicketItem)
                {
                    string ErrorMsg = CurrentTicket != null && CurrentTicket.IsOrder ? AppResources.CancelSpecialOfferOrder : AppResources.CancelSpecialOffers;
                    ErrorMessageRequest(AppResources.Info, ErrorMsg);
                }

            }
        }

        /// <summary>
        /// Runs only when some item is linked to an offer. It clears the offer list, cancels each
        /// item's offer and resets the item-level apply state, so offers are evaluated again at
        /// payment.
        /// </summary>
        private bool CancelSpecialOfferForTicketItems()
        {
            if (CurrentTicket.AnyTicketItemRelatedToOffer())
            {
                if (CurrentTicket.TicketSpecialOffer != null) CurrentTicket.TicketSpecialOffer.Clear();
                DeleteSpecialOffersForTicketItems();
                CurrentTicket.ApplySpecialOfferState = ApplyOfferState.ThereIsNoOfferToApply;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A ticket-level offer is present when SpecialOfferGUID is set. Removing it also resets
        /// the ticket-level apply state.
        /// </summary>
        private bool CancelSpecialOfferForTicket()
        {
            if (!CurrentTicket.SpecialOfferGUID.IsNullOrEmpty())
            {
                DeleteSpecialOffersForTicket();
                CurrentTicket.ApplySpecialOfferStateforTicket = ApplyOfferState.ThereIsNoOfferToApply;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Each item carrying an offer GUID is undone through the handler for its own offer type.
        /// The ticket argument is passed as null.
        /// </summary>
        private void DeleteSpecialOffersForTicketItems()
        {
            foreach (TicketItemViewModel ticketItem in CurrentTicket.TicketItems)
            {
                if (!ticketItem.SpecialOfferGUID.IsNullOrEmpty())
                {
                    ISpecialOffer specialOffer = SpecialOfferFactory.Create(ticketItem.SpecialOfferType);
                    specialOffer.CancelSpecialOffer(null, ticketItem);
                }
            }
        }

        private void DeleteSpecialOffersForTicket()
        {
            CurrentTicket.CancelSpecialOffer();
        }

        /// <summary>
        /// Locks items and applies rounding before leaving, which InitializeTicket undoes on
        /// return. IsCashAction takes precedence and opens the cash page; otherwise orders open the
        /// save-order page and tickets the payment page. The applied-offers toast is skipped on
        /// UWP, and near-miss offers are offered only for type 0 tickets.
        /// </summary>
        private async Task NavigateToPaymentPage()
        {
            CurrentTicket.MakeItemsReadOnly(true);
            RoundingFactory.Rounding(CurrentTicket);
            if (!IsCashAction)
            {
                if (IsOrder)
                    await App.Navigator.Navigation.PushModalAsync(new SaveOrderPage(this));
                else
                    await App.Navigator.Navigation.PushModalAsync(new PaymentPage(this, CurrentTicket));
            }
            else
                await App.Navigator.Navigation.PushModalAsync(new CashPage(this));

            if (Device.RuntimePlatform != "UWP" && CurrentTicket.AnyTicketItemRelatedToOffer())
            {
                string msg = CurrentTicket.IsOrder ? AppResources.OrderSpecialOffersApplied : AppResources.TransactionSpecialOffersApplied;
                ToastNotification.ShowToast(ToastNotificationType.Info, AppResources.SpecialOffers,
                 msg, System.TimeSpan.FromSeconds(6));
            }
            if (CurrentTicket.Type == 0)
                await ShowSpecialOfferPageCloseToApplied();
        }

        /// <summary>
        /// Collects the GUIDs of applied offers, then keeps unapplied ticket offers that are still
        /// available at the station, whose GUID was not applied elsewhere on the ticket and that
        /// ask to be notified. The popup opens when that list is non-empty or the ticket is close
        /// to an SXGD threshold; in the latter case the list passed can be empty.
        /// </summary>
        public async Task ShowSpecialOfferPageCloseToApplied()
        {
            List<Guid> specialOfferApplied = new List<Guid>();
            if (CurrentTicket.TicketSpecialOffer == null) return;
            foreach (TicketSpecialOffer tos in CurrentTicket.TicketSpecialOffer)
            {
                if (tos.IsOfferApplied && !specialOfferApplied.Contains(tos.SpecialOfferGuid))
                    specialOfferApplied.Add(tos.SpecialOfferGuid);
            }
            var specialOffers = stationSpecialOfferManager.GetSpecialOffersWithAvailableQty();
            var ticketSpecilaOfferCloseToApply = CurrentTicket.TicketSpecialOffer
                .Where(t => t.IsOfferApplied == false && specialOffers.FirstOrDefault(o => o.GUID == t.SpecialOfferGuid) != null && !specialOfferApplied.Contains(t.SpecialOfferGuid) && t.IsNotifyWhenSpecialOfferCloseToApplied).ToList();
            if ((ticketSpecilaOfferCloseToApply != null && ticketSpecilaOfferCloseToApply.Count > 0) || CheckSpecialOfferDiscountOnTicket(specialOffers))
                await PopupNavigation.Instance.PushAsync(new SpecialOffersCloseToApplyPage(ticketSpecilaOfferCloseToApply), true);
        }

        /// <summary>
        /// Returns false when the ticket already carries a ticket-level offer or the station has no
        /// SXGD offer. Otherwise the offer itself judges closeness from the ticket's two spending
        /// amounts.
        /// </summary>
        private bool CheckSpecialOfferDiscountOnTicket(List<PosSmartDevices.Models.SpecialOffers.SpecialOffer> specialOffers)
        {
            if (!CurrentTicket.SpecialOfferGUID.IsNullOrEmpty()) return false;
            var sxgdOffer = specialOffers.FirstOrDefault(o => o.Type == SpecialOfferType.SXGD);
            if (sxgdOffer == null) return false;
            return sxgdOffer.IsCloseToOffer(CurrentTicket.SpendingAmountForSGPOffer, CurrentTicket.SpendingAmount);
        }

        /// <summary>
        /// Turns the two known blocking results into their error messages. Any other result allows
        /// editing.
        /// </summary>
        private bool CheckCanEditTicket(TicketViewModel ticket)
        {
            CanEditTicketResult canEditTicketResult = ticket.CanEditTicket();
            if (canEditTicketResult == CanEditTicketResult.MaterialGCCTaxNotAssigned)
            {
                ErrorMessageRequest(AppResources.MaterialHasNoTaxCoding);
                return false;
            }
            else if (canEditTicketResult == CanEditTicketResult.CustomerGCCTaxLocationNotAssigned)
            {
                ErrorMessageRequest(AppResources.CustomerGCCTaxLocationNotAssigned);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes over a stored ticket for editing. It refuses when there is no current ticket, the
        /// current ticket has items or is an exchange sale, or the ticket fails the tax-coding
        /// checks. After that it links item handlers, makes the ticket current and, for opened
        /// tickets, marks it as being edited locally and on the server.
        /// </summary>
        public async Task<bool> EditTicket(TicketViewModel ticket)
        {
            if (CurrentTicket == null) return false;
            if (TicketItemsCount > 0 || CurrentTicket.IsSaleTicketForExchangeFromSale || CurrentTicket.IsSaleTicketForGeneralExchange)
                return false;
            if (!CheckCanEditTicket(ticket))
                return false;

            if (CanOpenNewTicketExecute())
            {
                bool isTransferred = !(InMemoryDataRepository.CurrentPosCard.IsMixMode);
                if (isTransferred)
                    isTransferred = !await IsInternetConnected();
                if (isTransferred)
                    return false;

                if (CurrentTicket.State == -1 && CurrentTicket.PreviousState == 1)
                {
                    CurrentTicket.State = (int)TicketState.Opened;
                }
                if (CurrentTicket.State == (int)TicketState.Opened)
                    CurrentTicket.PaymentDate = new DateTime(1980, 1, 1);

                ReturnCouponResultStatus processResult = await SaveTicket(CurrentTicket);
                if (processResult == ReturnCouponResultStatus.Success)
                    OpenTicketsCount = await GetOpenTicketsCount();
                else
                    return false;
            }
            // Adjacent items of the same material lock each other's unit. For example, items [A
            // unit 1, A unit 2, B] leave both A items locked and B unlocked. Every item is also
            // subscribed to this view model's handlers.
            for (int i = 0; i < ticket.TicketItems.Count; i++)
            {
                TicketItemViewModel item = ticket.TicketItems[i];
                if (i > 0)
                {
                    TicketItemViewModel prevItem = ticket.TicketItems[i - 1];
                    if (item.MatGuid == prevItem.MatGuid)
                    {
                        item.CanChangeUnit = false;
                        prevItem.CanChangeUnit = false;
                    }
                }
                SubscribeToTicketItemEvents(item);
            }
            CurrentTicket = ticket;
            InMemoryDataRepository.CurrentTicket = CurrentTicket;

            // Any relation marks the ticket as part of an exchange, so it becomes the exchange's
            // return half. Return-from-sale kinds also fetch the original sale and lock items,
            // customer and salesman.
            if (CurrentTicket.RelationType != 0)
            {
                if (ExchangeTransaction == null)
                    ExchangeTransaction = new ExchangeTransactionViewModel();
                ExchangeTransaction.SaleReturnTicket = CurrentTicket;
                if (CurrentTicket.IsReturnTicketForExchangeFromSale || CurrentTicket.IsReturnTicketReturnedFromSale)
                {
                    ExchangeTransaction.OriginalSaleTicket = PrepareTicketViewModel(await DataRepository.TicketsService.GetOrginalSaleForOpenedReturnTicket(ticket.RelatedFrom));
                    CurrentTicket.MakeItemsReadOnly(true);
                    CurrentTicket.IsCustomerChangeable = false;
                    CurrentTicket.IsSalesmanChangeable = false;
                }
            }

            // A ticket loaded without tracking gets tracking turned on and its header and items
            // stored in memory, so it survives a rebuild of this page.
            if (!InMemoryDataRepository.CurrentTicket.TrackChanges)
            {
                InMemoryDataRepository.CurrentTicket.TrackChanges = true;
                InMemoryDataRepository.CurrentTicket.SaveInMemoryTicket();
                InMemoryDataRepository.CurrentTicket.SaveInMemoryTicketItems();
            }

            // An opened ticket taken for editing gets the customer discount applied, then moves to
            // State -1 with PreviousState Opened. That pair is what InitializeTicket and
            // EditTicket recognise as open. The server update succeeds only online with a
            // connection, and its result is ignored.
            if (InMemoryDataRepository.CurrentTicket.State == (int)TicketState.Opened)
            {
                CustomerDiscRatioHandler.HandelCustomerDisc(InMemoryDataRepository.CurrentTicket);
                InMemoryDataRepository.CurrentTicket.PreviousState = (int)TicketState.Opened;
                InMemoryDataRepository.CurrentTicket.State = -1;
                bool updatestatus = await SetTicketStatus(InMemoryDataRepository.CurrentTicket);
            }
            // The taken ticket no longer counts as opened, so the count drops by one locally
            // without a server query.
            OpenTicketsCount--;
            return true;
        }

        /// <summary>
        /// Loads the locally stored new tickets and wraps each with the bill type for its type: 2
        /// sales return, 1 purchases, 3 purchases return, anything else sales. They are ordered by
        /// type then number and their items are reset. Returns null when there are none.
        /// </summary>
        public virtual List<TicketViewModel> GetNewTicket()
        {
            List<TicketViewModel> newTicketList = new List<TicketViewModel>();
            List<TicketModel> ticketList = TicketsService.GetNewTickets();

            if (ticketList == null || ticketList.Count == 0)
                return null;

            List<TicketViewModel> activeTicketList = new List<TicketViewModel>();
            foreach (TicketModel ticket in ticketList)
            {
                BillType billTypeData = ticket.Type == 2 ? InMemoryDataRepository.CurrentSalesReturnBillType :
                                        ticket.Type == 1 ? InMemoryDataRepository.CurrentPurchasesBillType :
                                        ticket.Type == 3 ? InMemoryDataRepository.CurrentPurchasesReturnBillType : InMemoryDataRepository.CurrentSalesBillType;
                TicketViewModel ticketVm = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billTypeData, (TicketType)ticket.Type, ticket);
                ticketVm.CalculateSubTotal();
                ticketVm.UpdateTicketItemsNet();

                activeTicketList.Add(ticketVm);
            }

            newTicketList = new List<TicketViewModel>(activeTicketList.OrderBy(t => t.Type).ThenBy(t => t.Number));

            if (newTicketList.Count == 0)
                return null;

            foreach (var ticket in newTicketList)
            {
                if (ticket.TicketItems != null && ticket.TicketItems.Count > 0)
                {
                    foreach (var item in ticket.TicketItems)
                    {
                        if (item != null)
                            item.Reset();
                    }

                }
            }

            return newTicketList;
        }

        /// <summary>
        /// A GUID that the service cannot find yields a fresh sales ticket instead. A found ticket
        /// is wrapped with its type's bill type and its items are reset, made editable and
        /// resubscribed. Orders lock the customer. The result is also stored as the repository's
        /// current ticket.
        /// </summary>
        public async Task<TicketViewModel> GetTicket(Guid ticketGuid)
        {
            TicketModel ticket = await DataRepository.TicketsService.GetTicket(ticketGuid);

            if (ticket == null)
            {
                return await CreateTicket();
            }

            BillType billTypeData = ticket.Type == 2 ? InMemoryDataRepository.CurrentSalesReturnBillType :
                                    ticket.Type == 1 ? InMemoryDataRepository.CurrentPurchasesBillType :
                                    ticket.Type == 3 ? InMemoryDataRepository.CurrentPurchasesReturnBillType : InMemoryDataRepository.CurrentSalesBillType;

            TicketViewModel ticketVm = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billTypeData, (TicketType)ticket.Type, ticket);
            ticketVm.CalculateSubTotal();
            ticketVm.UpdateTicketItemsNet();

            foreach (var ticketItem in ticketVm.TicketItems)
            {
                if (ticketItem != null)
                {
                    ticketItem.Reset();
                    ticketItem.IsReadOnly = false;
                    // Detaching before attaching keeps each handler attached once even if the item
                    // was subscribed before.
                    UnSubscribeToTicketItemEvents(ticketItem);
                    SubscribeToTicketItemEvents(ticketItem);
                }
            }
            if(ticketVm.IsOrder)
            {
                ticketVm.IsCustomerChangeable = false;
            }
            ticketVm.TrackChanges = true;
            return InMemoryDataRepository.CurrentTicket = ticketVm;
        }

        public virtual async Task<int> GetOpenTicketsCount()
        {
            return await DataRepository.TicketsService.GetOpenedTicketsCount(false);
        }

        /// <summary>
        /// Command handler that parks the current ticket as Opened and saves it, then reloads the
        /// opened-ticket count from the server whatever the save result.
        /// </summary>
        public virtual async void OpenNewTicket()
        {
            if (!await IsInternetConnected())
                return;

            if (CurrentTicket != null)
            {
                CurrentTicket.State = (int)TicketState.Opened;
                bool result = await AddCurrentTicketAsOpenedTicket();
                OpenTicketsCount = await GetOpenTicketsCount();
            }
        }

        /// <summary>
        /// Saves only a ticket already set to Opened. On success a new ticket replaces it and the
        /// exchange and repository ticket are cleared. Error and OpenDateInavlid get no message
        /// here because SaveTicket shows one for failures it receives from SaveTicketChanges; other
        /// failures get a generic error. Returns true only for success with a new ticket in place.
        /// </summary>
        protected async Task<bool> AddCurrentTicketAsOpenedTicket()
        {
            if (CurrentTicket != null && CurrentTicket.State == (int)TicketState.Opened)  // to avoid add the same ticket as opened mo two times while the first one still sending to the back-end.
            {
                ReturnCouponResultStatus isSucsess = await SaveTicket(CurrentTicket);
                if (isSucsess == ReturnCouponResultStatus.Success)
                {
                    CurrentTicket = await CreateTicket();
                    ExchangeTransaction = null;
                    InMemoryDataRepository.CurrentTicket = null;

                }
                else if (isSucsess != ReturnCouponResultStatus.Error && isSucsess != ReturnCouponResultStatus.OpenDateInavlid)
                    ErrorMessageRequest(AppResources.Error);

                return (isSucsess == ReturnCouponResultStatus.Success && CurrentTicket != null);
            }
            return false;
        }

        /// <summary>
        /// A blank term restores the whole list, as the same instance. Otherwise the match is a
        /// case-insensitive substring of the localized name, so "cola" matches "Diet Cola".
        /// Filtering uses only the currently loaded Materials page.
        /// </summary>
        public void FilterMaterials(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                FilteredMaterials = Materials;
            }
            else
                FilteredMaterials = new List<Material>(Materials.Where(m => m.LocalizedName.ToLower().Contains(searchTerm.ToLower())));
        }

        public int GetMaterialCountByGroup(Guid groupGuid)
        {
            return MaterialsService.GetMaterialCountByGroup(groupGuid);
        }

        public int GetMaterialCountByName(string name, Guid groupGuid)
        {
            // The group narrows the count only when the search-only-in-selected-group setting is
            // on. Otherwise Guid.Empty is passed.
            groupGuid = InMemoryDataRepository.Properties.IsSearchOnlyInSelectedMatGroup ? groupGuid : Guid.Empty;
            return MaterialsService.GetMaterialCountByName(name, groupGuid);
        }

        /// <summary>
        /// Loads one page of a group. The previous filtered list is emptied in place; when
        /// Materials and _allMaterials share that instance, as they do after a previous load, they
        /// are emptied too before all three are pointed at the new page.
        /// </summary>
        public void FilterMaterialsByGroup(int pageIndex, int rows, Guid groupGuid, bool isRtl = false)
        {
            List<Material> materials = MaterialsService.GetMaterialsPageByGroup(pageIndex, rows, groupGuid, isRtl);
            if (FilteredMaterials != null && FilteredMaterials.Count> 0)
            {
                for(int cx=0;cx < FilteredMaterials.Count; cx++)
                {
                    FilteredMaterials[cx] = null;
                }
                FilteredMaterials.Clear();
            }

            Materials = _allMaterials = materials;
            FilteredMaterials = materials;
        }

        /// <summary>
        /// Same as FilterMaterialsByGroup but searching by name, and without emptying the previous
        /// list first.
        /// </summary>
        public void FilterMaterialsByName(int pageIndex, int rows, string namefilter, bool isRtl = false, Guid? groupGuid = null)
        {
            List<Material> materials = MaterialsService.GetMaterialsPageByName(pageIndex, rows, namefilter, isRtl, groupGuid);
            Materials = _allMaterials = materials;
            FilteredMaterials = materials;
        }

        /// <summary>
        /// An opened ticket must keep at least one item, so deleting its last remaining item is
        /// refused with a message. Otherwise deletion waits for the user's confirmation.
        /// </summary>
        public void DeleteItem(TicketItemViewModel ticketItemToDelete)
        {
            if (CurrentTicket.IsOpenedTicket && CurrentTicket.TicketItems.Count < 2)
            {
                ErrorMessageRequest(AppResources.CantDeleteTicketItem);
            }
            else
                AcceptCancelMessageRequest(AppResources.TicketItemWillBeDeletedSure,
                   () =>
                   {
                       deleteTicketItem(ticketItemToDelete);
                   },
                AppResources.Yes, null, AppResources.Warning);
        }
        /// <summary>
        /// Removal fires OnTicketItemsChanged, which recalculates totals and may unlock units.
        /// Offers are cancelled because the contents changed. The item's serial numbers are
        /// released using its ticket's type. The permission header is dropped once the ticket is
        /// empty, which relies on the removal having happened first.
        /// </summary>
        public void deleteTicketItem(TicketItemViewModel ticketItemToDelete)
        {
            if (ticketItemToDelete != null)
            {
                CurrentTicket.TicketItems.Remove(ticketItemToDelete);
                CancelSpecialOffers();
                CleanTicketItemSerialNumbers(ticketItemToDelete, ticketItemToDelete.Ticket.Type);
                // Remove empty permission header
                DeleteTicketPermission();
                ticketItemToDelete.OnTicketItemDeleted -= DeleteItem;
                ticketItemToDelete = null;
            }
        }

        /// <summary>
        /// Keeps the ticket's record permissions while it still has items.
        /// </summary>
        private void DeleteTicketPermission()
        {
            if (CurrentTicket.TicketItems.Count > 0)
                return ;

            OperationPermissionsService.DeleteRecordPermissions(CurrentTicket.Guid);
        }

        /// <summary>
        /// Lets the user drop an item whose serial numbers are missing. The callback runs only on
        /// Yes.
        /// </summary>
        public void DeleteForLackSerialNumbers(Action<TicketItemViewModel> emptySerialNumbers, TicketItemViewModel ticketItem)
        {
            AcceptCancelMessageRequest(AppResources.DeleteItemForLackSerialNumber,
                   () =>
                   {
                       emptySerialNumbers(ticketItem); 
                   },
                AppResources.Yes, AppResources.Cancel, AppResources.Warning);
        }

        /// <summary>
        /// A null material fails silently. With the GCC tax system off every material passes. With
        /// it on, a material without a tax coding is refused with a message.
        /// </summary>
        public bool CheckGCCTax(Material material)
        {
            if (material == null)
                return false;
            else if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable == false)
                return true;
            else if (material.TaxCoding != (int)GCCTaxCoding.None)
                return true;
            else
            {
                ErrorMessageRequest(AppResources.NoGCCTaxCoding);
                return false;
            }
        }

        private bool CheckTicketIsClosingOut()
        {
            return CurrentTicket.IsClosingOut;
        }

        /// <summary>
        /// An empty GUID returns null without a lookup.
        /// </summary>
        public Material GetMaterialByGuid(Guid materialGuid)
        {
            Material model = null;
            if (materialGuid.IsNullOrEmpty())
                return model;
            model = MaterialsService.GetMaterialByGuid(materialGuid);
            return model;
        }

        /// <summary>
        /// Returns true when the material is not on the return ticket, or when it is there in the
        /// requested unit. It returns false only when the return ticket has the material solely in
        /// other units. For example, a return of A in Unit2 makes adding A in Unit1 false.
        /// </summary>
        private bool IsSameMatExistInDifferentUnit(ObservableCollection<TicketItemViewModel> returnTicketItems, Guid materialGuid, MaterialUnit unitType = MaterialUnit.DefaultUnit)
        {
            if (returnTicketItems.FirstOrDefault(ti => ti.MatGuid == materialGuid) == null)
                return true;
            else
            {
                foreach (var item in returnTicketItems)
                {
                    if (item.MatGuid == materialGuid && item.UnitType == unitType)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds a material, or raises the quantity of an existing line with the same material and
        /// unit, and returns the line, or null when refused. It refuses a missing material or
        /// ticket, a closing-out ticket, a failed tax check, and return tickets of
        /// exchange-from-sale or return-from-sale kind. A qty of 0 means one unit on the normal
        /// path.
        /// </summary>
        public TicketItemViewModel AddItem(Guid materialGuid, MaterialUnit unitType = MaterialUnit.DefaultUnit, float qty = 0)
        {
            Material material = MaterialsService.GetMaterialByGuid(materialGuid);
            TicketItemViewModel ticketItem = null;
            if (material == null || CurrentTicket == null)
                return null;
            else if (CheckTicketIsClosingOut())
                return null;
            else if (!CheckGCCTax(material))
                return null;
            else if (CurrentTicket.IsReturnTicketForExchangeFromSale || CurrentTicket.IsReturnTicketReturnedFromSale)
                return null;
            else
            {
                // In the sale half of an exchange, a material that is on the return ticket must
                // use the returned unit, and its sale line is capped at the returned quantity. A
                // material not on the return ticket falls through to the normal path.
                if (CurrentTicket.IsExchangeSaleTicket)
                {
                    ObservableCollection<TicketItemViewModel> returnTicketItems = ExchangeTransaction.SaleReturnTicket.TicketItems;
                    if (returnTicketItems != null)
                    {
                        TicketItemViewModel ReturnTicketItem = returnTicketItems.FirstOrDefault(ti => ti.MatGuid == materialGuid && ti.UnitType == unitType);
                        bool isMaterialAlreadyAddedInSalesTicket = CurrentTicket.TicketItems.FirstOrDefault(t => t.MatGuid == materialGuid && t.UnitType == unitType) != null;
                        bool isSameMatExistsWithoutSameUnit = returnTicketItems.FirstOrDefault(t => t.MatGuid == materialGuid && t.UnitType != unitType) != null;
                        if (!IsSameMatExistInDifferentUnit(returnTicketItems, materialGuid, unitType))
                        {
                            ErrorMessageRequest(AppResources.SalesunitMustBeSameReturnUnit);
                            return ticketItem;
                        }
                        if (!isMaterialAlreadyAddedInSalesTicket)
                        {
                            if (ReturnTicketItem != null)
                            {
                                // First sale line for a returned material: priced at the return's
                                // net unit price and capped through ExchangedQty. For example, a
                                // return line with NetPrice 30 and Qty 3 gives Price 10. Qty takes
                                // qty as passed, so 0 stays 0 here, unlike the normal path.
                                ticketItem = TicketItemViewModel.Create(CurrentTicket, material, CurrentTicket.BillTypeData,CurrentTicket.toastNotificator,CurrentTicket.runtimePlatformChecker);
                                unitType = ReturnTicketItem.UnitType;
                                ticketItem.CanChangeUnit = false;
                                ticketItem.IsSwitchedItem = true;
                                ticketItem.ExchangedQty = ReturnTicketItem.Qty;
                                ticketItem.Qty = qty;
                                ticketItem.UnitType = unitType;
                                InitializeTicketItem(ticketItem);
                                // Price is set after InitializeTicketItem so the value from the
                                // return wins over whatever initialization sets, and IsManualPrice
                                // marks it as entered by hand.
                                ticketItem.Price = ReturnTicketItem.NetPrice / ReturnTicketItem.Qty;
                                ticketItem.IsManualPrice = 1;

                                InsertAccordingToUnit(ticketItem, materialGuid, unitType);
                                return ticketItem;
                            }
                        }
                        else
                        {
                            if (ReturnTicketItem != null)
                            {
                                ticketItem = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == materialGuid && ti.UnitType == unitType);
                                if (ticketItem != null)
                                {
                                    // An existing switched line refreshes its cap from the return
                                    // line and gains qty, or 1 when qty is 0.
                                    // OnTicketItemPropertyChanged pulls it back to the cap if this
                                    // exceeds it.
                                    ticketItem.ExchangedQty = ReturnTicketItem.Qty;
                                    ticketItem.Qty += qty == 0 ? 1 : qty;
                                    CalculateSubTotal();
                                    return ticketItem;
                                }
                            }
                        }
                    }
                }
                if (ticketItem == null)
                    ticketItem = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == materialGuid && ti.UnitType == unitType);
                if (ticketItem != null)
                {
                    // Before raising the quantity, any price or tax change since the last sync is
                    // offered to the user; cancelling restores the quantity read here.
                    CheckItemChangesFromLastSync(ticketItem, ticketItem.Qty);
                    ticketItem.Qty += qty == 0 ? 1 : qty;
                    CalculateSubTotal();
                }
                else
                {
                    ticketItem = TicketItemViewModel.Create(CurrentTicket, material, CurrentTicket.BillTypeData,CurrentTicket.toastNotificator,CurrentTicket.runtimePlatformChecker);
                    // DefaultUnit is resolved to the material's actual default unit before the
                    // line is created, so lines of the same material compare by a real unit.
                    unitType = unitType == MaterialUnit.DefaultUnit ? ticketItem.Material.GetActualDefaultUnit() : unitType;
                    ticketItem.Qty = qty == 0 ? 1 : qty;
                    ticketItem.UnitType = unitType;
                    InitializeTicketItem(ticketItem);
                    InsertAccordingToUnit(ticketItem, materialGuid, unitType);
                }

                // The first item on a fresh ticket also makes it the repository's current ticket,
                // if none is set, so it is restored on a page rebuild.
                if (InMemoryDataRepository.CurrentTicket == null)
                    InMemoryDataRepository.CurrentTicket = CurrentTicket;

                // Any change to the contents invalidates applied offers, which are removed and
                // re-evaluated at payment.
                CancelSpecialOffers();
                return ticketItem;
            }
        }

        /// <summary>
        /// With exactly one barcode match, one unit of it is added in the barcode's unit. With
        /// several, nothing is added and the matches are returned for the caller to choose.
        /// addedTicketItem stays null unless an item was added. MatUnit must have a value.
        /// </summary>
        public List<MatExBarcode> AddItemByBarcode(string barcode, out TicketItemViewModel addedTicketItem)
        {
            addedTicketItem = null;
            List<MatExBarcode> matexsbarcodes = GetMaterialInfoByBarcode(barcode);
            if (matexsbarcodes == null || matexsbarcodes.Count == 0)
                return null;

            if (matexsbarcodes.Count == 1)
                addedTicketItem = AddItem(matexsbarcodes[0].MatGuid, (MaterialUnit)matexsbarcodes[0].MatUnit.Value, 1);

            return matexsbarcodes;
        }

        /// <summary>
        /// Single quotes are removed from the barcode before the lookup, and the count of matches
        /// is classified as none, one or duplicated.
        /// </summary>
        public List<MatExBarcode> GetBarcodeItems(string barcode, out MaterialBarcodeResult result)
        {
            List<MatExBarcode> matexsbarcodes = GetMaterialInfoByBarcode(barcode.Replace("\'", ""));
            if (matexsbarcodes == null || matexsbarcodes.Count == 0)
            {
                result = MaterialBarcodeResult.NoMaterial;
            }
            else if (matexsbarcodes.Count == 1)
            {
                result = MaterialBarcodeResult.OneMaterial;
            }
            else
                result = MaterialBarcodeResult.DublicatedMaterials;
            return matexsbarcodes;
        }

        /// <summary>
        /// Takes the first match even when several share the barcode. With no match it shows a
        /// message and returns null.
        /// </summary>
        public Material GetSelectedMaterialByBarcode(string barcode, bool searchSubItem = false)
        {
            List<MatExBarcode> matexsbarcodes = GetMaterialInfoByBarcode(barcode);
            if (matexsbarcodes == null || matexsbarcodes.Count == 0)
            {
                ErrorMessageRequest(AppResources.NoResultFound);
                return null;
            }
            else if (matexsbarcodes.Count >= 1)
                return GetSelectedMaterialByGuid(matexsbarcodes[0].MatGuid, searchSubItem);
            else
                return null;
        }
        /// <summary>
        /// Serial-numbered materials go through the related-sale path, which carries their serial
        /// numbers onto the line. Others are added with their chosen unit and quantity.
        /// </summary>
        public void AddItems(List<MaterialCellViewItem> items)
        {
            foreach (MaterialCellViewItem materialItem in items)
            {
                if (materialItem.HasSerialNumbers)
                {
                    AddItemFromRelatedSaleWithSerialNumber(materialItem);
                }
                else
                    AddItem(materialItem.GUID, materialItem.Unit, materialItem.Quantity);
            }
        }

        /// <summary>
        /// Serial-numbered items are kept in Unit1. An existing Unit1 line receives each serial
        /// number and one more unit per number. Otherwise a new line is added with quantity equal
        /// to the number of serials, e.g. 3 serials give Qty 3. Each serial is also registered in
        /// the duplicate-check store.
        /// </summary>
        private void AddItemFromRelatedSaleWithSerialNumber(MaterialCellViewItem materialCellViewItem)
        {
            TicketItemViewModel ticketItem;
            if (IsTicketItemAlreadyAdded(materialCellViewItem.GUID, MaterialUnit.Unit1))
            {
                TicketItemViewModel alreadyAssociatedItem = GetTciketItem(materialCellViewItem.GUID);
                foreach (SerialNumberItemViewModel serialNumberItem in materialCellViewItem.SerialNumbers)
                {
                    serialNumberItem.SerialNumber.TicketItemGUID = alreadyAssociatedItem.GUID;
                    alreadyAssociatedItem.SerialNumbers.Add(serialNumberItem.SerialNumber);
                    alreadyAssociatedItem.Qty++;
                    InsertRelatedSaleSerialNumber(serialNumberItem.SerialNumber.SN, materialCellViewItem.GUID);
                }
            }
            else
            {
                ticketItem = AddItem(materialCellViewItem.GUID, MaterialUnit.Unit1, materialCellViewItem.SerialNumbers.Count);
                // AddItem can refuse the material (closing-out ticket, tax coding, return ticket).
                // The serial numbers are then not registered.
                if (ticketItem == null)
                    return;
                foreach (SerialNumberItemViewModel serialNumberItem in materialCellViewItem.SerialNumbers)
                {
                    serialNumberItem.SerialNumber.TicketItemGUID = ticketItem.GUID;
                    InsertRelatedSaleSerialNumber(serialNumberItem.SerialNumber.SN, materialCellViewItem.GUID);
                }
                ticketItem.SerialNumbers = materialCellViewItem.SerialNumbers.Select(s => s.SerialNumber).ToList();
            }
        }

        /// <summary>
        /// Registers the serial number under the material as used on a sales ticket, so the
        /// duplicate check can see it.
        /// </summary>
        private void InsertRelatedSaleSerialNumber(string sn, Guid materialGuid)
        {
            SNCheckDuplicateService.Insert(new SNTempInserted { SN = sn, MatGuid = materialGuid, TicketType = (int)TicketType.Sales });
        }

        /// <summary>
        /// Replaces the line with the given material and unit by the chosen items. The removal goes
        /// through deleteTicketItem, so offers are cancelled and serial numbers released. Nothing
        /// happens when no such line exists.
        /// </summary>
        public void ReplaceItem(Guid itemToReplaced, MaterialUnit itemUnitType, List<MaterialCellViewItem> items)
        {
            TicketItemViewModel ticketItem = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == itemToReplaced && ti.UnitType == itemUnitType);
            if (ticketItem == null)
                return;
            deleteTicketItem(ticketItem);
            AddItems(items);
        }

        /// <summary>
        /// One grid cell per barcode match, with quantity 0. For materials without serial numbers,
        /// AddItem later turns 0 into one unit. Each material must exist and have SNFlag and
        /// MatUnit set.
        /// </summary>
        public List<MaterialCellViewItem> GetMaterialsItemsFromBarcodeList(List<MatExBarcode> materials)
        {
            List<MaterialCellViewItem> items = new List<MaterialCellViewItem>();
            foreach (MatExBarcode matEx in materials)
            {
                Material material = MaterialsService.GetMaterialByGuid(matEx.MatGuid);
                items.Add(new MaterialCellViewItem
                {
                    GUID = matEx.MatGuid,
                    BackgroundImage = material.BackgroundImage,
                    LocalizedName = material.LocalizedName,
                    Unit = (MaterialUnit)matEx.MatUnit.Value,
                    Quantity = 0,
                    HasSerialNumbers = material.SNFlag.Value
                });
            }
            return items;
        }

        /// <summary>
        /// For compound materials the check looks for a line of any component in the given unit
        /// rather than the compound itself.
        /// </summary>
        public bool IsTicketItemAlreadyAdded(Guid matGuid, MaterialUnit unitType, bool isCompound = false)
        {
            TicketItemViewModel oldTicketItem = null;

            if (isCompound)
            {
                oldTicketItem = GetTciketCompoundItem(matGuid, unitType);
            }
            else
                oldTicketItem = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == matGuid && ti.UnitType == unitType);

            return oldTicketItem != null;
        }

        /// <summary>
        /// Collects the ticket lines whose material is one of the compound's components and returns
        /// the first of them in the requested unit, or null when the service returns no components
        /// or none match.
        /// </summary>
        public TicketItemViewModel GetTciketCompoundItem(Guid matGuid, MaterialUnit unitType)
        {
            TicketItemViewModel ti = null;

            List<Material> subitems = null;

            subitems = MaterialsService.GetCompoundMaterialsByGuid(matGuid, true);

            if (subitems != null)
            {
                var list = CurrentTicket.TicketItems.Where(ticketItemModel => subitems.Any(subItemModel => subItemModel.GUID == ticketItemModel.MatGuid)).ToList();

                if (list != null)
                    ti = list.FirstOrDefault(t => t.UnitType == unitType);
            }

            return ti;
        }

        /// <summary>
        /// Returns the first line of the material in any unit, or null.
        /// </summary>
        public TicketItemViewModel GetTciketItem(Guid matGuid)
        {
            TicketItemViewModel tic = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == matGuid);

            return tic;
        }

        /// <summary>
        /// Builds the selection cells for cross-sale suggestions in each material's actual default
        /// unit with quantity 0. SNFlag must have a value.
        /// </summary>
        public List<MaterialCellViewItem> GetMaterialsItemsFromCrossSaleList(List<Material> crossmaterials)
        {
            List<MaterialCellViewItem> items = new List<MaterialCellViewItem>();

            foreach (Material m in crossmaterials)
            {
                items.Add(new MaterialCellViewItem
                {
                    GUID = m.GUID,
                    BackgroundImage = m.BackgroundImage,
                    LocalizedName = m.LocalizedName,
                    Unit = m.GetActualDefaultUnit(),
                    Quantity = 0,
                    LocalizedCompositionName = m.CompositionNameLocale,
                    HasSerialNumbers = m.SNFlag.Value
                });
            }
            return items;
        }

        /// <summary>
        /// Same cell shape as the cross-sale list, built for up-sale suggestions.
        /// </summary>
        public List<MaterialCellViewItem> GetMaterialsItemsFromUpSaleList(List<Material> upMaterials)
        {
            List<MaterialCellViewItem> items = new List<MaterialCellViewItem>();

            foreach (Material m in upMaterials)
            {
                items.Add(new MaterialCellViewItem
                {
                    GUID = m.GUID,
                    BackgroundImage = m.BackgroundImage,
                    LocalizedName = m.LocalizedName,
                    Unit = m.GetActualDefaultUnit(),
                    Quantity = 0,
                    LocalizedCompositionName = m.CompositionNameLocale,
                    HasSerialNumbers = m.SNFlag.Value
                });
            }
            return items;
        }

        public Material GetSelectedMaterialByGuid(Guid matGuid, bool searchSubItem = false)
        {
            Material material = MaterialsService.GetMaterialByGuid(matGuid);
            return material;
        }

        /// <summary>
        /// Keeps lines of one material together and ordered by unit. The first line of a material
        /// is appended. Later ones lock unit changes; Unit1 goes before the first existing line and
        /// Unit3 after the last. Other units go after the first line if it is Unit1, else before
        /// it. For example [A-U1, A-U3] plus A-U2 gives [A-U1, A-U2, A-U3]. Only this reorder path
        /// renumbers the lines.
        /// </summary>
        private void InsertAccordingToUnit(TicketItemViewModel ticketItem, Guid materialGuid, MaterialUnit unitType)
        {
            TicketItemViewModel oldtiM = CurrentTicket.TicketItems.FirstOrDefault(ti => ti.MatGuid == materialGuid);
            if (oldtiM == null)
            {
                CurrentTicket.TicketItems.Add(ticketItem);
            }
            else
            {
                ticketItem.CanChangeUnit = false;

                if (unitType == MaterialUnit.Unit1)
                {
                    int index = CurrentTicket.TicketItems.IndexOf(oldtiM);

                    oldtiM.CanChangeUnit = false;
                    CurrentTicket.TicketItems.Insert(index, ticketItem);
                }
                else if (unitType == MaterialUnit.Unit3)
                {
                    var item = CurrentTicket.TicketItems.LastOrDefault(ti => ti.MatGuid == materialGuid);

                    int index = CurrentTicket.TicketItems.IndexOf(item);

                    item.CanChangeUnit = false;
                    CurrentTicket.TicketItems.Insert(index + 1, ticketItem);
                }
                else
                {
                    int index = CurrentTicket.TicketItems.IndexOf(oldtiM);
                    oldtiM.CanChangeUnit = false;

                    if (oldtiM.UnitType == MaterialUnit.Unit1)
                        CurrentTicket.TicketItems.Insert(index + 1, ticketItem);
                    else
                        CurrentTicket.TicketItems.Insert(index, ticketItem);
                }
                UpdateTicketItemsNumber();
            }
        }

        private void UpdateTicketItemsNumber()
        {
            if (CurrentTicket == null || CurrentTicket.TicketItems == null) return;
            for (int i = 0; i < CurrentTicket.TicketItems.Count(); i++)
            {
                CurrentTicket.TicketItems[i].Number = i + 1;
            }
        }

        #endregion

        #region CustomEvents

        /// <summary>
        /// Subscribes before Initialize, so property changes that Initialize raises already reach
        /// OnTicketItemPropertyChanged and update the ticket totals. The POS card's price type
        /// selects the starting price.
        /// </summary>
        public void InitializeTicketItem(TicketItemViewModel ticketItem)
        {
            SubscribeToTicketItemEvents(ticketItem);
            ticketItem.Initialize(InMemoryDataRepository.CurrentPosCard.PriceType);
        }

        /// <summary>
        /// Detaching first makes repeated calls leave each handler attached once; removing a
        /// handler that is not attached does nothing in C#.
        /// </summary>
        public void SubscribeToTicketItemEvents(TicketItemViewModel ticketItem)
        {
            UnSubscribeToTicketItemEvents(ticketItem);
            ticketItem.OnTicketItemDeleted += DeleteItem;
            ticketItem.OnSpecialOffersCanceled += CancelSpecialOffers;
            ticketItem.PropertyChanged += OnTicketItemPropertyChanged;
        }

        public void UnSubscribeToTicketItemEvents(TicketItemViewModel ticketItem)
        {
            ticketItem.OnTicketItemDeleted -= DeleteItem;
            ticketItem.OnSpecialOffersCanceled -= CancelSpecialOffers;
            ticketItem.PropertyChanged -= OnTicketItemPropertyChanged;
        }

        /// <summary>
        /// Changes to an item's value or net prices refresh the exchange sale figures and subtotal.
        /// Changes to quantities, price, discount or addition also recompute the item's net and the
        /// ticket's related values.
        /// </summary>
        private void OnTicketItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TicketItemViewModel item = sender as TicketItemViewModel;
            if (e.PropertyName == "Value" || e.PropertyName == "NetPrice" || e.PropertyName == "NetPriceWithTax")
            {
                if (CurrentTicket.IsExchangeSaleTicket && ExchangeTransaction != null)
                {
                    ExchangeSaleNet = ExchangeTransaction.GetSaleTicketNet();
                    OnPropertyChanged("ExchangeSaleNetWithoutTax");
                    OnPropertyChanged("ExchangeSaleNetWithoutTaxAndSGPDiscounts");
                    OnPropertyChanged("ExchangeSaleNetWithoutTaxAndWithOutDiscount");
                }
                CalculateSubTotal();
            }


            if (e.PropertyName == "AdditionValue"
                || e.PropertyName == "DiscountValue"
                || e.PropertyName == "Qty" || e.PropertyName == "Price" || e.PropertyName == "PresentQty")
            {
                // A switched exchange line cannot exceed the returned quantity. For example, with
                // ExchangedQty 2, setting Qty 3 shows an error and puts 2 back; that reset raises
                // Qty again and then passes this check.
                if (item.IsSwitchedItem == true && item.Qty > item.ExchangedQty)
                {
                    ErrorMessageRequest(AppResources.QuantityCannotIncreased);
                    item.Qty = item.ExchangedQty;
                }

                CurrentTicket.UpdateTicketItemsNet(sender as TicketItemViewModel);
                CurrentTicket.UpdateValuesRelatedToTicketItemsChanges();
            }
        }

        private bool isThereActiveSpecialOffer()
        {
            return stationSpecialOfferManager.IsThereActiveSpecialOffer();
        }

        /// <summary>
        /// True for an order not in State -1 that carries a ticket-level or item-level offer while
        /// the station still has active offers.
        /// </summary>
        public bool CheckReApplySpecialOfferOnSavedOrder()
        {
            bool condition = CurrentTicket.State != -1 && (!CurrentTicket.SpecialOfferGUID.IsNullOrEmpty() || CurrentTicket.TicketItems.Any(ti => ti.SpecialOfferGUID != Guid.Empty));
            return IsOrder && condition && isThereActiveSpecialOffer();
        }

        /// <summary>
        /// Only type 0 tickets at a station with active offers are considered. Offers are applied
        /// unless item offers were already accepted on a ticket that is not an opened ticket, but a
        /// ticket-level offer that is not yet accepted at a station with SXGD offers forces them to
        /// be applied anyway.
        /// </summary>
        public async Task HandleTicketSpecialOffers()
        {
            if (CurrentTicket.Type == 0 && isThereActiveSpecialOffer())
            {
                bool DoesStationHaveSXGDOffer = stationSpecialOfferManager.DoesStationHaveSXGDOffer();
                if (!(CurrentTicket.IsOpenedTicket == false && CurrentTicket.ApplySpecialOfferState == ApplyOfferState.OfferAppliedUserAccept)
                    || (CurrentTicket.ApplySpecialOfferStateforTicket != ApplyOfferState.OfferAppliedUserAccept && DoesStationHaveSXGDOffer))
                    await ApplySpecialOfferOnCurrentTicket();
            }
        }

        public async Task ApplySpecialOfferOnCurrentTicket()
        {
            CurrentTicket.ApplySpecialOfferState = await ApplySpecialOffer();
        }
        #endregion

        #region Exchange Trasaction

        /// <summary>
        /// Recomputes the subtotal, then copies the four exchange sale figures onto the ticket;
        /// each is 0 outside an exchange sale. Reading ExchangeSaleNet also writes the ticket's
        /// ExchangeSaleTicketNet. Finally the button texts are refreshed.
        /// </summary>
        public void CalculateSubTotal()
        {
            CurrentTicket.CalculateSubTotal();

            OnPropertyChanged("ExchangeSaleNet");

            CurrentTicket.ExchangeSaleTicketNet = ExchangeSaleNet;
            CurrentTicket.ExchangeSaleNetWithoutTax = ExchangeSaleNetWithoutTax;
            CurrentTicket.ExchangeSaleNetWithoutTaxAndSGPDiscounts = ExchangeSaleNetWithoutTaxAndSGPDiscounts;
            CurrentTicket.ExchangeSaleNetWithoutTaxAndWithOutDiscount = ExchangeSaleNetWithoutTaxAndWithOutDiscount;

            UpdateTicketPropertiesText();
        }

        /// <summary>
        /// Returns true when the caller may continue to payment. The return half of an exchange is
        /// turned into its sale half and returns false, so the user first fills the sale side. On
        /// the sale half, a negative ExchangeSaleNet, with sales below returns, is refused unless
        /// the options allow it; for example -20 with the option off shows a message and returns
        /// false.
        /// </summary>
        public async Task<bool> HandleExchangeTransaction()
        {
            if (CurrentTicket == null)
                return false;

            bool isReturnedSalesExchange = CurrentTicket.IsExchangeReturnTicket;
            bool isSalesExchange = CurrentTicket.IsExchangeSaleTicket;
            bool isAllowExchangeWithLessReturnsValue = InMemoryDataRepository.ReturenedSalesOptions.bAllowExchangeWithLessPrice;

            if (isReturnedSalesExchange)
            {
                if (!await HandleSaleToExchangeTransaction())
                    ErrorMessageRequest(AppResources.ErrorHasOccurred);
                return false;
            }

            if (isSalesExchange)
            {
                if (ExchangeSaleNet < 0 && !isAllowExchangeWithLessReturnsValue)
                {
                    ErrorMessageRequest(AppResources.SalesMustGreaterThanReturns);
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// With the GCC tax system on, general returns are refused while the general-return option
        /// is enabled.
        /// </summary>
        private bool CheckGeneralReturnForGCCTax()
        {
            if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable && InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralReturn)
            {
                ErrorMessageRequest(AppResources.DontAllowGeneralExchangeAndReturnForGccTax);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule for general exchanges under the GCC tax system.
        /// </summary>
        private bool CheckGeneralExchangeForGCCTax()
        {
            if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable && InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralExchage)
            {
                ErrorMessageRequest(AppResources.DontAllowGeneralExchangeAndReturnForGccTax);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the current ticket into a plain returned-sales ticket, dropping any order changes
        /// and closing-out, and refreshes its number. When returns from a sale are allowed it is
        /// then marked return-from-sale and the page is asked to show the sale picker.
        /// </summary>
        public void HandelReturnedSaleTicket()
        {
            if (!CheckGeneralReturnForGCCTax()) return;
            
            ResetOrderChanges();

            CurrentTicket.Type = (int)TicketType.ReturnedSales;
            CurrentTicket.RelationType = TicketRelationType.None;
            CurrentTicket.IsClosingOut = false;
            TicketTypeChanged();
                        
            if (InMemoryDataRepository.ReturenedSalesOptions.bAllowReturnFromSales)
            {
                CurrentTicket.RelationType = TicketRelationType.ReturnFromSale;
                ShowExchangeFromSalePage();
            }
        }

        /// <summary>
        /// General exchange wins when both options are on. Otherwise an exchange-from-sale option
        /// opens the sale picker. With neither, only the order changes and closing-out flag are
        /// reset.
        /// </summary>
        public void HandelExchangeFromSaleTicket()
        {
            if (!CheckGeneralExchangeForGCCTax()) return;
            
            ResetOrderChanges();
            
            CurrentTicket.IsClosingOut = false;
            if (InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralExchage)
            {
                CurrentTicket.RelationType = TicketRelationType.GeneralExchange;
                GenerateExchangeTransaction();
            }
            else if (InMemoryDataRepository.ReturenedSalesOptions.bAllowExchangeFromSales)
            {
                CurrentTicket.RelationType = TicketRelationType.ExchangeFromSale;
                ShowExchangeFromSalePage();
            }
        }
        /// <summary>
        /// async void, and it rebuilds the exchange with a new return ticket whenever general
        /// exchange is allowed or no usable exchange exists. Without a selected sale, the return
        /// ticket becomes current as a general exchange, and any tracked current or repository
        /// ticket is discarded. With a selected sale, the return ticket is filled from it.
        /// </summary>
        public async void GenerateExchangeTransaction(TicketViewModel SelectedTicket = null)
        {
            if (InMemoryDataRepository.ReturenedSalesOptions.bAllowGeneralExchage ||
                InMemoryDataRepository.ExchangeTransaction == null || ExchangeTransaction == null ||
                ExchangeTransaction.SaleReturnTicket == null)
            {
                InMemoryDataRepository.ExchangeTransaction = ExchangeTransaction = new ExchangeTransactionViewModel();
                ExchangeTransaction.SaleReturnTicket = await CreateTicket(TicketType.ReturnedSales);
            }
            if (ExchangeTransaction.SaleReturnTicket != null)
            {
                if (SelectedTicket == null)
                {
                    ExchangeTransaction.SaleReturnTicket.RelationType = TicketRelationType.GeneralExchange;
                    if(CurrentTicket != null && CurrentTicket.TrackChanges)
                    {
                        CurrentTicket.State = DiscardedTicketState;
                        CurrentTicket.TrackChanges = false;
                    }

                    if (InMemoryDataRepository.CurrentTicket != null && InMemoryDataRepository.CurrentTicket.TrackChanges)
                    {
                        InMemoryDataRepository.CurrentTicket.State = DiscardedTicketState;
                        InMemoryDataRepository.CurrentTicket.TrackChanges = false;
                    }
                    InMemoryDataRepository.CurrentTicket = CurrentTicket = ExchangeTransaction.SaleReturnTicket;
                }
                else
                {
                    bool result = await IntializeSaleRteurnForExchangeFromSaleTicket(SelectedTicket);
                }
            }
            TicketTypeChanged();
        }

        /// <summary>
        /// Fills the exchange's return ticket from a selected sale: items with QtyToReturn &gt; 0
        /// become return lines, and customer, salesman and the sale's links are copied. With no
        /// such items, the return ticket shares the current ticket's items collection. isCanceled
        /// also discards the tickets being left. Returns true only when the server call that
        /// restores an opened ticket's state ran and succeeded.
        /// </summary>
        public async Task<bool> IntializeSaleRteurnForExchangeFromSaleTicket(TicketViewModel SelectedTicket, bool isCanceled = false)
        {
            bool result = false;
            if (SelectedTicket == null || SelectedTicket.TicketItems == null) return result;
            List<TicketItemViewModel> ticketItems = SelectedTicket.TicketItems.Where(i => i.QtyToReturn > 0).ToList();
            TicketViewModel saleReturnTicket = ExchangeTransaction.SaleReturnTicket;
            if (saleReturnTicket == null) return result;
            saleReturnTicket.RelationType = CurrentTicket.RelationType;
            saleReturnTicket.IsCustomerChangeable = false;
            saleReturnTicket.IsSalesmanChangeable = false;
            saleReturnTicket.IsDiscountPercentage = false;
            if (ticketItems != null && ticketItems.Count > 0)
            {
                saleReturnTicket.CustomerGuid = SelectedTicket.CustomerGuid == null ? Guid.Empty : SelectedTicket.CustomerGuid.Value;
                saleReturnTicket.CustomerName = SelectedTicket.CustomerName;
                saleReturnTicket.SalesmanGuid = SelectedTicket.SalesmanGuid;
                saleReturnTicket.SalesmanName = SelectedTicket.SalesmanName;
                saleReturnTicket.RelatedFrom = SelectedTicket.Guid;
                saleReturnTicket.RelatedFromInfo = SelectedTicket.Code;
                saleReturnTicket.TotalDiscountFromReturnedSale = SelectedTicket.ReturnedTotalDiscount;
                ExchangeTransaction.OriginalSaleTicket = SelectedTicket;
                saleReturnTicket.TicketItems = CreateRetrurnedTicketItemsFromSale(ExchangeTransaction.SaleReturnTicket, ticketItems, SelectedTicket.IsTaxReturned);
            }
            else
                saleReturnTicket.TicketItems = CurrentTicket.TicketItems;
            saleReturnTicket.MakeItemsReadOnly(true);
            saleReturnTicket.SetDiscountValue(SelectedTicket.ReturnedTotalDiscount);

            if (isCanceled)
            {
                if (CurrentTicket != null && CurrentTicket.TrackChanges)
                {
                    // A ticket that was opened before being taken for editing gets its server
                    // state put back to Opened first, in online mode only. It is discarded locally
                    // only if that call succeeds.
                    if (CurrentTicket.PreviousState == 1 && InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsOnlineMode)
                    {
                        CurrentTicket.State = (int)TicketState.Opened; // some ticket can be added as opened
                        result = await DataRepository.TicketsService.SetTicketAttributeValue(CurrentTicket.Guid, "STATE", Convert.ToString((int)TicketState.Opened));
                        if (result)
                        {
                            CurrentTicket.State = DiscardedTicketState;
                            CurrentTicket.TrackChanges = false;
                        }
                    }
                    else
                    {
                        CurrentTicket.State = DiscardedTicketState;
                        CurrentTicket.TrackChanges = false;
                    }
                }
                if (InMemoryDataRepository.CurrentTicket != null && InMemoryDataRepository.CurrentTicket.TrackChanges)
                {
                    InMemoryDataRepository.CurrentTicket.State = DiscardedTicketState;
                    InMemoryDataRepository.CurrentTicket.TrackChanges = false;
                }
            }
            // The return ticket becomes current in both places, with tracking on so its changes
            // are kept in memory.
            InMemoryDataRepository.CurrentTicket = CurrentTicket = saleReturnTicket;
            if (InMemoryDataRepository.CurrentTicket != null)
                InMemoryDataRepository.CurrentTicket.TrackChanges = true;
            return result;
        }

        public void ResetOrderChanges()
        {
            if (CurrentTicket != null)
                CurrentTicket.ResetOrderChanges();
        }

        /// <summary>
        /// Return lines copy unit, price and free quantity from the sold lines, with value scaled
        /// to the returned share. For example, Value 100 over Qty 4 returning 1 gives 25. A
        /// discount of type Value is scaled the same way: 10 / 100 * 25 = 2.5. A percentage
        /// discount is copied unchanged. Selected serial numbers move to the new line with new
        /// GUIDs.
        /// </summary>
        public ObservableCollection<TicketItemViewModel> CreateRetrurnedTicketItemsFromSale(TicketViewModel ParentTicket, List<TicketItemViewModel> ticketItems, bool isTaxReturned)
        {
            ObservableCollection<TicketItemViewModel> returndTicketitems = new ObservableCollection<TicketItemViewModel>();
            foreach (var item in ticketItems)
            {
                TicketItemViewModel returnItem = TicketItemViewModel.Create(ParentTicket,item.Material, InMemoryDataRepository.CurrentSalesReturnBillType,CurrentTicket.toastNotificator,CurrentTicket.runtimePlatformChecker);

                returnItem.Qty = (float)item.QtyToReturn;
                returnItem.UnitType = item.UnitType;

                InitializeTicketItem(returnItem);
                // Price is set after InitializeTicketItem so the sold price replaces whatever
                // initialization sets. IsManualPrice marks it as entered by hand.
                returnItem.Price = item.Price;
                returnItem.Value = item.Value / item.Qty * item.QtyToReturn;

                returnItem.DiscountType = (DiscountType)(item.TicketItemModel.IsDiscountPercentage ? 1 : 0);
                double discountValue = returnItem.DiscountType == DiscountType.Value ? item.DiscountValue / item.Value * (item.Value / item.Qty * item.QtyToReturn) : item.DiscountValue;
                returnItem.DiscountValue = discountValue;
                returnItem.PresentQty = item.PresentQty;
                returnItem.IsManualPrice = 1;
                returnItem.SerialNumbers = item.SelectedSerialNumbers == null ? new List<SerialNumberModel>() : item.SelectedSerialNumbers.Select(s => s.SerialNumber).ToList();
                CreateSerialNumberItems(returnItem.SerialNumbers, returnItem.GUID);

                returndTicketitems.Add(returnItem);
            }
            return returndTicketitems;
        }

        /// <summary>
        /// Creates the sale half when missing and refuses when it has no GUID. The return half is
        /// linked to it, the customer and relation are copied across, and the sale half becomes
        /// current carrying the return's net as ReturnsValueInExchange.
        /// </summary>
        public async Task<bool> HandleSaleToExchangeTransaction()
        {
            if (ExchangeTransaction.SaleTicket == null)
                ExchangeTransaction.SaleTicket = await CreateTicket();

            TicketViewModel saleTicket = ExchangeTransaction.SaleTicket;
            if (saleTicket == null || saleTicket.Guid.IsNullOrEmpty())
                return false;

            RetunsValue = ExchangeTransaction.SaleReturnTicket.NetText;

            ExchangeTransaction.SaleReturnTicket.RelatedTo = saleTicket.Guid;
            saleTicket.RelationType = ExchangeTransaction.SaleReturnTicket.RelationType;
            saleTicket.CustomerGuid = ExchangeTransaction.SaleReturnTicket.CustomerGuid;
            saleTicket.CustomerName = ExchangeTransaction.SaleReturnTicket.CustomerName;
            saleTicket.RelatedFromInfo = ExchangeTransaction.SaleReturnTicket.RelatedFromInfo;
            saleTicket.RelationType = ExchangeTransaction.SaleReturnTicket.RelationType;
            saleTicket.IsCustomerChangeable = false;
            saleTicket.IsSalesmanChangeable = true;
            saleTicket.ExchangeSaleReturnNumber = ExchangeTransaction.SaleReturnTicket.Number.Value;
            InMemoryDataRepository.CurrentTicket = CurrentTicket = saleTicket;
            CurrentTicket.ReturnsValueInExchange = ExchangeTransaction.SaleReturnTicket.Net;
            return true;
        }

        /// <summary>
        /// Goes back from the sale half to the return half. Return items are resubscribed, and a
        /// general exchange gets customer and salesman unlocked. If the sale half has items, the
        /// user must confirm, and then the sale half is discarded and dropped from the exchange
        /// before switching.
        /// </summary>
        public void MoveToSaleReturnTicket()
        {
            if (ExchangeTransaction != null)
            {
                TicketViewModel saleReturnTicket = ExchangeTransaction.SaleReturnTicket;
                if (saleReturnTicket != null)
                {
                    foreach (TicketItemViewModel ticketItem in saleReturnTicket.TicketItems)
                        SubscribeToTicketItemEvents(ticketItem);
                    if (saleReturnTicket.RelationType == TicketRelationType.GeneralExchange)
                    {
                        saleReturnTicket.IsCustomerChangeable = true;
                        saleReturnTicket.IsSalesmanChangeable = true;
                    }
                    if (CurrentTicket.TicketItemsCount > 0)
                    {
                        AcceptCancelMessageRequest(AppResources.MoveToSaleReturnTicket,
                        () =>
                        {
                            if (CurrentTicket != null)
                            {
                                CurrentTicket.State = DiscardedTicketState;
                                if (CurrentTicket.TrackChanges) CurrentTicket.TrackChanges = false;
                                CurrentTicket = null;
                            }
                            if (ExchangeTransaction.SaleTicket != null)
                            {
                                ExchangeTransaction.SaleTicket.State = DiscardedTicketState;
                                ExchangeTransaction.SaleTicket.TrackChanges = false;
                                ExchangeTransaction.SaleTicket = null;
                            }
                            InMemoryDataRepository.CurrentTicket = CurrentTicket = saleReturnTicket;
                        },
                        AppResources.Ok, AppResources.Cancel, AppResources.Warning);
                    }
                    else
                        InMemoryDataRepository.CurrentTicket = CurrentTicket = saleReturnTicket;
                }
            }
        }

        /// <summary>
        /// Gives each serial number a new GUID and points it at the new line, so return rows do not
        /// reuse the sale's row ids. The list is changed in place.
        /// </summary>
        public void CreateSerialNumberItems(List<SerialNumberModel> serialNumbers, Guid ticketItemGuid)
        {
            foreach (var sn in serialNumbers)
            {
                sn.GUID = Guid.NewGuid();
                sn.TicketItemGUID = ticketItemGuid;
            }
        }

        /// <summary>
        /// Shows the return half's net with a leading minus sign, or an empty string. Reading it
        /// also sets the current ticket's ReturnsValueInExchange, to the return net on an exchange
        /// sale and to 0 otherwise, so each binding refresh updates that figure too.
        /// </summary>
        public string RetunsValue
        {
            get
            {
                string retunsValue = string.Empty;
                if (ExchangeTransaction != null && ExchangeTransaction.SaleReturnTicket != null)
                {
                    retunsValue = "-" + ExchangeTransaction.SaleReturnTicket.NetText;
                    if (CurrentTicket != null)
                        CurrentTicket.ReturnsValueInExchange = CurrentTicket.IsExchangeSaleTicket ? ExchangeTransaction.SaleReturnTicket.Net : 0;
                }
                return retunsValue;
            }
            set
            {
                SetProperty(ref _retunsValue, value);
            }
        }

        /// <summary>
        /// True for a type 0 ticket with any relation while an exchange transaction exists.
        /// </summary>
        public bool IsExchangeSaleTransaction => ExchangeTransaction != null && CurrentTicket.Type == 0 && CurrentTicket.RelationType != 0;
        
        private string _retunsValue;

        /// <summary>
        /// Recomputed from the exchange on each read, and each read also writes
        /// ExchangeSaleTicketNet on the current ticket. Assigning it, as the item handlers do,
        /// raises the change notification; the displayed value still comes from the getter.
        /// </summary>
        public double ExchangeSaleNet
        {
            get
            {
                double retVal = IsExchangeSaleTransaction ? ExchangeTransaction.GetSaleTicketNet() : 0;

                CurrentTicket.ExchangeSaleTicketNet = retVal;
                return retVal;
            }
            set
            {
                SetProperty(ref _exchangeSaleNet, value);
            }
        }
        
        private double _exchangeSaleNet;

        public double ExchangeSaleNetWithoutTax
        {
            get
            {
                return IsExchangeSaleTransaction ? ExchangeTransaction.GetSaleTicketNetWithoutTax() : 0;
            }
        }

        public double ExchangeSaleNetWithoutTaxAndSGPDiscounts
        {
            get
            {
                return IsExchangeSaleTransaction ? ExchangeTransaction.GetNetWithoutTaxTaxAndSGPDiscounts() : 0;

            }
        }

        public double ExchangeSaleNetWithoutTaxAndWithOutDiscount
        {
            get
            {
                return IsExchangeSaleTransaction ? ExchangeTransaction.GetSaleTicketNetWithoutTaxAndDiscounts() : 0;
            }
        }

        /// <summary>
        /// Set from within the assembly to send NavigateToPaymentPage to the cash page instead of
        /// the payment or order page.
        /// </summary>
        public bool IsCashAction { get; internal set; }

        public bool IsOrder => CurrentTicket != null && CurrentTicket.IsOrder;

        public bool IsTicket => !(IsOrder);

        /// <summary>
        /// async void, so callers continue before the new number arrives. It recomposes the ticket
        /// code and clears payment methods chosen under the previous type. Tickets without a model
        /// are ignored.
        /// </summary>
        public async void TicketTypeChanged()
        {
            if (CurrentTicket?.TicketModel == null) return;
            await updateCurrentTicketNumber();
            CurrentTicket.TicketModel.ComposeTicketCode();
            CurrentTicket.CurrencyPaymentMethods = null;
            CurrentTicket.BankCardPaymentMethods = null;
            CurrentTicket.ReturnCouponPaymentMethods = null;
            CurrentTicket.ReturnCard = CurrentTicket.ReturnCoupon = null;
            UpdateTicketTypeChangedText();
            UpdateOrderUIData();
        }

        /// <summary>
        /// Orders keep their number once they have items; for example, an order with 2 items keeps
        /// its number when this runs. Plain tickets are always renumbered for their type.
        /// </summary>
        private async Task updateCurrentTicketNumber()
        {
            bool shouldUpdateNumber = !CurrentTicket.IsOrder || CurrentTicket.TicketItemsCount == 0;
            if (shouldUpdateNumber)
                CurrentTicket.Number = await GetNextNewTicketNumber((TicketType)CurrentTicket.Type);
        }

        public void UpdateTicketTypeChangedText()
        {
            UpdateTicketPropertiesText();
            if (CurrentTicket != null)
                CurrentTicket.UpdateCartTextValue();
        }

        /// <summary>
        /// These two properties are computed on read, so raising their names is how the sale button
        /// picks up changes.
        /// </summary>
        public void UpdateTicketPropertiesText()
        {
            OnPropertyChanged("SaleButtonNetText");
            OnPropertyChanged("SaleButtonTitleText");
        }

        /// <summary>
        /// True only when the GCC tax system is on and the material has no tax coding.
        /// </summary>
        public bool IsMaterialGCCTaxCodingNone(Material material)
        {
            if (InMemoryDataRepository.CurrentPosCard.IsGCCTaxSystemEnable && material.TaxCoding == (int)GCCTaxCoding.None)
                return true;
            else
                return false;
        }

        /// <summary>
        /// IsTicket reflects the CurrentTicket at the moment of the call. In CreateTicket it is
        /// therefore the ticket being replaced that decides between ticket numbering by type and
        /// order numbering.
        /// </summary>
        public virtual async Task<int> GetNextNewTicketNumber(TicketType ticketType)
        {
            int number;
            if (IsTicket)
                number = await DataRepository.TicketsService.GetNextNewTicketNumber((int)ticketType);
            else
                number = await DataRepository.TicketsService.GetNextNewOrderNumber();
            return number;
        }

        /// <summary>
        /// Returns Error at once without a connection. Sale halves of exchanges save both halves
        /// through SaveExchangeTransaction. A plain ticket that saves stops tracking changes and
        /// gets a payment time, except in State -1 or Opened. Error and OpenDateInavlid show
        /// UnableToSaveTicket.
        /// </summary>
        public virtual async Task<ReturnCouponResultStatus> SaveTicket(TicketViewModel ticket)
        {
            if (!await IsInternetConnected())
                return ReturnCouponResultStatus.Error;

            bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;
            if (isSaleToExchange)
                return await SaveExchangeTransaction();

            ReturnCouponResultStatus result = await SaveTicketChanges(ticket);
            if (result == ReturnCouponResultStatus.Error || result == ReturnCouponResultStatus.OpenDateInavlid)
                ErrorMessageRequest(AppResources.UnableToSaveTicket);
            else if (result == ReturnCouponResultStatus.Success)
            {
                ticket.TrackChanges = false;
                if (ticket.State != -1 && ticket.State != (int)TicketState.Opened)
                    ticket.PaymentDate = DateTime.Now;
            }

            return result;
        }

        /// <summary>
        /// Saves the return half first and the sale half only after the return half succeeds and is
        /// not in the opened state. The status returned is the sale half's, which stays Error when
        /// it was not saved. Tracking is switched off only when both halves saved.
        /// </summary>
        protected async Task<ReturnCouponResultStatus> SaveExchangeTransaction()
        {
            ReturnCouponResultStatus result = await SaveTicketChanges(ExchangeTransaction.SaleReturnTicket);
            ReturnCouponResultStatus result2 = ReturnCouponResultStatus.Error;

            if (result == ReturnCouponResultStatus.Success && ExchangeTransaction.SaleReturnTicket.State != (int)TicketState.Opened)
                result2 = await SaveTicketChanges(ExchangeTransaction.SaleTicket);

            if (result == ReturnCouponResultStatus.Success && result2 == ReturnCouponResultStatus.Success)
            {
                if (ExchangeTransaction.SaleReturnTicket != null && ExchangeTransaction.SaleReturnTicket.TrackChanges)
                    ExchangeTransaction.SaleReturnTicket.TrackChanges = false;
                if (ExchangeTransaction.SaleTicket != null && ExchangeTransaction.SaleTicket.TrackChanges)
                    ExchangeTransaction.SaleTicket.TrackChanges = false;
            }

            return result2;
        }

        /// <summary>
        /// Writes the ticket's printed flag to the server as a "PRINT" attribute, using the bool's
        /// text form. A null ticket returns false.
        /// </summary>
        public async Task<bool> SetTicketPrintStatus(TicketViewModel ticket)
        {
            if (ticket == null)
                return false;
            bool result = await DataRepository.TicketsService.SetTicketAttributeValue(ticket.Guid, "PRINT", ticket.bIsPrinted.ToString());
            return result;
        }

        /// <summary>
        /// Sends the state only in online mode with a live connection. It returns false otherwise
        /// and for a null ticket.
        /// </summary>
        public async Task<bool> SetTicketStatus(TicketViewModel ticket)
        {
            if (ticket == null || !InMemoryDataRepository.CurrentPosCard.IsOnlineMode || !await IsConnectionAvailable(false, false))
                return false;

            bool result = await DataRepository.TicketsService.SetTicketState(ticket.Guid, ticket.State.ToString());
            return result;
        }

        /// <summary>
        /// Syncs the model from the view model, saves it, and after success pushes any operation
        /// permissions and marks the ticket transferred both on the view model and in local
        /// storage.
        /// </summary>
        protected virtual async Task<ReturnCouponResultStatus> SaveTicketChanges(TicketViewModel ticket)
        {
            PrepareTicketModel(ticket);
            ReturnCouponResultStatus result = await DataRepository.TicketsService.SaveTicket(ticket.TicketModel);

            if (result == ReturnCouponResultStatus.Success)
            {
                List<OperationPermission> ticketOperationPermissions = OperationPermissionsService.GetTicketOperationPermissions(ticket);

                if (ticketOperationPermissions != null && ticketOperationPermissions.Count > 0)
                    await DataRepository.OperationPermissionsService.SetOperationPermissions(ticketOperationPermissions);

                ticket.TransferState = TransferTicketState.Transferred;
                TicketsService.UpdateTicketTransfareState(ticket.Guid, TransferTicketState.Transferred);
            }

            return result;
        }

        /// <summary>
        /// Sends one returned-quantity record per item of the ticket, tagged with this station's
        /// GUID.
        /// </summary>
        protected async Task<bool> UpdateReturnedQtyForOriginalSaleTicket(TicketViewModel ticket)
        {
            List<ExchangeOriginalSaleTicketItemsInfo> info = new List<ExchangeOriginalSaleTicketItemsInfo>();
            Guid stationGUID = InMemoryDataRepository.CurrentPosCard.Guid;
            foreach (TicketItemViewModel item in ticket.TicketItems)
                info.Add(new ExchangeOriginalSaleTicketItemsInfo()
                {
                    StationGUID = stationGUID,
                    TicketItemGUID = item.GUID,
                    ReturnedQty = item.ReturnedQty
                });
            return await SaveReturnedQtyForOriginalSaleTicket(info);
        }

        protected virtual async Task<bool> SaveReturnedQtyForOriginalSaleTicket(List<ExchangeOriginalSaleTicketItemsInfo> ticketInfo)
        {
            return await DataRepository.TicketsService.UpdateReturnedQtyForOriginalSaleTicket(ticketInfo);
        }

        /// <summary>
        /// Copies closing-out and the current shift onto the model, and each item's material GUID
        /// from its material. Paid tickets that are returned sales, or exchanges with negative net,
        /// get a new GUID on every return coupon that lacks one.
        /// </summary>
        protected void PrepareTicketModel(TicketViewModel ticket)
        {
            TicketModel model = ticket.TicketModel;
            ticket.TicketModel.IsClosingOut = ticket.IsClosingOut;
            ticket.ShiftGuid = InMemoryDataRepository.CurrentShift.GUID;
            foreach (TicketItemModel item in model.TicketItems)
            {
                item.MatGUID = item.Material.GUID;
            }

            if (ticket.ReturnCouponPaymentMethods != null && ticket.State == (int)TicketState.Paid)
            {
                if (ticket.Type == (int)TicketType.ReturnedSales || ticket.ExchangeSaleTicketNet < 0)
                {
                    foreach (POSSDTicketReturnCoupon rc in ticket.ReturnCouponPaymentMethods)
                    {
                        rc.ReturnCouponGUID = rc.ReturnCouponGUID.IsNullOrEmpty() ? Guid.NewGuid() : rc.ReturnCouponGUID;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the view model with a bill type taken from the stored ticket's own tax settings
        /// rather than the station's, so its totals are recomputed under the rules it was saved
        /// with. ExchangeSaleTicketNet takes the stored Net, and the ticket and its items are reset
        /// afterwards.
        /// </summary>
        public TicketViewModel PrepareTicketViewModel(TicketModel ticket)
        {
            BillType billType = new BillType()
            {
                TaxType = ticket.TaxType,
                IsTaxCalculationBeforeAddition = ticket.IsTaxCalculationBeforeAddition,
                IsTaxCalculationBeforeDiscount = ticket.IsTaxCalculationBeforeDiscount
            };
            TicketViewModel retTicket = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billType, (TicketType)ticket.Type, ticket);
            retTicket.CalculateSubTotal();
            retTicket.UpdateTicketItemsNet();
            retTicket.ExchangeSaleTicketNet = ticket.Net;
            foreach (TicketItemViewModel item in retTicket.TicketItems)
            {
                item.Reset();
            }

            retTicket.Reset();

            return retTicket;
        }

        /// <summary>
        /// Unknown ticket types fall back to the sales bill type.
        /// </summary>
        public BillType GetBillType(TicketType ticketType)
        {
            switch (ticketType)
            {
                case TicketType.Sales:
                    return InMemoryDataRepository.CurrentSalesBillType;
                case TicketType.ReturnedSales:
                    return InMemoryDataRepository.CurrentSalesReturnBillType;
                case TicketType.Purchases:
                    return InMemoryDataRepository.CurrentPurchasesBillType;
                case TicketType.ReturnedPurchases:
                    return InMemoryDataRepository.CurrentPurchasesReturnBillType;
                default:
                    return InMemoryDataRepository.CurrentSalesBillType;
            }
        }

        /// <summary>
        /// Manual barcode entry appears only on UWP and only when enabled in the repository. The
        /// entered text is cleared each time.
        /// </summary>
        protected void IntializeManualEnteredBarcod()
        {
            BarcodeEntryVisible = Device.RuntimePlatform == "UWP" ? InMemoryDataRepository.ManuelBarcodeIsEnable : false;
            EnteredBarcode = string.Empty;
        }

        /// <summary>
        /// Builds an empty ticket of the given type numbered from the server, with its code
        /// composed, empty order info, the current shift and tracking on. It is not made current
        /// here.
        /// </summary>
        public async Task<TicketViewModel> CreateTicket(TicketType ticketType = TicketType.Sales)
        {
            IntializeManualEnteredBarcod();
            BillType billType = GetBillType(ticketType);
            TicketViewModel ticket = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billType, ticketType, null)
            {
                Number = await GetNextNewTicketNumber(ticketType)
            };
            ticket.TicketModel.ComposeTicketCode();
            ticket.OrderInfo = new POSSDTicketOrderInfo();
            ticket.ShiftGuid = InMemoryDataRepository.CurrentShift.GUID;
            ticket.TrackChanges = true;
            ticket.IsClosingOut = false;
            return ticket;
        }

        /// <summary>
        /// Makes the new ticket current in both this view model and the repository.
        /// TicketTypeChanged then runs without being awaited and fetches a number again.
        /// </summary>
        public async Task InitializeNewTicket(TicketType ticketType = TicketType.Sales)
        {
            InMemoryDataRepository imr = InMemoryDataRepository.GetInMemoryDataRepository();
            TicketViewModel tvm = await CreateTicket(ticketType);
            TicketViewModel ticketmodel = tvm;
            CurrentTicket = ticketmodel;
            imr.CurrentTicket = ticketmodel;
            TicketTypeChanged();
        }

        /// <summary>
        /// Runs on any change to the items collection: totals, count, nets and exchange figures are
        /// refreshed. After a removal, if exactly one line of the removed material remains, its
        /// unit becomes changeable again. For example, [A-U1, A-U2] minus A-U2 frees A-U1. Only the
        /// first removed item is looked at.
        /// </summary>
        private void OnTicketItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CalculateSubTotal();
            TicketItemsCount = _currentTicket.TicketItems.Count;
            CurrentTicket.UpdateTicketItemsNet();

            if (CurrentTicket.IsExchangeSaleTicket && ExchangeTransaction != null)
            {
                ExchangeSaleNet = ExchangeTransaction.GetSaleTicketNet();
                OnPropertyChanged("ExchangeSaleNetWithoutTax");
                OnPropertyChanged("ExchangeSaleNetWithoutTaxAndSGPDiscounts");
                OnPropertyChanged("ExchangeSaleNetWithoutTaxAndWithOutDiscount");
            }
            CurrentTicket.UpdateValuesRelatedToTicketItemsChanges();

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                TicketItemViewModel deletedItem = (e.OldItems != null && e.OldItems.Count > 0 ? e.OldItems[0] : null) as TicketItemViewModel;
                if (deletedItem != null)
                {
                    var matItems = CurrentTicket.TicketItems.Count(t => t.MatGuid == deletedItem.MatGuid);
                    if (matItems == 1)
                    {
                        var matItem = CurrentTicket.TicketItems.FirstOrDefault(t => t.MatGuid == deletedItem.MatGuid);
                        matItem.CanChangeUnit = true;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the three ticket handlers detached by the CurrentTicket setter and refreshes
        /// count, totals, texts, order data and customer fields. Tickets without an items
        /// collection get no handlers. The layout-related properties are raised in every case.
        /// </summary>
        private void OnCurrentTicketChanged()
        {
            if (_currentTicket != null && _currentTicket.TicketItems != null)
            {
                _currentTicket.TicketItems.CollectionChanged += OnTicketItemsChanged;
                _currentTicket.PropertyChanged += _currentTicket_PropertyChanged;
                _currentTicket.OnSpecialOffersCanceled += CancelSpecialOffers;
                TicketItemsCount = _currentTicket.TicketItems.Count;
                CalculateSubTotal();
                UpdateTicketTypeChangedText();
                UpdateOrderUIData();
                UpdateCustomerProperties();
            }

            OnPropertyChanged("IsExchangeFromSaleVisible");
            OnPropertyChanged("ExchangeFromSaleHeight");
            OnPropertyChanged("DeliveryLayoutHeightRequest");
            OnPropertyChanged("DownPaymentLayoutHeightRequest");
            OnPropertyChanged("TicketSaleSwitchHeight");
            OnPropertyChanged("DiscountLayoutHeightRequest");
            OnPropertyChanged("AdditionLayoutHeightRequest");
            OnPropertyChanged("RetunsValue");
        }

        public void UpdateCustomerProperties()
        {
            OnPropertyChanged("SelectedCustomerName");
            OnPropertyChanged("IsCustomerChangeable");
            OnPropertyChanged("AddCustomerImageSource");
        }

        /// <summary>
        /// Forwards ticket changes to this view model's computed properties. Type changes refresh
        /// both the button texts and the cart labels, and raise CurrentTicketChanged.
        /// </summary>
        private void _currentTicket_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NetText" || e.PropertyName == "Type")
                UpdateTicketPropertiesText();
            if (e.PropertyName == "Type" || e.PropertyName == "CartText")
            {
                CurrentTicketChanged();
                OnPropertyChanged("CartText");
                OnPropertyChanged("TicketExchangeText");
                OnPropertyChanged("IsTicketExchangeTextVisible");
            }
            if (e.PropertyName == "IsTicket")
            {
                OnPropertyChanged("IsTicket");
            }
            if (e.PropertyName == "IsOrder")
            {
                OnPropertyChanged("IsOrder");
            }
            if (e.PropertyName == "IsCustomerChangeable" || e.PropertyName == "AddCustomerImageSource")
            {
                OnPropertyChanged("IsCustomerChangeable");
                OnPropertyChanged("AddCustomerImageSource");
            }
            if (e.PropertyName == "CustomerName")
            {
                OnPropertyChanged("SelectedCustomerName");
            }
            if (e.PropertyName == "IsTicketDiscount")
            {
                OnPropertyChanged("DiscountLayoutHeightRequest");
            }
            if (e.PropertyName == "IsTicketAddition")
            {
                OnPropertyChanged("AdditionLayoutHeightRequest");
            }
        }

        /// <summary>
        /// Prints the current ticket together with the repository's exchange transaction and
        /// returns the print manager's status.
        /// </summary>
        public async Task<bool> Print()
        {
            bool printStatus = false;
            PrintManager printMgr = new PrintManager(CurrentTicket, InMemoryDataRepository, true, InMemoryDataRepository.ExchangeTransaction);
            printStatus = await printMgr.Print(true);
            return printStatus;
        }

        /// <summary>
        /// A positive down payment adds a settlement event before the closing-out event, so both
        /// are saved together in that order.
        /// </summary>
        public async Task<bool> SaveOrderClosingOutEvents()
        {
            List<OrderEvent> events = new List<OrderEvent>();
            if (CurrentTicket.OrderInfo.DownPayment > 0)
                events.Add(PrepareOrderEvent(Enum.OrderEventType.SettlementDownPayment, CurrentTicket));
            events.Add(PrepareOrderEvent(Enum.OrderEventType.ClosingOut, CurrentTicket));
            return await SaveOrderEvent(events);
        }
        private async Task<bool> SaveOrderEvent(List<OrderEvent> orderEvents)
        {
            return await DataRepository.OrderEventService.SaveOrderEvents(orderEvents);
        }

        /// <summary>
        /// Events are stamped with a new GUID and the order's driver, the current shift and user.
        /// Reason is empty and Number 0.
        /// </summary>
        private OrderEvent PrepareOrderEvent(Enum.OrderEventType type, TicketViewModel order)
        {
            return new OrderEvent()
            {
                GUID = Guid.NewGuid(),
                Event = type,
                DriverGUID = order.OrderInfo.DriverGUID,
                ShiftGUID = InMemoryDataRepository.CurrentShift.GUID,
                UserGUID = InMemoryDataRepository.CurrentUser.Guid,
                OrderGUID = order.OrderInfo.GUID,
                Reason = string.Empty,
                Number = 0
            };
        }

        /// <summary>
        /// Turns on tracking for the order and makes it the repository's ticket before refreshing
        /// its number and texts.
        /// </summary>
        public void HandleDeliveryPickupOrder()
        {
            if (!CurrentTicket.TrackChanges) CurrentTicket.TrackChanges = true;
            InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket = CurrentTicket;
            TicketTypeChanged();
        }

        /// <summary>
        /// Lets the ticket refresh its order display data, then raises this view model's order,
        /// opened-ticket and button properties.
        /// </summary>
        public void UpdateOrderUIData()
        {
            if (CurrentTicket != null)
                CurrentTicket.UpdateOrderUIData();
            OnPropertyChanged("IsOrder");
            OnPropertyChanged("IsTicket");
            OnPropertyChanged("OpenTicketsCount");
            OnPropertyChanged("OpenTicketsCountVisible");
            UpdateTicketPropertiesText();
        }

        /// <summary>
        /// AddItem calls this before raising Qty, passing the old quantity. For each Price or
        /// TaxRatio change since the last sync the user is asked: Yes applies the new value, parsed
        /// with double.Parse; Cancel sets Qty back to that old value, undoing the increment.
        /// </summary>
        private void CheckItemChangesFromLastSync(TicketItemViewModel item, float oldQty)
        {
            List<ModelChanges> itemChanges = item.ItemChanges();

            if (itemChanges != null)
            {
                foreach (ModelChanges change in itemChanges)
                {
                    if (change == null)
                        continue;

                    if (change.ChangedPropertyName == "Price")
                    {
                        AcceptCancelMessageRequest(change.WarnMesg,
                           () =>
                           {
                               item.ChangeItemPrice(double.Parse(change.NewValue));
                           },
                            AppResources.Yes, AppResources.Cancel, AppResources.Warning, true, () => { UpdateQty(item, oldQty); });
                    }

                    if (change.ChangedPropertyName == "TaxRatio")
                    {
                        AcceptCancelMessageRequest(change.WarnMesg,
                        () =>
                        {
                            item.ChangeItemTax(double.Parse(change.NewValue));
                        },
                         AppResources.Yes, AppResources.Cancel, AppResources.Warning, true, () => { UpdateQty(item, oldQty); });
                    }
                }
            }
        }

        /// <summary>
        /// Restores the quantity and recalculates the subtotal.
        /// </summary>
        private void UpdateQty(TicketItemViewModel item, float value)
        {
            item.Qty = value;
            CalculateSubTotal();
        }

        /// <summary>
        /// Picks the first return ticket (returned sales or purchases) and the first sales or
        /// purchase ticket from the stored new tickets, which are ordered by type and number. A
        /// return ticket takes priority. With a relation it rebuilds the exchange, making the sale
        /// half current when both halves exist. Returns true when return-from-sale kinds make items
        /// read-only.
        /// </summary>
        private async Task<bool> LoadTicketWithNewState()
        {
            bool isTicketItemsReadOnly = false;
            List<TicketViewModel> newTicket = GetNewTicket();
            if (newTicket != null && newTicket.Count > 0)
            {
                TicketViewModel saleReturnModel = null;
                TicketViewModel salesModel = null;
                if (newTicket.Count(model => model.Type == (int)TicketType.ReturnedSales || model.Type == (int)TicketType.ReturnedPurchases) > 0)
                    saleReturnModel = newTicket.FirstOrDefault(model => model.Type == (int)TicketType.ReturnedSales || model.Type == (int)TicketType.ReturnedPurchases);
                if (newTicket.Count(model => model.Type == (int)TicketType.Sales || model.Type == (int)TicketType.Purchases) > 0)
                    salesModel = newTicket.FirstOrDefault(model => model.Type == (int)TicketType.Sales || model.Type == (int)TicketType.Purchases);

                if (saleReturnModel != null)
                {
                    if (!saleReturnModel.TrackChanges)
                        saleReturnModel.TrackChanges = true;
                    // The repository's ticket is filled only when empty, except that a matching
                    // sale half below replaces it.
                    if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket == null)
                        InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket = saleReturnModel;

                    if (saleReturnModel.RelationType != 0)
                    {
                        if (ExchangeTransaction == null)
                            ExchangeTransaction = new ExchangeTransactionViewModel();

                        ExchangeTransaction.SaleReturnTicket = saleReturnModel;

                        if ((saleReturnModel.IsReturnTicketForExchangeFromSale || saleReturnModel.IsReturnTicketForGeneralExchange) && salesModel != null)
                        {
                            if (!salesModel.TrackChanges)
                                salesModel.TrackChanges = true;
                            ExchangeTransaction.SaleTicket = salesModel;
                            salesModel.ExchangeSaleReturnNumber = saleReturnModel.Number.Value;
                            InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket = salesModel;
                        }
                        if (saleReturnModel.IsReturnTicketForExchangeFromSale || saleReturnModel.IsReturnTicketReturnedFromSale)
                        {
                            ExchangeTransaction.OriginalSaleTicket = PrepareTicketViewModel(await DataRepository.TicketsService.GetOrginalSaleForOpenedReturnTicket(saleReturnModel.RelatedFrom));
                            saleReturnModel.IsCustomerChangeable = false;
                            saleReturnModel.IsSalesmanChangeable = false;
                            isTicketItemsReadOnly = true;
                            saleReturnModel.MakeItemsReadOnly(isTicketItemsReadOnly);

                            // Under the GCC tax system each read-only return item recalculates its
                            // values after loading.
                            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard != null && InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsGCCTaxSystemEnable)
                            {
                                foreach (TicketItemViewModel ticketitem in saleReturnModel.TicketItems)
                                    ticketitem.CalculateValues();
                            }
                        }
                        InMemoryDataRepository.ExchangeTransaction = ExchangeTransaction;
                    }
                }
                else if (salesModel != null)
                {
                    if (!salesModel.TrackChanges)
                        salesModel.TrackChanges = true;
                    if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket == null)
                        InMemoryDataRepository.GetInMemoryDataRepository().CurrentTicket = salesModel;
                }
            }
            return isTicketItemsReadOnly;
        }
        /// <summary>
        /// Opens the drawer only for a paid ticket that is not an order. It does not open when part
        /// is deferred and nothing was collected; for example, LaterValue 50 with CollectedValue 0
        /// keeps the drawer shut.
        /// </summary>
        public async Task HandelOpenCashDrawer(TicketViewModel ticket)
        {
            if (ticket == null)
                return;
            if (ticket.OrderType != OrderType.None)
                return;
            if (ticket.State != (int)TicketState.Paid)
                return;
            if (ticket.LaterValue > 0 && ticket.CollectedValue <= 0)
                return;

            PrintManager printMgr = new PrintManager(InMemoryDataRepository);

            await printMgr.OpenCashDrawer();
        }
        #endregion
    }
}
