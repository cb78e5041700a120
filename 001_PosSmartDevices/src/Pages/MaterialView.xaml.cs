/*
 * Builds a point-of-sale sale screen entirely in code: a left column holds a toolbar and a paged
 * grid of material cells, and a right column holds the current ticket, its totals and the pay and
 * cash buttons. The constructor creates the view model, counts the materials of the current group
 * and then builds the layout. OnAppearing refreshes station data and redraws the grid, and
 * OnDisappearing stores the ticket in the in-memory repository and tears the lists down. Tapped
 * cells, scanned barcodes and picker popups each end in ViewModel.AddItem, followed by
 * ScrollToSelectedItem, which highlights the added ticket line.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Connectivity;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Controls.ListViewsTemplate.ViewCellTemplates;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Diagnose;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.Customer;
using PosSmartDevices.Pages.GridViews;
using PosSmartDevices.Pages.Orders;
using PosSmartDevices.Pages.TicketItemsOperations;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Round;
using PosSmartDevices.Utilities;
using PosSmartDevices.ValueConverters;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfDataGrid.XForms.DataPager;
using ScrollToPosition = Xamarin.Forms.ScrollToPosition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    using Xamarin.KeyboardHelper;

    public partial class MaterialView : ContentPageBase
    {
        /// <summary>
        /// Supervisors of the station, copied from the in-memory repository each time Initialize
        /// runs. CanChangeTicketDiscount and CanChangeTicketAddition treat a non-empty list as
        /// enough to let an employee whose limit is zero open the discount or addition popup.
        /// </summary>
        protected List<PosEmployee> CurrentSuperVisors;

        /// <summary>
        /// Grid of material cells in the left column. BuildCarosuelColumnContent creates it,
        /// DataPager_OnDemandLoading replaces its ItemsSource on every page load, and
        /// OnSizeAllocated recomputes its ItemSize whenever the page size changes.
        /// </summary>
        public SfListView listView = null;
        /// <summary>
        /// On-demand pager under the material grid. Each page request raises OnDemandLoading, which
        /// queries only that page's rows from MaterialsService instead of loading every material of
        /// the group at once.
        /// </summary>
        public SfDataPager sfPager = null;

        /// <summary>
        /// Set by Initialize and null before it first runs. OnCellSelected reads it for the shift
        /// checks, the barcode path reads the current user's permissions from it, and
        /// OnDisappearing writes the ticket and exchange transaction back into it.
        /// </summary>
        private InMemoryDataRepository inMemoryData;

        /// <summary>
        /// True while the grid shows the results of a name search. GetData reads it to choose
        /// between the name query and the group query, and OnSearchTextChanged and OnGroupSelected
        /// clear it to return to group browsing.
        /// </summary>
        private bool isItemSearchClicked = false;
        /// <summary>
        /// Set only while OnGroupSelected runs. Clearing the search text there raises the
        /// text-changed handler, which checks this flag and returns, so the grid is not redrawn
        /// twice for a single group pick.
        /// </summary>
        private bool isGroupSearchClicked = false;

        /// <summary>
        /// Rows of the page most recently loaded by GetData. After a page load the same list object
        /// becomes listView.ItemsSource, so clearing the list view also empties this list.
        /// </summary>
        private List<MaterialCellViewModel> FilteredMaterials;
        /// <summary>
        /// Total number of materials that match the current group or search, computed by
        /// GetMaterialData. It drives _pagesCount and decides whether DrawDashBoardGrid moves the
        /// pager to its first page.
        /// </summary>
        private int FilteredMaterialCount;

        /// <summary>
        /// Number of numeric pager buttons (one fewer outside UWP), and the page count up to which
        /// SetPagingButtonCount omits the first and last buttons.
        /// </summary>
        private int CarsoulPageCount = 6;
        /// <summary>
        /// Materials per pager page. It also serves as the starting ItemSize of the grid until
        /// OnSizeAllocated computes the real cell size.
        /// </summary>
        private int CarsoulPageChildCount = 16;
        /// <summary>
        /// Columns of the material grid. OnSizeAllocated also divides the available height by it,
        /// so the grid shows four rows of four cells, which matches the sixteen materials per page.
        /// </summary>
        private int ItemsPerRow = 4;

        /// <summary>
        /// Row of the ticket grid that holds the ticket items list. BuildTicketView records it so
        /// InitTranactionItemCollectionList can put a rebuilt list back into the same row after
        /// OnDisappearing removed the old one.
        /// </summary>
        private int ticketListViewRowIndex = 0;

        private readonly Thickness _margin = new Thickness(5.0);
        /// <summary>
        /// OnSizeAllocated ignores a size change when both width and height moved by no more than
        /// this many units, which avoids recomputing cell sizes on tiny layout jitters.
        /// </summary>
        private double _epsilon = 2.0;
        private int _controlSpacing = 3;
        private int _toolbarGridHeight = 67;
        /// <summary>
        /// Height that OnSizeAllocated subtracts from the screen height for the page layout above
        /// the grid: 75 on UWP and 45 on other platforms.
        /// </summary>
        private int _pageLayoutHeight = Device.RuntimePlatform == "UWP" ? 75 : 45;


        /// <summary>
        /// GUID of the ticket line currently highlighted. Storing the GUID rather than the item
        /// means that ResetPreviouslySelectedItemStyle looks the line up in the current ticket
        /// again, and does nothing if that line is no longer there.
        /// </summary>
        private Guid _previouslySelectedItemGuid;
        private CustomSearchBar _searchBar;
        private PaymentPage _paymentPage;
        private CashPage _cashPage;

        #region Enrty Barcode
        /// <summary>
        /// Manual barcode entry in the ticket view on non-UWP platforms. It is visible only while
        /// the view model's BarcodeEntryVisible is true, which the Barcode menu item toggles.
        /// </summary>
        private Entry barcodeEntry;
        /// <summary>
        /// Barcode entry placed in the top toolbar on non-UWP platforms. SetBarcodeEntryFocused
        /// gives it focus when no other input is in use, so scanner keystrokes land in it.
        /// </summary>
        private ExtendedEntry _autoDetectedBarcodeEntry;
        /// <summary>
        /// UWP-only barcode entry in the ticket view. It submits on the Enter key-up event instead
        /// of Completed.
        /// </summary>
        private KeyStrokeEntry _keyStrokeBarcodeEntry;
        #endregion

        /// <summary>
        /// Popup and modal pages kept in fields. The group, payment, cash, diagnose and
        /// exchange-from-sale pages are reused or reinitialized, while most of the others are
        /// replaced with a new instance on each use.
        /// </summary>
        private GroupPage _groupPage;
        private CrossSaleMaterialPage _crossSalePage;
        private UpSaleMaterialPage _upSalePage;
        private CompoundSubItemPickerPage _selectSubItemPickerPage;
        private ExtraInfoPage _extraInfoPage;
        private TicketDigestPage _ticketDigestPage;
        private TicketNotePage _ticketNotePage;
        private DiagnosePage _diagnosePage;
        private SerialNumbersPage _serialNumbersPage;
        private ExchangeFromSalePage _exchangeFromSalePage;
        private OrderSalePage _orderSalePage;
        private OrderSalePage _salesOrdersPickupClosingOutPage;
        private DriversInDeliveryPage _driversInDeliveryPage;
        private TicketItemOperations _ticketItemOperations;
        private CommonBarcodeMaterialsPage _commonBarcodeMaterialsPage;

        /// <summary>
        /// Ticket items list. OnDisappearing removes it from ticketViewGrid and sets it to null,
        /// and InitTranactionItemCollectionList rebuilds it when the page appears again.
        /// </summary>
        private ListView _matListView;

        /// <summary>
        /// Right-hand ticket grid. It is kept so that the ticket items list can be removed from it
        /// and added back into it.
        /// </summary>
        private Grid ticketViewGrid;


        /// <summary>
        /// Read once, when the page object is constructed, from the returned-sales options.
        /// CashPaymentIsEnabled consults it only for returned-sales tickets.
        /// </summary>
        private bool hasCashPayment = PosSmartDevices.Data.SqlLiteDataRepository.ReturnedSalesOptionsService.GetReturnedSalesOptions().bCash.Value;



        #region view model
        public MaterialViewModel ViewModel { get; set; }
        #endregion
        /// <summary>
        /// Last width and height that OnSizeAllocated acted on. Both start at zero, so the first
        /// real allocation always passes the epsilon test.
        /// </summary>
        private double _width;
        private double _height;

        /// <summary>
        /// True when the station's POS card has a debit account. BuildTicketViewGrid and
        /// BuildTicketView then add the customer row and its separator.
        /// </summary>
        private bool _hasCustomers;
        private bool _firstLoad = true;
        /// <summary>
        /// Payment action flags of the station's POS card, set in Initialize. CashLayout tests the
        /// Payment bit alone, while ShowCashLayout switches on the whole value.
        /// </summary>
        int _stationPaymentAction = 0;
        /// <summary>
        /// Discount, addition and special-offer pages are created anew on each tap, with the
        /// current ticket passed in.
        /// </summary>
        private DiscountTicketPage _discountTicketPage;
        private AdditionTicketPage _additionTicketPage;
        private SpecialOfferDiscountTicketPage _specialOfferDiscountTicketPage;
        /// <summary>
        /// Page count computed by GetMaterialData, at least 1. The pager reads it both at
        /// construction and in DrawDashBoardGrid.
        /// </summary>
        private int _pagesCount;

        #region payment
        /// <summary>
        /// Set by PaymentLayout and BuildSaleButtonLayout. ShowCashLayout needs all four of them
        /// and does nothing until they exist.
        /// </summary>
        private Grid paymentGrid;
        private StackLayout paymentLayout;
        private Label netLabel;
        private Label paymentTitleLabel;
        #endregion

        private BurgerButton menuButton;
        private ColumnDefinition cancelColumn;
        private ColumnDefinition middelColumn;
        private ColumnDefinition addColumn;
        private ColumnDefinition moreColumn;

        private ColumnDefinition toolbarCol1;
        private ColumnDefinition toolbarCol2;
        private ColumnDefinition toolbarCol3;
        private ColumnDefinition toolbarCol4;

        /// <summary>
        /// Entry that last submitted a barcode. The later steps (supervisor approval,
        /// InsertMaterialByBarcode) use it to clear the text after the current handler has
        /// returned.
        /// </summary>
        private Entry _barcodeentry;
        /// <summary>
        /// Material and unit resolved from a single-match barcode. They carry the result from
        /// HandelBarcodeCompleted to InsertMaterialByBarcode, which may run later from the
        /// supervisor approval callback.
        /// </summary>
        private Material _materialBarcode;
        private MaterialUnit _materialBarcodeUnit;
        private OrderPage _orderPage;

        /// <summary>
        /// True when there is no ticket or the ticket is not a returned sale. For returned-sales
        /// tickets it follows the returned-sales cash option read into hasCashPayment.
        /// </summary>
        private bool CashPaymentIsEnabled
        {
            get
            {
                return ViewModel.CurrentTicket == null || ViewModel.CurrentTicket.Type != (int)TicketType.ReturnedSales || hasCashPayment;
            }
        }

        /// <summary>
        /// The order of calls matters. InitializeViewModel runs Initialize, which sets
        /// _hasCustomers and _stationPaymentAction that BuildLayout reads; GetMaterialData sets
        /// _pagesCount before the pager is built; and ShowCashLayout needs the payment fields that
        /// BuildLayout creates. Orders and exchange-return tickets start with the cash column
        /// hidden.
        /// </summary>
        public MaterialView()
        {
            InitializeComponent();
            InitializeViewModel();
            GetMaterialData(false);
            this.Content = BuildLayout();

            // handel show cash option when construct
            if (ViewModel.CurrentTicket != null && (ViewModel.CurrentTicket.IsOrder || ViewModel.CurrentTicket.IsExchangeReturnTicket))
                ShowCashLayout(false);
            else
                ShowCashLayout(true);
        }

        /// <summary>
        /// Creates one of three view model types through the factory and makes it the
        /// BindingContext, so every string path bound in the builders below resolves against it. It
        /// then routes the view model's events to this page and loads station data through
        /// Initialize.
        /// </summary>
        public void InitializeViewModel()
        {
            BindingContext = ViewModel = Common.Factory.CreateViewModel<MaterialViewModel, SqlLiteMaterialViewModel, MixModeMaterialViewModel>();
            ViewModel.NoInternetConnectionEvent += OnNoInternetConnectionEventHandler;
            ViewModel.AcceptCancelMessageEvent += OnAcceptCancelMessageEvent;
            ViewModel.ErrorMessageEvent += ShowErrorMessage;
            ViewModel.ErrorMessageAlertEvent += ShowErrorMessage;
            ViewModel.CurrentTicketChanged += OnCurrentTicketChanged;
            ViewModel.ShowExchangeFromSalePage += OnShowExchangeFromSalePage;

            Initialize();
        }

        /// <summary>
        /// Lays out a 2:1 two-column grid. The left column holds the toolbar in row 0 and the
        /// material carousel across rows 1 and 2. The right column holds the ticket toolbar, the
        /// ticket view and the pay buttons in rows 0, 1 and 2. Only row 1 is star-sized, so it
        /// absorbs the remaining height.
        /// </summary>
        private AbsoluteLayout BuildLayout()
        {
            var layout = new AbsoluteLayout();
            var mainGrid = new Grid
            {
                ColumnSpacing = 3,
                RowSpacing = 3,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground
            };
            ColumnDefinition colTicketView = new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            };
            ColumnDefinition colDashBoard = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };
            RowDefinition rowToolbar = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition rowCarousel = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            };
            RowDefinition rowPayButtons = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };

            mainGrid.ColumnDefinitions.Add(colTicketView);
            mainGrid.ColumnDefinitions.Add(colDashBoard);
            mainGrid.RowDefinitions.Add(rowToolbar);
            mainGrid.RowDefinitions.Add(rowCarousel);
            mainGrid.RowDefinitions.Add(rowPayButtons);

            // Toolbar
            Grid toolBar = BuildToolBar();
            mainGrid.Children.Add(toolBar, 0, 0);

            //Carousel Layout
            StackLayout carosuelColumnlayout = BuildCarosuelColumnContent();
            mainGrid.Children.Add(carosuelColumnlayout, 0, 1);
            // The carousel spans two rows, so the material grid reaches down beside the pay
            // buttons instead of leaving an empty cell under it.
            Grid.SetRowSpan(carosuelColumnlayout, 2);

            //Ticket Toolbar
            Grid ticketToolBar = BuildTicketLayout();
            mainGrid.Children.Add(ticketToolBar, 1, 0);

            //Ticket View
            ticketViewGrid = BuildTicketView();
            mainGrid.Children.Add(ticketViewGrid, 1, 1);

            Grid salePayStack = BuildSaleButtonLayout();
            mainGrid.Children.Add(salePayStack, 1, 2);

            // Proportional bounds of (0,0,1,1) with all flags make the grid fill the whole
            // AbsoluteLayout whatever its size.
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);

            layout.Children.Add(mainGrid);

            return layout;
        }

        /// <summary>
        /// Builds a four-column top bar: menu, barcode entry, category button and search bar. On
        /// iOS the widths are absolute and derived from the screen width; elsewhere they are stars
        /// in a 0.5:0.5:1:1 ratio, so the last two columns each get a third of the bar.
        /// </summary>
        private Grid BuildToolBar()
        {
            var topBar = new Grid
            {
                BackgroundColor = Color.White,
                HeightRequest = _toolbarGridHeight
            };
            // size is one third of two thirds of the screen width. For example, with ScreenWidth
            // 900 it is 900/3*2/3 = 200, so the columns are 100, 100, 200 and 200, which add up to
            // the 600 units of the left column.
            var size = Device.RuntimePlatform == "iOS" ? App.ScreenWidth / 3 * 2 / 3 : 1;
            var unitType = Device.RuntimePlatform == "iOS" ? GridUnitType.Absolute : GridUnitType.Star;
            toolbarCol1 = new ColumnDefinition
            {
                Width = new GridLength(0.5 * size, unitType)
            };
            toolbarCol2 = new ColumnDefinition
            {
                Width = new GridLength(0.5 * size, unitType)
            };
            toolbarCol3 = new ColumnDefinition
            {
                Width = new GridLength(size, unitType)
            };
            toolbarCol4 = new ColumnDefinition
            {
                Width = new GridLength(size, unitType)
            };

            _searchBar = new CustomSearchBar
            {
                Margin = Device.RuntimePlatform == "UWP" ? new Thickness(15, 15, 15, 15) : new Thickness(20, 20, 20, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = AppResources.Search,
                PlaceholderColor = Color.Black,
                IsClippedToBounds = true,
                TextColor = Color.Black,
                Image = "SearchIcons.png",
                BorderThicknessColor = Color.LightGray,
                BorderThickness = Device.RuntimePlatform == "UWP" ? new Thickness(.5, .5, .5, .5) : new Thickness(1, .5, 1, .5),
                InnerBackgroundColor = Color.White
            };
            _searchBar.OnClicked += OnSearch;
            // On UWP the toolbar height field drops to 35 after topBar was already created with
            // the earlier value. OnSizeAllocated later subtracts this lowered value when it sizes
            // the grid cells.
            if (Device.RuntimePlatform == "UWP")
            {
                this.HeightRequest = 35;
                _toolbarGridHeight = 35;
            }
            if (Device.RuntimePlatform == "iOS")
                _searchBar.BackgroundColor = Color.Transparent;
            // The search bar is disabled while the current ticket is closing out; the converter
            // maps IsClosingOut to the enabled state.
            _searchBar.SetBinding(IsEnabledProperty, new Binding("CurrentTicket.IsClosingOut", BindingMode.TwoWay, new ClosingOutToEnabledConverter()));

            menuButton = new BurgerButton
            {
                HorizontalOptions = LayoutOptions.Start
            };

            var categoryButton = new Button
            {
                Style = ApplicationResourceDictionary.WhiteBackgroundButtonStyle,
                Margin = new Thickness(5),
                BorderColor = Color.White,
                BorderWidth = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            categoryButton.SetBinding(IsEnabledProperty, new Binding("CurrentTicket.IsClosingOut", BindingMode.TwoWay, new ClosingOutToEnabledConverter()));
            categoryButton.SetBinding(Button.TextProperty, new Binding("GroupName"));
            categoryButton.Clicked += OnAllProductsClicked;

            var separator1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            topBar.ColumnDefinitions.Add(toolbarCol1);
            topBar.ColumnDefinitions.Add(toolbarCol2);
            topBar.ColumnDefinitions.Add(toolbarCol3);
            topBar.ColumnDefinitions.Add(toolbarCol4);
            topBar.Children.Add(menuButton, 0, 0);
            // Outside UWP the auto-detected barcode entry goes into column 1. The separator is
            // added afterwards to the same cell, so it sits above the entry in drawing order.
            if (Device.RuntimePlatform != "UWP")
                topBar.Children.Add(BuildAutoDetectedBarcodeEntryLayout(), 1, 0);
            topBar.Children.Add(separator1, 1, 0);
            topBar.Children.Add(categoryButton, 2, 0);
            topBar.Children.Add(_searchBar, 3, 0);

            return topBar;
        }

        /// <summary>
        /// The group page is created once and GroupSelected is subscribed at that time. Later
        /// clicks only reinitialize it, so the handler is attached a single time.
        /// </summary>
        private void OnAllProductsClicked(object sender, EventArgs e)
        {
            if (_groupPage == null)
            {
                _groupPage = new GroupPage();
                _groupPage.GroupSelected += OnGroupSelected;
            }
            else
                _groupPage.ReIntialize();
            ShowPopupPage(_groupPage);
        }

        /// <summary>
        /// Builds the material grid, the pager and the discount and addition images. The pager
        /// takes its page size from CarsoulPageChildCount and its page count from _pagesCount,
        /// which GetMaterialData must already have computed.
        /// </summary>
        private StackLayout BuildCarosuelColumnContent()
        {
            listView = new SfListView();
            // Temporary item size; OnSizeAllocated replaces it with a value derived from the
            // screen height.
            listView.ItemSize = CarsoulPageChildCount;
            listView.ItemTemplate = new DataTemplate(typeof(CellView));
            listView.LayoutManager = new GridLayout() { SpanCount = ItemsPerRow };
            listView.HorizontalOptions = LayoutOptions.FillAndExpand;
            listView.VerticalOptions = LayoutOptions.FillAndExpand;
            listView.BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground;
            listView.ItemSpacing = new Thickness(2);

            // List-level tap and hold events are wired only on Android, where they forward to the
            // cell view model's select and long-press methods.
            if (Device.RuntimePlatform == "Android")
            {
                listView.ItemTapped += ListView_ItemTapped;
                listView.ItemHolding += ListView_ItemHolding;
            }

            // With UseOnDemandPaging the pager holds no data of its own; rows arrive only through
            // OnDemandLoading, one page at a time.
            sfPager = new SfDataPager();
            sfPager.UseOnDemandPaging = true;
            sfPager.PageSize = CarsoulPageChildCount;
            sfPager.PageCount = _pagesCount;

            // Sets the button count and display mode from _pagesCount, which must be computed
            // before this call.
            SetPagingButtonCount();

            sfPager.HorizontalOptions = LayoutOptions.FillAndExpand;
            sfPager.VerticalOptions = LayoutOptions.Center;
            sfPager.OnDemandLoading += DataPager_OnDemandLoading;

            Label pageLabel = new Label
            {
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap
            };
            pageLabel.SetBinding(Label.TextProperty, new Binding("PagePositionText"));

            Grid pagerNav = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The pager row is split 15/62/23: an empty first column, the pager in the middle and
            // the "page of" label on the right.
            pagerNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            pagerNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.62, GridUnitType.Star) });
            pagerNav.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.23, GridUnitType.Star) });
            pagerNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            pagerNav.Children.Add(sfPager, 1, 0);
            pagerNav.Children.Add(pageLabel, 2, 0);

            double toolBarHeight = Device.RuntimePlatform == "UWP" ? 50 : 50;
            FancyImage priceIncrease = new FancyImage
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = toolBarHeight,
                WidthRequest = toolBarHeight,
                Margin = new Thickness(3),
                BackgroundColor = Color.White,
                Source = ImageResourceExtension.GetImageSource("priceincrease64.png")
            };
            // Tapping this image opens the ticket discount flow; both images are enabled only
            // while DiscountAdditionIsEnabled holds.
            priceIncrease.SetBinding(IsEnabledProperty, new Binding("DiscountAdditionIsEnabled"));
            priceIncrease.Tapped += TapGestureTicketDiscount_Tapped;

            FancyImage priceDecrease = new FancyImage
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = toolBarHeight,
                WidthRequest = toolBarHeight,
                Margin = new Thickness(3),
                BackgroundColor = Color.White,
                Source = ImageResourceExtension.GetImageSource("pricedecrease64.png")
            };
            priceDecrease.SetBinding(IsEnabledProperty, new Binding("DiscountAdditionIsEnabled"));
            // Tapping this image opens the ticket addition flow.
            priceDecrease.Tapped += TapGestureTicketAddition_Tapped;

            Grid carouselToolBar = new Grid { HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.White };
            carouselToolBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(toolBarHeight, GridUnitType.Absolute) });
            carouselToolBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            carouselToolBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(toolBarHeight, GridUnitType.Absolute) });
            carouselToolBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            carouselToolBar.Children.Add(priceIncrease, 0, 0);
            carouselToolBar.Children.Add(pagerNav, 1, 0);
            carouselToolBar.Children.Add(priceDecrease, 2, 0);

            var carosuelColumnlayout = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground,
                Spacing = _controlSpacing,
                Orientation = StackOrientation.Vertical,
                AutomationId = "StackLayout_Materials"
            };
            carosuelColumnlayout.Children.Add(listView);
            carosuelColumnlayout.Children.Add(carouselToolBar);

            return carosuelColumnlayout;
        }

        /// <summary>
        /// Forwards a tap to the tapped cell's view model. Items that are not MaterialCellViewModel
        /// are ignored.
        /// </summary>
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData != null && e.ItemData is MaterialCellViewModel)
            {
                (e.ItemData as MaterialCellViewModel).OnMaterialCellSelect();
            }
        }

        /// <summary>
        /// Forwards a long press to the cell's view model, which may raise OnCompondMatLongPress
        /// for compound materials.
        /// </summary>
        private void ListView_ItemHolding(object sender, ItemHoldingEventArgs e)
        {
            if (e.ItemData != null && e.ItemData is MaterialCellViewModel)
            {
                (e.ItemData as MaterialCellViewModel).OnCellLongPressing();
            }
        }

        /// <summary>
        /// Loads the page the pager asked for and swaps it into the grid. For example, moving to
        /// page 3 gives StartIndex 32 and PageSize 16, so GetData(32, 16) fills FilteredMaterials
        /// with rows 33 to 48 of the filter.
        /// </summary>
        private void DataPager_OnDemandLoading(object sender, OnDemandLoadingEventArgs e)
        {
            // GetData assigns a new list to FilteredMaterials before the old list is cleared. The
            // list that ClearItemListOldData then empties is therefore the previous page's list,
            // not the one just loaded.
            GetData(e.StartIndex, e.PageSize);

            if (FilteredMaterials != null)
            {
                // A local reference to the new page, taken before the old list view contents are
                // cleared.
                List<MaterialCellViewModel> toDispose = FilteredMaterials;

                // Resetting the pager's cache keeps it from holding the previous page's rows
                // alongside the new ones.
                sfPager.PagedSource.ResetCache();
                ClearItemListOldData();

                if (toDispose != null && toDispose.Count > 0)
                {
                    int matCount = toDispose.Count;
                    for (int i = 0; i < matCount; i++)
                    {
                        MaterialCellViewModel item = toDispose[i];
                        item.OnCellSelectedAction = OnCellSelected;
                        // Each new cell calls back into this page: selection goes to
                        // OnCellSelected and a compound long press goes to
                        // ShowCompoundSubItemSelection. ClearItemListOldData removes these links
                        // again on the next page load.
                        item.OnCompondMatLongPress += ShowCompoundSubItemSelection;
                    }
                }

                // The same list object is both FilteredMaterials and the ItemsSource from here on.
                listView.ItemsSource = toDispose;
            }
        }

        /// <summary>
        /// Detaches every cell of the current list view from this page: it sets the select action
        /// and commands to null and unsubscribes the long-press handler, then empties the list and
        /// sets ItemsSource to null. It does nothing unless ItemsSource is a
        /// List&lt;MaterialCellViewModel&gt;.
        /// </summary>
        private void ClearItemListOldData()
        {
            if (listView.ItemsSource != null && listView.ItemsSource is List<MaterialCellViewModel>)
            {
                List<MaterialCellViewModel> toDispose = listView.ItemsSource as List<MaterialCellViewModel>;
                int matCount = toDispose.Count;
                for (int i = 0; i < matCount; i++)
                {
                    MaterialCellViewModel item = toDispose[i];
                    item.OnCellSelectedAction = null;
                    item.OnCellSelectedCommand = null;
                    item.OnCellLongPressingCommand = null;
                    item.OnCompondMatLongPress -= ShowCompoundSubItemSelection;
                    item = null;
                }

                // Because this list is also FilteredMaterials after a page load, this call empties
                // FilteredMaterials as well.
                toDispose.Clear();
                listView.ItemsSource = null;
            }
        }

        /// <summary>
        /// Loads one page of cells into FilteredMaterials. A name search is used only when the
        /// search button was pressed and the search text is not empty; otherwise the page comes
        /// from the currently selected group. Both queries pass the right-to-left setting so that
        /// localized names come back.
        /// </summary>
        private void GetData(int startIndex, int count)
        {
            var isRtl = Common.Configuration.IsRtl();
            if (isItemSearchClicked && !string.IsNullOrEmpty(_searchBar.Text))
            {
                // When the repository property IsSearchOnlyInSelectedMatGroup is set, the search
                // is limited to the current group; otherwise Guid.Empty is passed in place of a
                // group.
                Guid? selectedGroupGuid = ViewModel.InMemoryDataRepository.Properties.IsSearchOnlyInSelectedMatGroup ? ViewModel.GroupGuid : Guid.Empty;
                FilteredMaterials = MaterialsService.GetMaterialCellViewPageByName(startIndex, count, _searchBar.Text, isRtl, selectedGroupGuid);
            }
            else
                FilteredMaterials = MaterialsService.GetMaterialCellViewPageByGroup(startIndex, count, ViewModel.GroupGuid, isRtl);
        }

        /// <summary>
        /// Builds the ticket toolbar with four columns: delete, ticket text, new ticket and
        /// options. The delete and new icons bind their image, enabled state and tap command to the
        /// view model. The middle shows either the ticket number or the order type, together with a
        /// count of open tickets.
        /// </summary>
        private Grid BuildTicketLayout()
        {
            var toolBar = new Grid
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HeightRequest = 67
            };
            middelColumn = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };

            moreColumn = new ColumnDefinition
            {
                Width = new GridLength(30, GridUnitType.Absolute)
            };
            // UWP uses 40-unit icon columns and the other platforms 45. These column fields are
            // overwritten by BuildCutomerLayout when customers are enabled, so they then refer to
            // the customer row's columns.
            if (Device.RuntimePlatform == "UWP")
            {
                cancelColumn = new ColumnDefinition
                {
                    Width = new GridLength(40, GridUnitType.Absolute)
                };
                addColumn = new ColumnDefinition
                {
                    Width = new GridLength(40, GridUnitType.Absolute)
                };
            }
            else
            {
                cancelColumn = new ColumnDefinition
                {
                    Width = new GridLength(45, GridUnitType.Absolute)
                };
                addColumn = new ColumnDefinition
                {
                    Width = new GridLength(45, GridUnitType.Absolute)
                };
            }

            toolBar.ColumnDefinitions.Add(cancelColumn);
            toolBar.ColumnDefinitions.Add(middelColumn);
            toolBar.ColumnDefinitions.Add(addColumn);
            toolBar.ColumnDefinitions.Add(moreColumn);

            var deleteIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                Margin = new Thickness(2),
                BackgroundColor = Color.White
            };

            deleteIcon.SetBinding(IsEnabledProperty, new Binding("IsDeleteTicketEnabled"));
            deleteIcon.SetBinding(Image.SourceProperty, new Binding("DeleteTicketImageSource"));
            deleteIcon.SetBinding(FancyImage.TappedCommandProperty, new Binding("CancelTicketCommand"));

            StackLayout deleteIconStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                BackgroundColor = Color.White
            };
            deleteIconStack.Children.Add(deleteIcon);

            StackLayout ticketNumberStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(2),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                BackgroundColor = Color.White
            };
            CircleLabel openTicketsCountLabel = new CircleLabel
            {
                HeightRequest = 25,
                WidthRequest = 25,
                Radius = 5,
                FontSize = ApplicationResourceDictionary.SmallFontSize
            };
            // The circle shows the open ticket count one-way and hides itself through
            // OpenTicketsCountVisible.
            openTicketsCountLabel.SetBinding(CircleLabel.CircleTextProperty, "OpenTicketsCount", BindingMode.OneWay);
            openTicketsCountLabel.SetBinding(CircleLabel.CircleVisibleProperty, "OpenTicketsCountVisible", BindingMode.OneWay);
            // Tapping the count, like tapping the ticket number, opens the shift tickets popup.
            openTicketsCountLabel.OnTapped += OnShiftTicktesClicked;

            StackLayout messageLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(2),
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            Label ticketNumberLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Both this label and orderTypeLabel show CartText; IsTicket and IsOrder decide which
            // one is visible, and so whether a tap opens shift tickets or the order page.
            ticketNumberLabel.SetBinding(Label.IsVisibleProperty, "IsTicket");
            ticketNumberLabel.SetBinding(Label.TextColorProperty, "OpenTicketsLabelColor");
            ticketNumberLabel.SetBinding(Label.TextProperty, new Binding("CartText"));
            var ticketNumberTap = new TapGestureRecognizer();
            ticketNumberTap.Tapped += OnShiftTicktesClicked;
            ticketNumberLabel.GestureRecognizers.Add(ticketNumberTap);

            Label exchangeTicketLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 0)
            };
            exchangeTicketLabel.SetBinding(Label.TextProperty, new Binding("TicketExchangeText"));
            exchangeTicketLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsTicketExchangeTextVisible"));

            Label orderTypeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)Application.Current.Resources["blueLabelStyle"],
                BackgroundColor = Color.Transparent
            };
            // Shown only for orders; a tap runs OnTicketOrderTypeClicked, which opens the order
            // page.
            orderTypeLabel.SetBinding(Label.TextProperty, new Binding("CartText"));
            orderTypeLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsOrder"));
            var orderTypeTap = new TapGestureRecognizer();
            orderTypeTap.Tapped += OnTicketOrderTypeClicked;
            orderTypeLabel.GestureRecognizers.Add(orderTypeTap);

            messageLayout.Children.Add(ticketNumberLabel);
            messageLayout.Children.Add(exchangeTicketLabel);
            messageLayout.Children.Add(orderTypeLabel);

            ticketNumberStack.Children.Add(messageLayout);
            ticketNumberStack.Children.Add(openTicketsCountLabel);

            FancyImage newIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                Margin = new Thickness(2),
                BackgroundColor = Color.White
            };
            newIcon.SetBinding(Image.SourceProperty, new Binding("NewTicketImageSource"));
            newIcon.SetBinding(FancyImage.TappedCommandProperty, new Binding("NewTicketCommand"));
            newIcon.SetBinding(IsEnabledProperty, new Binding("IsOpenNewTicketEnabled"));

            StackLayout iconStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            iconStack.Children.Add(newIcon);

            FancyImage optionsIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = ImageResourceExtension.GetImageSource("MenuItem2.png"),
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = _margin,
                BackgroundColor = Color.Transparent,
                AutomationId = "FancyImage_MoreInfo"
            };
            optionsIcon.Tapped += OnExtraInfoClicked;

            StackLayout optionsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                BackgroundColor = Color.White
            };
            optionsStack.Children.Add(optionsIcon);

            toolBar.Children.Add(deleteIconStack, 0, 0);
            toolBar.Children.Add(ticketNumberStack, 1, 0);
            toolBar.Children.Add(iconStack, 2, 0);
            toolBar.Children.Add(optionsStack, 3, 0);

            return toolBar;
        }

        /// <summary>
        /// Adds the ticket rows in a fixed order and increments rowIndex after each one, so every
        /// child lands on the row definition that BuildTicketViewGrid added for it. Without
        /// customers the barcode goes to row 0 and the items list to row 1, the only star row; with
        /// customers both move down by two and still match.
        /// </summary>
        private Grid BuildTicketView()
        {
            var ticketView = BuildTicketViewGrid();
            int rowIndex = 0;

            #region Customer
            // The customer row and its separator are added only when the POS card has a debit
            // account, which mirrors the two conditional row definitions.
            if (_hasCustomers)
            {
                ticketView.Children.Add(BuildCutomerLayout(), 0, rowIndex++);
                ticketView.Children.Add(BuildSeperator(), 0, rowIndex++);
            }
            #endregion
            #region Barcode
            // UWP gets the keystroke entry, which submits on Enter; the other platforms get the
            // plain Entry, which submits on Completed.
            if (Device.RuntimePlatform == "UWP")
                ticketView.Children.Add(BuildkeyStrokeBarcodeEntryLayout(), 0, rowIndex++);
            else
                ticketView.Children.Add(BuildBarcodeLayout(), 0, rowIndex++);
            #endregion
            #region Transaction Items
            // The list's row is recorded so it can be rebuilt in the same place after
            // OnDisappearing removes it.
            ticketListViewRowIndex = rowIndex;
            ticketView.Children.Add(BuildTicketItemsListView(), 0, rowIndex++);
            #endregion
            ticketView.Children.Add(BuildSeperator(), 0, rowIndex++);

            #region Items Total
            ticketView.Children.Add(BuildSubTotalLayout(), 0, rowIndex++);
            #endregion

            #region Exchange from sale Layout
            ticketView.Children.Add(BuildExchangeFromSaleLayout(), 0, rowIndex++);
            #endregion

            #region Discount
            ticketView.Children.Add(BuildDiscountLayout(), 0, rowIndex++);
            #endregion

            #region Addition
            ticketView.Children.Add(BuildAdditionLayout(), 0, rowIndex++);
            #endregion

            #region Sale to Switch
            ticketView.Children.Add(BuildSaleToSwitchLayout(), 0, rowIndex++);
            #endregion

            #region Down payments
            ticketView.Children.Add(BuildOrderDownPaymentLayout(), 0, rowIndex++);
            #endregion

            #region Delivery
            ticketView.Children.Add(BuildOrderDeliveryLayout(), 0, rowIndex++);
            #endregion
            // The whole ticket view is disabled while the ticket is closing out.
            ticketView.SetBinding(IsEnabledProperty, new Binding("CurrentTicket.IsClosingOut", BindingMode.TwoWay, new ClosingOutToEnabledConverter()));

            return ticketView;
        }

        /// <summary>
        /// Down payment row, visible only when the ticket has a down payment, with its height taken
        /// from the view model. The title and the value share one tap recognizer, so tapping either
        /// opens the order page after the connection check in DownPaymentTapped.
        /// </summary>
        private StackLayout BuildOrderDownPaymentLayout()
        {
            var downPaymentLayout = new StackLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            downPaymentLayout.SetBinding(IsVisibleProperty, new Binding("CurrentTicket.HasDownPayment"));
            // Binding the height as well as the visibility lets the view model collapse the row.
            downPaymentLayout.SetBinding(HeightRequestProperty, new Binding("DownPaymentLayoutHeightRequest"));

            var title = new Label
            {
                Text = AppResources.DownPayment,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            // A single recognizer serves both labels; adding the same instance to two views routes
            // both taps to DownPaymentTapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += DownPaymentTapped;
            title.GestureRecognizers.Add(tapGestureRecognizer);

            var value = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            value.GestureRecognizers.Add(tapGestureRecognizer);
            value.SetBinding(Label.TextProperty, new Binding("CurrentTicket.OrderDownPaymentValue"));

            downPaymentLayout.Children.Add(title);
            downPaymentLayout.Children.Add(value);

            return downPaymentLayout;
        }

        /// <summary>
        /// Delivery row, visible when the ticket has delivery fees. It shows the delivery area
        /// beside the title and opens the order page through DownPaymentTapped, just like the down
        /// payment row.
        /// </summary>
        private StackLayout BuildOrderDeliveryLayout()
        {
            var deliveryLayout = new StackLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            deliveryLayout.SetBinding(IsVisibleProperty, new Binding("CurrentTicket.HasDeliveryFees"));
            deliveryLayout.SetBinding(HeightRequestProperty, new Binding("DeliveryLayoutHeightRequest"));

            var titleLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var title = new Label
            {
                Text = AppResources.TheDelivery,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Delivery taps reuse the down payment handler, so both rows lead to the same order
            // page.
            tapGestureRecognizer.Tapped += DownPaymentTapped;
            title.GestureRecognizers.Add(tapGestureRecognizer);

            var address = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.LightOrange,
                HorizontalTextAlignment = TextAlignment.Start
            };
            address.SetBinding(Label.TextProperty, new Binding("CurrentTicket.OrderDeliveryArea"));

            titleLayout.Children.Add(title);
            titleLayout.Children.Add(address);

            var value = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            value.GestureRecognizers.Add(tapGestureRecognizer);
            value.SetBinding(Label.TextProperty, new Binding("CurrentTicket.OrderDeliveryFees"));

            deliveryLayout.Children.Add(titleLayout);
            deliveryLayout.Children.Add(value);

            return deliveryLayout;
        }

        /// <summary>
        /// The pay button area has two equal star columns: the payment button on the left and the
        /// cash button on the right. ShowCashLayout later collapses one of them by setting its
        /// width to zero.
        /// </summary>
        private Grid BuildSaleButtonLayout()
        {
            paymentGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = _margin,
                ColumnSpacing = 5,
                HeightRequest = 70
            };

            ColumnDefinition leftSpaceCol = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };
            ColumnDefinition rightSpaceCol = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };
            // Both columns start visible; the constructor's ShowCashLayout call adjusts them to
            // the station's payment action.
            paymentGrid.ColumnDefinitions.Add(leftSpaceCol);
            paymentGrid.ColumnDefinitions.Add(rightSpaceCol);

            paymentGrid.Children.Add(PaymentLayout(), 0, 0);
            paymentGrid.Children.Add(CashLayout(), 1, 0);

            return paymentGrid;
        }

        /// <summary>
        /// Builds a payment button showing a title and the net amount; tapping it runs
        /// OnPayment(false). Each call replaces paymentLayout, netLabel and paymentTitleLabel, so
        /// when CashLayout builds a second copy these fields end up pointing at the copy in the
        /// cash column.
        /// </summary>
        private StackLayout PaymentLayout()
        {
            paymentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Padding = _margin
            };
            // Background and text colours come from the view model so both buttons change colour
            // together.
            paymentLayout.SetBinding(BackgroundColorProperty, new Binding("PaymentButtonsColor"));

            netLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The net amount sits at the end and the title at the start while the stack is
            // horizontal; ShowCashLayout centres both when it stacks them vertically.
            netLabel.SetBinding(Label.TextProperty, new Binding("SaleButtonNetText"));
            netLabel.SetBinding(Label.TextColorProperty, new Binding("PaymentButtonsTextColor"));

            paymentTitleLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            paymentTitleLabel.SetBinding(Label.TextProperty, new Binding("SaleButtonTitleText"));
            paymentTitleLabel.SetBinding(Label.TextColorProperty, new Binding("PaymentButtonsTextColor"));

            // The command runs OnPayment(false) through async/await so that the payment flow's
            // awaits run in order.
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(async () => await OnPayment(false)),
                CommandParameter = false
            };

            paymentLayout.GestureRecognizers.Add(tapGestureRecognizer);

            paymentLayout.Children.Add(paymentTitleLabel);
            paymentLayout.Children.Add(netLabel);

            return paymentLayout;
        }

        /// <summary>
        /// Builds the right-hand button, which always runs OnPayment(true). When the station's
        /// payment action lacks the Payment bit, it is a copy of the payment button showing title
        /// and net amount; otherwise it is a plain Cash label.
        /// </summary>
        private StackLayout CashLayout()
        {
            StackLayout leftBtnLayout;

            // Only the Payment bit is tested here; the other bits of _stationPaymentAction matter
            // only in ShowCashLayout.
            if ((_stationPaymentAction & (int)PaymentAction.Payment) == 0)
            {
                // payment layout
                leftBtnLayout = PaymentLayout();
                // Removes the payment tap that PaymentLayout added, so that tapping this copy runs
                // only the cash action added below.
                leftBtnLayout.GestureRecognizers.Clear();
            }
            else
            {
                leftBtnLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
                    AutomationId = "StackLayout_Cash"
                };
                leftBtnLayout.SetBinding(BackgroundColorProperty, new Binding("PaymentButtonsColor"));
                Label cashLabel = new Label
                {
                    Text = AppResources.Cash,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = ApplicationResourceDictionary.LargeFontSize,
                    FontFamily = ApplicationResourceDictionary.DefaultFont,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                cashLabel.SetBinding(Label.TextColorProperty, new Binding("PaymentButtonsTextColor"));
                leftBtnLayout.Children.Add(cashLabel);
            }

            // Both branches receive the cash command, so the right column starts the cash flow
            // whatever it shows.
            leftBtnLayout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await OnPayment(true)),
                CommandParameter = true
            });

            return leftBtnLayout;
        }

        /// <summary>
        /// Shows or hides the cash column according to the station's payment action. A hidden
        /// column gets width 0 and the grid's column spacing drops to 0, so the remaining button
        /// fills the row. The method does nothing until BuildSaleButtonLayout and PaymentLayout
        /// have created the fields.
        /// </summary>
        private void ShowCashLayout(bool show)
        {
            // All four fields must exist; during construction this becomes true only after
            // BuildLayout has run.
            if (paymentGrid != null && paymentLayout != null && netLabel != null && paymentTitleLabel != null)
            {
                switch (_stationPaymentAction)
                {
                    // With every action allowed, the cash column appears only when show is true
                    // and cash is enabled. For example, a returned-sales ticket with the cash
                    // option off keeps column 1 at width 0 and leaves the payment stack
                    // horizontal.
                    case (int)PaymentAction.All:
                        paymentGrid.ColumnDefinitions[0].Width = GridLength.Star;
                        paymentGrid.ColumnDefinitions[1].Width = show && CashPaymentIsEnabled ? GridLength.Star : (GridLength)0;
                        paymentLayout.Orientation = show && CashPaymentIsEnabled ? StackOrientation.Vertical : StackOrientation.Horizontal;
                        netLabel.HorizontalOptions = show && CashPaymentIsEnabled ? LayoutOptions.Center : LayoutOptions.EndAndExpand;
                        paymentTitleLabel.HorizontalOptions = show && CashPaymentIsEnabled ? LayoutOptions.Center : LayoutOptions.StartAndExpand;
                        paymentGrid.ColumnSpacing = show && CashPaymentIsEnabled ? 5 : 0;
                        break;
                    // Cash-only stations show exactly one column: the cash column when show is
                    // true, and the payment column when it is false.
                    case (int)PaymentAction.Cash:
                        paymentGrid.ColumnDefinitions[0].Width = show ? (GridLength)0 : GridLength.Star;
                        paymentGrid.ColumnDefinitions[1].Width = show ? GridLength.Star : (GridLength)0;
                        paymentLayout.Orientation = StackOrientation.Horizontal;
                        netLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                        paymentTitleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                        paymentGrid.ColumnSpacing = 0;
                        break;
                    // Payment-only stations hide the cash column whatever show is.
                    case (int)PaymentAction.Payment:
                        paymentGrid.ColumnDefinitions[0].Width = GridLength.Star;
                        paymentGrid.ColumnDefinitions[1].Width = (GridLength)0;
                        paymentLayout.Orientation = StackOrientation.Horizontal;
                        netLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                        paymentTitleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                        paymentGrid.ColumnSpacing = 0;
                        break;
                    // Any other value is treated like Payment: only the payment column is shown.
                    default:
                        paymentGrid.ColumnDefinitions[0].Width = GridLength.Star;
                        paymentGrid.ColumnDefinitions[1].Width = (GridLength)0;
                        paymentLayout.Orientation = StackOrientation.Horizontal;
                        netLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                        paymentTitleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                        paymentGrid.ColumnSpacing = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs when the view model raises CurrentTicketChanged. The cash column is hidden for
        /// returned-sales tickets that belong to an exchange from a sale or a general exchange, and
        /// whenever the view model's IsTicket is false.
        /// </summary>
        private void OnCurrentTicketChanged()
        {
            // Both conditions must hold: the ticket is a returned sale and its relation type is
            // one of the two exchange kinds.
            var noCashSale = (ViewModel.CurrentTicket.Type == (int)TicketType.ReturnedSales) && ((ViewModel.CurrentTicket.RelationType == TicketRelationType.ExchangeFromSale) || (ViewModel.CurrentTicket.RelationType == TicketRelationType.GeneralExchange));
            ShowCashLayout(!noCashSale && ViewModel.IsTicket);
        }

        /// <summary>
        /// Manual barcode entry. It is visible only while BarcodeEntryVisible is true, and its text
        /// follows EnteredBarcode through the binding, so clearing EnteredBarcode in the view model
        /// clears the box.
        /// </summary>
        private Entry BuildBarcodeLayout()
        {
            barcodeEntry = new Entry
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                TextColor = Color.Black,
                Placeholder = AppResources.EnterBarcode,
                PlaceholderColor = Color.Gray
            };
            barcodeEntry.SetBinding(Entry.TextProperty, new Binding("EnteredBarcode"));
            // One-way visibility: the view model's flag drives the entry, and the entry never
            // writes the flag back.
            barcodeEntry.SetBinding(IsVisibleProperty, new Binding("BarcodeEntryVisible", BindingMode.OneWay));
            barcodeEntry.Completed += BarcodeEntry_Completed;

            return barcodeEntry;
        }

        /// <summary>
        /// Builds the toolbar barcode entry used on non-UWP platforms. It is always visible, and
        /// SetBarcodeEntryFocused focuses it when no other input is in use, so scanner keystrokes
        /// end up here.
        /// </summary>
        private ExtendedEntry BuildAutoDetectedBarcodeEntryLayout()
        {
            _autoDetectedBarcodeEntry = new ExtendedEntry
            {
                IsVisible = true,
                BackgroundColor = Color.Transparent,  // should be transparent to allow ticket toolbar texts
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                Placeholder = AppResources.EnterBarcode,
                PlaceholderColor = Color.Gray
            };

            // On iOS the keyboard helper effect is configured to keep the on-screen keyboard off
            // and to request focus, so the entry can take scanner input without showing a
            // keyboard.
            if (Device.RuntimePlatform == "iOS")
            {
                KeyboardEffect.SetEnableKeyboard(_autoDetectedBarcodeEntry, false);
                KeyboardEffect.SetRequestFocus(_autoDetectedBarcodeEntry, true);
                _autoDetectedBarcodeEntry.Effects.Add(new KeyboardEnableEffect());
            }
            _autoDetectedBarcodeEntry.SetBinding(Entry.TextProperty, new Binding("EnteredBarcode"));
            _autoDetectedBarcodeEntry.Completed += BarcodeEntry_Completed;

            return _autoDetectedBarcodeEntry;
        }

        /// <summary>
        /// UWP barcode entry. It has the same bindings as the manual entry but submits through
        /// OnEnterKeyUp.
        /// </summary>
        private KeyStrokeEntry BuildkeyStrokeBarcodeEntryLayout()
        {
            _keyStrokeBarcodeEntry = new KeyStrokeEntry
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                TextColor = Color.Black,
                Placeholder = AppResources.EnterBarcode,
                PlaceholderColor = Color.Gray
            };
            _keyStrokeBarcodeEntry.SetBinding(Entry.TextProperty, new Binding("EnteredBarcode"));
            _keyStrokeBarcodeEntry.SetBinding(IsVisibleProperty, new Binding("BarcodeEntryVisible", BindingMode.OneWay));
            // The Enter key-up event is the submit trigger on UWP; it ends in the same
            // HandelBarcodeCompleted as the other entries.
            _keyStrokeBarcodeEntry.OnEnterKeyUp += keyStrokeBarcodeEntry_OnEnterKeyUp;

            return _keyStrokeBarcodeEntry;
        }

        /// <summary>
        /// The value argument is not used; HandelBarcodeCompleted reads the text from the entry
        /// itself.
        /// </summary>
        private void keyStrokeBarcodeEntry_OnEnterKeyUp(string value)
        {
            HandelBarcodeCompleted(_keyStrokeBarcodeEntry);
        }

        /// <summary>
        /// Items total row with a fixed height of 50, showing the ticket's SubTotalText.
        /// </summary>
        private StackLayout BuildSubTotalLayout()
        {
            var subTotalLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50
            };
            var title = new Label
            {
                Text = AppResources.ItemsTotal,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = _margin
            };

            var value = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = _margin
            };
            value.SetBinding(Label.TextProperty, new Binding("CurrentTicket.SubTotalText"));

            subTotalLayout.Children.Add(title);
            subTotalLayout.Children.Add(value);

            return subTotalLayout;
        }

        /// <summary>
        /// Returns value row. Its height comes from TicketSaleSwitchHeight and it has no visibility
        /// binding. Tapping the title or the value asks the view model to move to the sale return
        /// ticket.
        /// </summary>
        private StackLayout BuildSaleToSwitchLayout()
        {
            var layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The height binding is the only thing that sizes this row.
            layout.SetBinding(HeightRequestProperty, new Binding("TicketSaleSwitchHeight"));

            var title = new Label
            {
                Text = AppResources.ReturnsValue,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ReturnsValueTapped;
            title.GestureRecognizers.Add(tapGestureRecognizer);

            var value = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ApplicationResourceDictionary.ActiveLabelTextColor,
                Margin = _margin
            };
            value.GestureRecognizers.Add(tapGestureRecognizer);
            value.SetBinding(Label.TextProperty, new Binding("RetunsValue"));

            layout.Children.Add(title);
            layout.Children.Add(value);

            return layout;
        }

        /// <summary>
        /// Row holding a button that reopens the exchange-from-sale search page. Its height and
        /// visibility both come from the view model.
        /// </summary>
        private StackLayout BuildExchangeFromSaleLayout()
        {
            var exchangeFromSaleButtonLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            exchangeFromSaleButtonLayout.SetBinding(HeightRequestProperty, new Binding("ExchangeFromSaleHeight"));
            exchangeFromSaleButtonLayout.SetBinding(IsVisibleProperty, new Binding("IsExchangeFromSaleVisible"));

            var ReturnToSearchWindowButton = new Button
            {
                Text = AppResources.ReturnToSearchWindow,
                BackgroundColor = Color.White,
                TextColor = ApplicationResourceDictionary.DarkBlue,
                BorderColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ReturnToSearchWindowButton.Clicked += ReturnToSearchWindow_Clicked;

            exchangeFromSaleButtonLayout.Children.Add(ReturnToSearchWindowButton);

            return exchangeFromSaleButtonLayout;
        }

        /// <summary>
        /// Reopens the exchange-from-sale page. The tap lock keeps a double tap from pushing the
        /// page twice. The page object is reused and reinitialized with the current view model, and
        /// the push happens only when a connection is available.
        /// </summary>
        private async void ReturnToSearchWindow_Clicked(object sender, EventArgs e)
        {
            // AcquireTapLock returns false while an earlier tap still holds the lock, so a second
            // tap does nothing.
            if (this.AcquireTapLock())
            {
                // The view model's flag is set before the connection check and the navigation.
                ViewModel._isNavigationToReturnFromSale = true;

                if (_exchangeFromSalePage == null)
                    _exchangeFromSalePage = new ExchangeFromSalePage(ViewModel);
                else
                    _exchangeFromSalePage.Initialize(ViewModel);
                // The connection is checked after the page has been prepared; without a connection
                // the alert is shown and nothing is pushed.
                if (!await ViewModel.IsConnectionAvailable(false))
                {
                    ShowNoInternetConnectionAlert();
                    return;
                }
                await App.Navigator.Navigation.PushModalAsync(_exchangeFromSalePage);
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// Delegates to the view model, which switches the displayed ticket to the sale return
        /// ticket.
        /// </summary>
        private void ReturnsValueTapped(object sender, EventArgs e)
        {
            ViewModel.MoveToSaleReturnTicket();
        }

        /// <summary>
        /// Opens the order page for the current ticket, but only when a connection is available;
        /// otherwise it shows the no-connection alert.
        /// </summary>
        private async void DownPaymentTapped(object sender, EventArgs e)
        {
            if (!await ViewModel.IsConnectionAvailable(false))
            {
                ShowNoInternetConnectionAlert();
                return;
            }
            InitializeOrderPage();
        }

        /// <summary>
        /// Replaces any earlier order page with a new one for the current customer and shows it as
        /// a popup. The ticket must carry a customer GUID, because Nullable.Value throws
        /// InvalidOperationException when it has none.
        /// </summary>
        private void InitializeOrderPage(CustomerAddressModel customerAddress = null)
        {
            if (_orderPage != null)
            {
                _orderPage._onCustomerAddressDoned -= OpenOrderPageAfterAddAddress;
                _orderPage = null;
            }

            // The optional address is handed to the new page; it is non-null only when this method
            // is reached through OpenOrderPageAfterAddAddress.
            _orderPage = new OrderPage(ViewModel, ViewModel.CurrentTicket.CustomerGuid.Value, false, customerAddress);
            // When the order page reports that a customer address is done,
            // OpenOrderPageAfterAddAddress builds yet another order page carrying that address.
            // The old page is unsubscribed first so that one event cannot open two pages.
            _orderPage._onCustomerAddressDoned += OpenOrderPageAfterAddAddress;
            ShowPopupPage(_orderPage);
        }

        private void OpenOrderPageAfterAddAddress(CustomerAddressModel customerAddress = null)
        {
            InitializeOrderPage(customerAddress);
        }

        /// <summary>
        /// Discount row, visible when the ticket has a ticket-level discount. It shows a formatted
        /// label, a special-offer icon when an offer supplied the discount, and the formatted
        /// discount value.
        /// </summary>
        private StackLayout BuildDiscountLayout()
        {
            var discountLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            discountLayout.SetBinding(IsVisibleProperty, new Binding("CurrentTicket.IsTicketDiscount", BindingMode.OneWay));
            discountLayout.SetBinding(HeightRequestProperty, new Binding("DiscountLayoutHeightRequest"));

            var title = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = _margin
            };
            title.SetBinding(Label.FormattedTextProperty, new Binding("CurrentTicket.DiscountLabel"));

            // The icon is cached in memory and downsampled to its 28-unit size; its visibility
            // follows IsSpecialOfferImageVisible.
            var specialOfferImageView = new CachedImage
            {
                Margin = 0,
                Source = ImageResourceExtension.GetImageSource("SpecialOffer.png"),
                WidthRequest = 28,
                HeightRequest = 28,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                DownsampleToViewSize = true,
                CacheType = FFImageLoading.Cache.CacheType.Memory,
                BitmapOptimizations = true,
                InputTransparent = false,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit
            };

            specialOfferImageView.SetBinding(IsVisibleProperty, new Binding("CurrentTicket.IsSpecialOfferImageVisible"));

            var value = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0
            };
            value.SetBinding(Label.FormattedTextProperty, new Binding("CurrentTicket.DiscountText"));

            discountLayout.Children.Add(title);
            discountLayout.Children.Add(specialOfferImageView);
            discountLayout.Children.Add(value);

            return discountLayout;
        }

        private StackLayout BuildAdditionLayout()
        {
            var AdditionLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            AdditionLayout.SetBinding(IsVisibleProperty, new Binding("CurrentTicket.IsTicketAddition", BindingMode.OneWay));
            AdditionLayout.SetBinding(HeightRequestProperty, new Binding("AdditionLayoutHeightRequest"));

            var title = new Label
            {
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = _margin
            };
            title.SetBinding(Label.FormattedTextProperty, new Binding("CurrentTicket.AdditionLabel"));

            var value = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0
            };
            value.SetBinding(Label.FormattedTextProperty, new Binding("CurrentTicket.AdditionText"));

            AdditionLayout.Children.Add(title);
            AdditionLayout.Children.Add(value);

            return AdditionLayout;
        }

        /// <summary>
        /// Ticket lines list with fixed 90-unit rows and single selection. Its source is bound to
        /// CurrentTicket.TicketItems, so it follows ticket changes, and a tap updates the highlight
        /// through OnItemTapped.
        /// </summary>
        private ListView BuildTicketItemsListView()
        {
            _matListView = new ListView
            {
                HasUnevenRows = false,
                RowHeight = 90,
                SeparatorColor = ApplicationResourceDictionary.ListViewSeparatorColor,
                SeparatorVisibility = SeparatorVisibility.Default,
                SelectionMode = ListViewSelectionMode.Single,
                BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Each row is a TicketItemViewCell built with true as its argument.
            _matListView.ItemTemplate = new DataTemplate(() => { return new TicketItemViewCell(true); });
            _matListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("CurrentTicket.TicketItems"));
            _matListView.ItemTapped += OnItemTapped;

            return _matListView;
        }

        /// <summary>
        /// Highlights the tapped ticket line. The list's SelectedItem is read rather than the event
        /// argument, and the previously highlighted line is reset first.
        /// </summary>
        private void OnItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            TicketItemViewModel tmp = _matListView.SelectedItem as TicketItemViewModel;
            // A tap that came from the line's delete action sets isDeleteCalled on the line; the
            // flag is consumed here and the highlight is left unchanged.
            if (tmp != null && tmp.isDeleteCalled)
            {
                tmp.isDeleteCalled = false;
                return;
            }

            ResetPreviouslySelectedItemStyle();
            if (tmp != null)
            {
                SetListItemStyle(tmp, true);
                _previouslySelectedItemGuid = tmp.GUID;
            }
        }

        /// <summary>
        /// A 1-unit empty stack. With the ticket grid's grey background and 1-unit row spacing it
        /// shows as a thin dividing line.
        /// </summary>
        private StackLayout BuildSeperator()
        {
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };

            return stack;
        }

        /// <summary>
        /// Customer row with the same four-column widths as the ticket toolbar, so its icons line
        /// up with the delete and new icons above. The plus icon is enabled by IsCustomerChangeable
        /// and opens the customer picker.
        /// </summary>
        private Grid BuildCutomerLayout()
        {
            var customerLayout = new Grid
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HeightRequest = 65
            };
            // These assignments replace the column fields that BuildTicketLayout set earlier.
            if (Device.RuntimePlatform == "UWP")
            {
                cancelColumn = new ColumnDefinition
                {
                    Width = new GridLength(40, GridUnitType.Absolute)
                };
                addColumn = new ColumnDefinition
                {
                    Width = new GridLength(40, GridUnitType.Absolute)
                };
            }
            else
            {
                cancelColumn = new ColumnDefinition
                {
                    Width = new GridLength(45, GridUnitType.Absolute)
                };
                addColumn = new ColumnDefinition
                {
                    Width = new GridLength(45, GridUnitType.Absolute)
                };
            }
            middelColumn = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };
            moreColumn = new ColumnDefinition
            {
                Width = new GridLength(30, GridUnitType.Absolute)
            };

            customerLayout.ColumnDefinitions.Add(cancelColumn);
            customerLayout.ColumnDefinitions.Add(middelColumn);
            customerLayout.ColumnDefinitions.Add(addColumn);
            customerLayout.ColumnDefinitions.Add(moreColumn);

            Image userIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == "UWP" ? 35 : 45,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 35 : 45,
                Source = ImageResourceExtension.GetImageSource("CircledUser.png"),
                Margin = new Thickness(2),
                BackgroundColor = Color.Transparent
            };

            Label customerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                FontSize = Device.RuntimePlatform != "UWP" ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize,
                TextColor = Color.Black
            };
            customerLabel.SetBinding(Label.TextProperty, new Binding("SelectedCustomerName"));

            FancyImage plusIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                WidthRequest = Device.RuntimePlatform == "UWP" ? 35 : 40,
                Margin = new Thickness(2),
                BackgroundColor = Color.Transparent
            };
            // The plus icon's image comes from the view model, so the same icon can show either
            // the add or the change state.
            plusIcon.SetBinding(IsEnabledProperty, new Binding("IsCustomerChangeable"));
            plusIcon.SetBinding(Image.SourceProperty, new Binding("AddCustomerImageSource"));
            plusIcon.Tapped += OnAddCustomerClicked;

            customerLayout.Children.Add(userIcon, 0, 0);
            customerLayout.Children.Add(customerLabel, 1, 0);
            customerLayout.Children.Add(plusIcon, 2, 0);

            return customerLayout;
        }

        /// <summary>
        /// Creates the empty ticket grid with its row definitions. Every row is Auto-sized except
        /// the ticket items row, which is star-sized and takes the leftover height. The customer
        /// rows come first and exist only when _hasCustomers is true, matching BuildTicketView.
        /// </summary>
        private Grid BuildTicketViewGrid()
        {
            var ticketViewGrid = new Grid
            {
                Margin = new Thickness(0, 0, 1, 1),
                BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground,
                Padding = new Thickness(0),
                RowSpacing = 1
            };

            RowDefinition customerRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition customerSeperatorRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition barcodeRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition barcodeSeperatorRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition transactionItemsRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            };
            RowDefinition transactionItemsSeperatorRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition subTotalRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition exchangeFromSaleLayoutRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition discountRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition additionRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition saleToSwitchRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition paymentDownPaymentsRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            RowDefinition paymentDeliveryRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            ColumnDefinition mainColDef = new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            };

            ticketViewGrid.ColumnDefinitions.Add(mainColDef);

            // These two rows must be added before the others so that the indexes used by
            // BuildTicketView line up.
            if (_hasCustomers)
            {
                ticketViewGrid.RowDefinitions.Add(customerRow);
                ticketViewGrid.RowDefinitions.Add(customerSeperatorRow);
            }
            // The second definition added here is the star row; BuildTicketView places the items
            // list on it because the list is the second child added after the optional customer
            // rows.
            ticketViewGrid.RowDefinitions.Add(barcodeRow);
            ticketViewGrid.RowDefinitions.Add(transactionItemsRow);
            ticketViewGrid.RowDefinitions.Add(barcodeSeperatorRow);
            ticketViewGrid.RowDefinitions.Add(transactionItemsSeperatorRow);
            ticketViewGrid.RowDefinitions.Add(subTotalRow);
            ticketViewGrid.RowDefinitions.Add(exchangeFromSaleLayoutRow);
            ticketViewGrid.RowDefinitions.Add(discountRow);
            ticketViewGrid.RowDefinitions.Add(additionRow);
            ticketViewGrid.RowDefinitions.Add(saleToSwitchRow);
            ticketViewGrid.RowDefinitions.Add(paymentDownPaymentsRow);
            ticketViewGrid.RowDefinitions.Add(paymentDeliveryRow);

            return ticketViewGrid;
        }

        /// <summary>
        /// Moves a ticket line between the selected and normal palettes by setting colours and the
        /// minus icon on the line's view model instead of on the cell.
        /// </summary>
        private void SetListItemStyle(TicketItemViewModel listItem, bool selected)
        {

            if (selected)
            {
                listItem.BackgroundColor = ApplicationResourceDictionary.SelectedListItemBackgroundColor;
                listItem.TextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                listItem.SecondaryTextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                listItem.ThirdTextColor = ApplicationResourceDictionary.SelectedListItemTextColor;
                listItem.DeleteItemImageSource = ImageResourceExtension.GetImageSource("MinusWhite.png");
            }
            else
            {
                listItem.BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
                listItem.TextColor = ApplicationResourceDictionary.ListItemTextColor;
                listItem.SecondaryTextColor = ApplicationResourceDictionary.GreenTextLabel;
                listItem.ThirdTextColor = ApplicationResourceDictionary.GrayTextLabel;
                listItem.DeleteItemImageSource = ImageResourceExtension.GetImageSource("Minus.png");
            }
        }

        /// <summary>
        /// Passes the view model's accept or cancel message to the base class callback.
        /// </summary>
        private void OnAcceptCancelMessageEvent(Common.MessagingCenterArgs messageArgs)
        {
            AcceptCancelCallBack(messageArgs);
        }

        /// <summary>
        /// Starts payment for the current ticket. It runs only when the tap lock is free and the
        /// ticket has lines. It first settles special offers and the exchange transaction, then
        /// makes the lines read-only, applies rounding and opens the payment or cash page for
        /// tickets and the save-order page for orders.
        /// </summary>
        private async Task OnPayment(bool isCashAction = false)
        {
            if (this.AcquireTapLock())
            {
                // The view model remembers which button was pressed for the pages it opens next.
                ViewModel.IsCashAction = isCashAction;
                InMemoryDataRepository _inMemoryDataRepo = InMemoryDataRepository.GetInMemoryDataRepository();
                // An empty ticket does nothing beyond taking the tap lock.
                if (ViewModel.CurrentTicket.TicketItems.Any())
                {
                    // The offer states are captured before any offer handling, so the toast near
                    // the end appears only when offers that were not already accepted became
                    // linked to the ticket during this call.
                    bool isOffersAppliedToTicketItems = ViewModel.CurrentTicket.ApplySpecialOfferState == ApplyOfferState.OfferAppliedUserAccept;
                    bool isOffersAppliedToTicket = ViewModel.CurrentTicket.ApplySpecialOfferStateforTicket == ApplyOfferState.OfferAppliedUserAccept;
                    // Offers are left alone while the ticket is closing out.
                    if (!ViewModel.CurrentTicket.IsClosingOut)
                    {
                        // For a saved order whose offers need to be applied again, the user
                        // confirms first; declining skips the re-application but still continues
                        // to payment.
                        if (ViewModel.CheckReApplySpecialOfferOnSavedOrder())
                        {
                            bool result = await DisplayAlert(AppResources.Warning, AppResources.CurrentOffersWillBeAppliedMsg, AppResources.Yes, AppResources.Cancel);
                            if (result)
                                await ViewModel.ApplySpecialOfferOnCurrentTicket();
                        }
                        else
                        {
                            await ViewModel.HandleTicketSpecialOffers();
                        }
                    }

                    // A false result from the exchange handling stops the whole payment flow here.
                    if (!await ViewModel.HandleExchangeTransaction())
                        return;

                    // OnAppearing reads this flag when the modal closes and drops the cached
                    // payment and cash pages, so the next payment builds fresh ones.
                    ViewModel.IsNavigationFromNoSale = true;
                    // Navigation continues only when neither the item offer state nor the ticket
                    // offer state is OfferNotApplyUserReject: then a confirmation is open, and its
                    // accept handler opens payment itself.
                    if (ViewModel.CurrentTicket.ApplySpecialOfferState != ApplyOfferState.OfferNotApplyUserReject
                      && ViewModel.CurrentTicket.ApplySpecialOfferStateforTicket != ApplyOfferState.OfferNotApplyUserReject)
                    {
                        // Lines are locked against editing before any payment page is shown.
                        ViewModel.CurrentTicket.MakeItemsReadOnly(true);
                        // Rounding is applied to the ticket before the payment page reads its
                        // totals.
                        RoundingFactory.Rounding(ViewModel.CurrentTicket);

                        // Tickets go to a payment or cash page that is created on first use and
                        // reused until OnAppearing clears it; orders go to a new SaveOrderPage
                        // each time.
                        if (ViewModel.IsTicket)
                        {
                            if (!isCashAction)
                            {
                                if (_paymentPage == null)
                                    _paymentPage = new PaymentPage(ViewModel, ViewModel.CurrentTicket);
                                await App.Navigator.Navigation.PushModalAsync(_paymentPage);
                            }
                            else
                            {
                                if (_cashPage == null)
                                    _cashPage = new CashPage(ViewModel);

                                await App.Navigator.Navigation.PushModalAsync(_cashPage);
                            }
                        }
                        // This check is separate from the IsTicket branch, so the view model's
                        // IsTicket and IsOrder flags decide which modal is pushed.
                        if (ViewModel.IsOrder)
                        {
                            await App.Navigator.Navigation.PushModalAsync(new SaveOrderPage(ViewModel));
                        }
                        // After navigation, open sales tickets may show offers that the ticket is
                        // close to qualifying for.
                        if (ViewModel.CurrentTicket.Type == (int)TicketType.Sales && !ViewModel.CurrentTicket.IsClosingOut)
                            await ViewModel.ShowSpecialOfferPageCloseToApplied();

                        // The toast is skipped on UWP. It appears when lines relate to an offer
                        // that was not accepted before, or when the ticket carries a special offer
                        // that was not accepted before.
                        if (!Device.RuntimePlatform.Equals("UWP") &&
                            ((ViewModel.CurrentTicket.AnyTicketItemRelatedToOffer() == true && !isOffersAppliedToTicketItems) ||
                            (!ViewModel.CurrentTicket.SpecialOfferGUID.IsNullOrEmpty() && !isOffersAppliedToTicket)))
                        {
                            string msg = (ViewModel.CurrentTicket.IsOrder) ? AppResources.OrderSpecialOffersApplied : AppResources.TransactionSpecialOffersApplied;
                            ToastNotification.ShowToast(Plugin.Toasts.ToastNotificationType.Info, AppResources.SpecialOffers,
                                msg, TimeSpan.FromSeconds(6));
                        }
                        // The lock is released here, after every navigation of this branch has
                        // been awaited.
                        this.ReleaseTapLock();
                    }
                }
            }
        }
        /// <summary>
        /// Opens the list of the shift's tickets, unless the current shift is closed. A new page is
        /// created on every tap, and choosing a ticket there calls the view model's EditTicket.
        /// </summary>
        private async void OnShiftTicktesClicked(object sender, EventArgs args)
        {
            if (InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.IsClosedShift)
                return;

            ShiftTicketsPage _shiftTicketsPage = new ShiftTicketsPage();
            _shiftTicketsPage.OnEditTicket += ViewModel.EditTicket;

            await ShowPopupPageAsync(_shiftTicketsPage);
        }

        /// <summary>
        /// The order-type label only opens the order page when the current ticket is an order.
        /// </summary>
        private void OnTicketOrderTypeClicked(object sender, EventArgs args)
        {
            if (ViewModel.CurrentTicket != null && ViewModel.IsOrder)
            {
                DownPaymentTapped(sender, args);
            }
        }

        /// <summary>
        /// A new options menu is created on every tap; OnExtraInfoMenuItemSelected detaches its
        /// handler after the first choice.
        /// </summary>
        private async void OnExtraInfoClicked(object sender, EventArgs args)
        {
            _extraInfoPage = new ExtraInfoPage();
            _extraInfoPage.MenuItemSelected += OnExtraInfoMenuItemSelected;
            await ShowPopupPageAsync(_extraInfoPage);
        }

        /// <summary>
        /// Performs the chosen menu action. The menu page is unsubscribed and dropped first, so a
        /// later tap builds a new one. New-ticket items reinitialize the ticket with the matching
        /// type, sale and delivery orders reset the ticket before opening their pages, and unknown
        /// items reset order changes and make the ticket a sale.
        /// </summary>
        private async void OnExtraInfoMenuItemSelected(ExtraInfoItemPageModel obj)
        {
            // Detaching first means a second selection event from the same page no longer reaches
            // this handler.
            _extraInfoPage.MenuItemSelected -= OnExtraInfoMenuItemSelected;
            _extraInfoPage = null;

            if (ViewModel == null)
                return;

            switch (obj.MenuItems)
            {
                case TicketMenuItem.Sales:
                    await ViewModel.InitializeNewTicket(TicketType.Sales);
                    break;
                case TicketMenuItem.Purchases:
                    await ViewModel.InitializeNewTicket(TicketType.Purchases);
                    break;
                case TicketMenuItem.ReturnedPurchases:
                    await ViewModel.InitializeNewTicket(TicketType.ReturnedPurchases);
                    break;
                case TicketMenuItem.ReturnedSales:
                    ViewModel.HandelReturnedSaleTicket();
                    break;
                case TicketMenuItem.ExchangeSales:
                    ViewModel.HandelExchangeFromSaleTicket();
                    break;
                case TicketMenuItem.TicketDigest:
                    _ticketDigestPage = new TicketDigestPage(ViewModel.CurrentTicket);
                    ShowPopupPage(_ticketDigestPage);
                    break;
                case TicketMenuItem.TicketNote:
                    _ticketNotePage = new TicketNotePage(ViewModel.CurrentTicket);
                    ShowPopupPage(_ticketNotePage);
                    break;
                case TicketMenuItem.Barcode:
                    // A single chained assignment sets both the view model flag and the repository
                    // flag to the opposite of the current visibility, and the entered text is
                    // cleared.
                    ViewModel.BarcodeEntryVisible = ViewModel.InMemoryDataRepository.ManuelBarcodeIsEnable = !ViewModel.BarcodeEntryVisible;
                    ViewModel.EnteredBarcode = string.Empty;
                    break;
                // Order items need a connection; without one the alert is shown and the ticket
                // stays unchanged.
                case TicketMenuItem.SalesOrder:
                    if (!await ViewModel.IsConnectionAvailable(false))
                    {
                        ShowNoInternetConnectionAlert();
                        break;
                    }
                    // Before showing sales orders, the ticket becomes a plain sale with no
                    // relation, no order type and fresh order info; TicketTypeChanged then lets
                    // the view model react.
                    ViewModel.CurrentTicket.Type = (int)TicketType.Sales;
                    ViewModel.CurrentTicket.RelationType = TicketRelationType.None;
                    ViewModel.CurrentTicket.OrderType = OrderType.None;
                    ViewModel.CurrentTicket.OrderInfo = new POSSDTicketOrderInfo();
                    ViewModel.TicketTypeChanged();
                    _orderSalePage = new OrderSalePage(ViewModel);
                    await App.Navigator.Navigation.PushModalAsync(_orderSalePage);
                    break;
                case TicketMenuItem.DeliveryOrder:
                    if (!await ViewModel.IsConnectionAvailable(false))
                    {
                        ShowNoInternetConnectionAlert();
                        break;
                    }
                    // Delivery orders reset the type and relation and clear IsClosingOut before
                    // the drivers popup opens.
                    ViewModel.CurrentTicket.Type = (int)TicketType.Sales;
                    ViewModel.CurrentTicket.RelationType = TicketRelationType.None;
                    ViewModel.CurrentTicket.IsClosingOut = false;
                    ViewModel.TicketTypeChanged();
                    _driversInDeliveryPage = new DriversInDeliveryPage(ViewModel);
                    ShowPopupPage(_driversInDeliveryPage);
                    break;
                // Pickup orders keep the ticket's type and open the order list in the mode
                // selected by the second argument, true.
                case TicketMenuItem.PickupOrder:
                    if (!await ViewModel.IsConnectionAvailable(false))
                    {
                        ShowNoInternetConnectionAlert();
                        break;
                    }
                    ViewModel.TicketTypeChanged();
                    // A new page is created on each use.
                    _salesOrdersPickupClosingOutPage = new OrderSalePage(ViewModel, true);
                    await App.Navigator.Navigation.PushModalAsync(_salesOrdersPickupClosingOutPage);
                    break;
                case TicketMenuItem.MemoryView:
                    if (_diagnosePage == null)
                        _diagnosePage = new DiagnosePage();
                    else
                        _diagnosePage.Initialize();
                    ShowPopupPage(_diagnosePage);
                    break;
                // Any other menu item resets order changes and sets the ticket type to sales.
                default:
                    ViewModel.ResetOrderChanges();
                    ViewModel.CurrentTicket.Type = (int)TicketType.Sales;
                    break;
            }
        }
        /// <summary>
        /// Raised by the view model to show the exchange-from-sale page. The page object is reused
        /// like in ReturnToSearchWindow_Clicked, but here there is no tap lock and no connection
        /// check.
        /// </summary>
        private async void OnShowExchangeFromSalePage()
        {
            if (_exchangeFromSalePage == null)
                _exchangeFromSalePage = new ExchangeFromSalePage(ViewModel);
            else
                _exchangeFromSalePage.Initialize(ViewModel);
            await App.Navigator.Navigation.PushModalAsync(_exchangeFromSalePage);
        }

        /// <summary>
        /// Opens the customer picker when the ticket allows a customer change. Any exception while
        /// building or showing the picker is reduced to a generic error message.
        /// </summary>
        private void OnAddCustomerClicked(object sender, EventArgs args)
        {
            if (ViewModel.CurrentTicket == null || !ViewModel.CurrentTicket.IsCustomerChangeable)
                return;
            try
            {
                CustomersPage page = new CustomersPage(ViewModel.CurrentTicket.GetCustomerName(), OnCustomerSelected, FirstItemInList.None, true);
                ShowPopupPage(page);
            }
            catch (Exception)
            {
                ShowErrorMessage(AppResources.Error);
            }
        }

        /// <summary>
        /// Callback of the customer picker; it writes the chosen customer into the ticket.
        /// </summary>
        private void OnCustomerSelected(Guid customerGuid, string customerName)
        {
            ViewModel.CurrentTicket.CustomerGuid = customerGuid;
            // An empty GUID means no customer was chosen, so the name is blanked whatever name the
            // picker sent.
            ViewModel.CurrentTicket.CustomerName = Guid.Empty == customerGuid ? string.Empty : customerName;
        }

        private void OnNoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        /// <summary>
        /// Subscribed only on iOS and Android, and only while the page is shown. When the search
        /// text becomes empty it leaves search mode and redraws the current group.
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            if (((Device.RuntimePlatform == "iOS") || (Device.RuntimePlatform == "Android")) && String.IsNullOrEmpty(_searchBar.Text))
            {
                // The empty text came from OnGroupSelected, which redraws on its own.
                if (isGroupSearchClicked)
                    return;

                isItemSearchClicked = false;
                DrawDashBoardGrid(false);
            }
        }

        /// <summary>
        /// The search button enters search mode and redraws the grid with the name count, then
        /// gives focus back to the barcode entry if no other input is in use.
        /// </summary>
        private void OnSearch(object sender, EventArgs e)
        {
            isItemSearchClicked = true;
            DrawDashBoardGrid(isItemSearchClicked);
            SetBarcodeEntryFocused();
        }

        /// <summary>
        /// Switches the grid to the chosen group. The search text is cleared under the
        /// isGroupSearchClicked guard. Picking the group already shown while not searching returns
        /// without a redraw, and the finally block resets the flag on that path too.
        /// </summary>
        private void OnGroupSelected(Guid groupGuid, string groupName)
        {
            try
            {
                // Must be set before the text is cleared, because clearing the text raises
                // OnSearchTextChanged synchronously.
                isGroupSearchClicked = true;
                _searchBar.Text = string.Empty;
                // Example: picking the shown group again while browsing does nothing, but picking
                // it while search results are shown redraws it and leaves search mode.
                if (!isItemSearchClicked)
                    if (ViewModel.GroupName == groupName)
                        return;

                ViewModel.GroupName = groupName;
                ViewModel.GroupGuid = groupGuid;
                isItemSearchClicked = false;
                DrawDashBoardGrid(false);
            }
            finally
            {
                // Runs on every exit, including the early return.
                isGroupSearchClicked = false;
            }
        }

        /// <summary>
        /// Finds the ticket line with the given GUID in the current ticket. An empty GUID returns
        /// null without searching.
        /// </summary>
        private TicketItemViewModel GetPreviouslySelectedItem(Guid ticketItem)
        {
            if (ticketItem.IsNullOrEmpty())
                return null;

            return ViewModel.CurrentTicket.TicketItems.FirstOrDefault(ti => ti.GUID == ticketItem);
        }

        /// <summary>
        /// Returns the remembered line to the normal palette; it does nothing if that line is no
        /// longer on the ticket.
        /// </summary>
        private void ResetPreviouslySelectedItemStyle()
        {
            TicketItemViewModel _previouslySelectedItem = GetPreviouslySelectedItem(_previouslySelectedItemGuid);

            if (_previouslySelectedItem != null)
                SetListItemStyle(_previouslySelectedItem, false);
        }

        /// <summary>
        /// Clears the old highlight, then scrolls the ticket list so the given line is at the top,
        /// highlights it and remembers its GUID.
        /// </summary>
        private void ScrollToSelectedItem(TicketItemViewModel selectedItem)
        {
            ResetPreviouslySelectedItemStyle();
            // A null line still clears the old highlight, but nothing new is highlighted.
            if (selectedItem == null)
                return;
            if (_matListView != null)
            {
                _matListView.ScrollTo(selectedItem, ScrollToPosition.Start, true);
                SetListItemStyle(selectedItem, true);
                _previouslySelectedItemGuid = selectedItem.GUID;
            }
        }

        /// <summary>
        /// Opens the ticket discount popup when the subtotal after discount is positive. Tickets
        /// without a special offer go through the employee's discount limit; tickets with one open
        /// the special-offer discount page without that check.
        /// </summary>
        private void TapGestureTicketDiscount_Tapped(object sender, EventArgs e)
        {
            if (ViewModel.CurrentTicket.GetSubTotalAfterDiscount() > 0d)
            {
                // A ticket that carries a special offer is routed to the special-offer discount
                // page.
                if (ViewModel.CurrentTicket.SpecialOfferGUID.IsNullOrEmpty())
                {
                    // The page is built before the permission check, and it is shown only if the
                    // check passes.
                    _discountTicketPage = new DiscountTicketPage(ViewModel.CurrentTicket, OnSetTicketDiscount);
                    if (CanChangeTicketDiscount())
                        ShowPopupPage(_discountTicketPage);
                    else
                        ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
                }
                else
                {
                    _specialOfferDiscountTicketPage = new SpecialOfferDiscountTicketPage(ViewModel.CurrentTicket);
                    ShowPopupPage(_specialOfferDiscountTicketPage);
                }
            }
        }

        /// <summary>
        /// Opens the ticket addition popup when the subtotal after addition is positive and the
        /// employee's addition limit allows it.
        /// </summary>
        private void TapGestureTicketAddition_Tapped(object sender, EventArgs e)
        {
            if (ViewModel.CurrentTicket.GetSubTotalAfterAddition() > 0)
            {
                _additionTicketPage = new AdditionTicketPage(ViewModel.CurrentTicket, OnSetTicketAddition);
                if (CanChangeTicketAddition())
                    ShowPopupPageAsync(_additionTicketPage);
                else
                    ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
            }
        }

        private void OnSetTicketDiscount()
        {
            if (ViewModel.CurrentTicket != null && (ViewModel.CurrentTicket.IsSaleTicketForGeneralExchange || ViewModel.CurrentTicket.IsSaleTicketForExchangeFromSale))
                ViewModel.UpdateTicketPropertiesText();
        }

        private void OnSetTicketAddition()
        {
            if (ViewModel.CurrentTicket != null && (ViewModel.CurrentTicket.IsSaleTicketForGeneralExchange || ViewModel.CurrentTicket.IsSaleTicketForExchangeFromSale))
                ViewModel.UpdateTicketPropertiesText();
        }

        /// <summary>
        /// Decides whether the current employee may open the ticket discount popup, based on the
        /// nullable MaxTicketDiscount limit and the station's supervisors.
        /// </summary>
        private bool CanChangeTicketDiscount()
        {
            // No limit allows edit; a zero limit is allowed only when a supervisor exists
            if (!ViewModel.CurrentUser.MaxTicketDiscount.HasValue)
                return true;
            if (ViewModel.CurrentUser.MaxTicketDiscount == 0.0 && CurrentSuperVisors != null && CurrentSuperVisors.Count > 0)
                return true;

            // Example: a limit of 5 returns true, a limit of 0 with no supervisors returns false,
            // and a negative limit returns false.
            return ViewModel.CurrentUser.MaxTicketDiscount > 0.0;
        }

        /// <summary>
        /// Same rule as CanChangeTicketDiscount, applied to MaxTicketAddition: no limit or a
        /// positive limit allows the edit, and zero allows it only when supervisors exist.
        /// </summary>
        private bool CanChangeTicketAddition()
        {
            // No limit allows edit; a zero limit is allowed only when a supervisor exists
            if (!ViewModel.CurrentUser.MaxTicketAddition.HasValue)
                return true;
            if (ViewModel.CurrentUser.MaxTicketAddition == 0.0 && CurrentSuperVisors != null && CurrentSuperVisors.Count > 0)
                return true;

            return ViewModel.CurrentUser.MaxTicketAddition > 0.0;
        }

        private void BarcodeEntry_Completed(object sender, EventArgs e)
        {
            HandelBarcodeCompleted(sender);
        }

        /// <summary>
        /// Handles a submitted barcode from any of the three entries. While a popup is open the
        /// text is simply discarded. Otherwise a coded value is added directly, an invalid code
        /// raises an alert, and a plain barcode is looked up: no match raises an alert, several
        /// matches open a picker, and one match is added after a unit permission check.
        /// </summary>
        private void HandelBarcodeCompleted(object sender)
        {
            // Any open popup makes this submission a discard, so scanner input cannot add items
            // behind a dialog.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count() != 0)
            {
                Entry popupEntry = sender as Entry ?? _barcodeentry;
                if (popupEntry != null)
                    popupEntry.Text = string.Empty;
            }
            else
            {
                // On a closed shift the text is left in the entry and nothing is added.
                if (ViewModel.InMemoryDataRepository.CurrentShift.IsClosedShift)
                {
                    return;
                }

                // While the ticket is closing out or is a sale-linked return, the submission is
                // ignored and the text stays in the entry.
                if (!ShowItemsRelatedPage())
                    return;

                var entry = sender as Entry;
                if (entry == null)
                    return;
                _barcodeentry = entry;

                // The analyzer parses the entered text and reports whether it is a valid coded
                // value, an invalid one, or a plain barcode.
                CodingInfoAnalyzer _codeAnalyzer = new CodingInfoAnalyzer(entry.Text);
                CodingValidationState _barcodeCodingValidationResult = _codeAnalyzer.Validation.GetValidationState();

                // A valid coded value adds its material in the default unit with 0 as the third
                // argument, and the analyzer then finishes the added line.
                if (_barcodeCodingValidationResult == CodingValidationState.Valid)
                {
                    TicketItemViewModel _addedItem = ViewModel.AddItem(_codeAnalyzer.MaterialGuid, MaterialUnit.DefaultUnit, 0);
                    _codeAnalyzer.HandelAddedItem(_addedItem);
                    ScrollToSelectedItem(_addedItem);
                    entry.Text = string.Empty;
                    SetBarcodeEntryFocused();
                }
                else if (_barcodeCodingValidationResult != CodingValidationState.IsBarCode)
                {
                    // The keystroke entry loses focus before the alert so it does not catch keys
                    // meant for the popup.
                    if (_keyStrokeBarcodeEntry != null && _keyStrokeBarcodeEntry.IsVisible)
                        _keyStrokeBarcodeEntry.Unfocus();

                    ShowPopupPage(new AlertPage(_codeAnalyzer.Validation.GetValidationMessage()));
                    entry.Text = string.Empty;
                    SetBarcodeEntryFocused();
                }
                else
                {
                    // Looks up the barcode table; the out argument tells how many materials
                    // matched.
                    List<MatExBarcode> filteredBarcodeList = ViewModel.GetBarcodeItems(entry.Text, out MaterialBarcodeResult result);
                    // No match leaves the ticket unchanged, raises an alert and clears the entry.
                    if (result == MaterialBarcodeResult.NoMaterial)
                    {
                        if (_keyStrokeBarcodeEntry != null && _keyStrokeBarcodeEntry.IsVisible)
                            _keyStrokeBarcodeEntry.Unfocus();

                        ShowPopupPage(new AlertPage(AppResources.NoResultFound));
                        entry.Text = string.Empty;
                        SetBarcodeEntryFocused();
                    }
                    else if (result == MaterialBarcodeResult.DublicatedMaterials) //if the same barcode exist for more than one material in different unit go to New Page to display them
                    {
                        // Several materials share this barcode, so a picker lets the user choose
                        // among them; its callback is OnDoneChoosingBarcodeMaterials.
                        ShowCommonBarcodeMaterialsView(ViewModel.GetMaterialsItemsFromBarcodeList(filteredBarcodeList));

                        entry.Text = string.Empty;
                        SetBarcodeEntryFocused();
                    }
                    else if (result == MaterialBarcodeResult.OneMaterial)// if the barcode handel single item add the tiket item and the choosen selected items
                    {
                        // With one match, the material and unit are stored in fields because
                        // InsertMaterialByBarcode may run later from the supervisor callback.
                        _materialBarcode = ViewModel.GetSelectedMaterialByGuid(filteredBarcodeList.FirstOrDefault().MatGuid, true);
                        // The barcode row's nullable MatUnit is cast to MaterialUnit through
                        // Value.
                        _materialBarcodeUnit = (MaterialUnit)filteredBarcodeList.FirstOrDefault().MatUnit.Value;
                        // The enum value plus one is compared with DefUnit; for example an enum
                        // value of 0 matches a DefUnit of 1. The default unit, or the employee's
                        // own ChagneUnit permission, allows insertion without a supervisor.
                        if ((int)_materialBarcodeUnit + 1 == _materialBarcode.DefUnit || inMemoryData.CurrentUser.IsHasPermission(EmployeePermissionType.ChagneUnit))
                        {
                            InsertMaterialByBarcode();
                        }
                        else
                        {
                            // Supervisor approval is requested only when the station has
                            // supervisors; it continues in OnSupervisorChangeUnitApprovalDone.
                            if (Supervisor.IsStationContainsSupervisors())
                            {
                                Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorChangeUnitApprovalDone, EmployeePermissionType.ChagneUnit);
                            }

                            // Without supervisors the material is not added and the entered text
                            // stays in the entry.
                            SetBarcodeEntryFocused();
                        }
                    }
                    else
                        SetBarcodeEntryFocused();
                }
            }
        }

        /// <summary>
        /// Result of the supervisor check for the unit change. Approval continues the barcode
        /// insertion; refusal shows an error and clears the last barcode entry.
        /// </summary>
        private void OnSupervisorChangeUnitApprovalDone(Dictionary<EmployeePermissionType, bool> supervisorHasPermissions)
        {
            // The dictionary is indexed directly, so it must contain the ChagneUnit key.
            if (supervisorHasPermissions[EmployeePermissionType.ChagneUnit])
            {
                InsertMaterialByBarcode();
            }
            else
            {
                ShowErrorMessage(AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor);
                _barcodeentry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Adds the material resolved from a single-match barcode, with the resolved unit.
        /// Cross-sale and up-sale pages are offered first when they apply. The material then takes
        /// the segmented, serial-number, compound or plain path, and the entry is cleared and
        /// refocused at the end.
        /// </summary>
        private async void InsertMaterialByBarcode()
        {
            // The related-sale pages open first, so they appear while the chosen material is still
            // being added.
            if (CheckRelatedSalePage())
                HandleRelatedSaleMaterialBarcode();

            // Segmented materials need the GCC tax check to pass; if it fails, the method returns
            // before the entry is cleared.
            if (_materialBarcode != null && _materialBarcode.HasSegments)
            {
                if (!ViewModel.CheckGCCTax(_materialBarcode))
                    return;

                await ShowCompoundSubItemSelection(_materialBarcode.GUID, false, true, _materialBarcodeUnit);
            }
            else if (_materialBarcode != null && _materialBarcode.SNFlag == true)
                HandleSNMaterialBarcode();
            else if (_materialBarcode != null && _materialBarcode.Parent != Guid.Empty)
                await HandleCompoundMaterialBarcode();
            else
            {
                // The plain path adds one line in the barcode's unit and highlights it.
                TicketItemViewModel addedItem = ViewModel.AddItem(_materialBarcode.GUID, _materialBarcodeUnit);
                ScrollToSelectedItem(addedItem);
            }

            // Clearing after the await means the entry is emptied only once the sub-item picker
            // has been shown.
            _barcodeentry.Text = string.Empty;
            SetBarcodeEntryFocused();
        }

        /// <summary>
        /// True when the barcode material is not yet on the ticket in this unit, related pages are
        /// allowed, the material is not segmented, and the ticket is a sale or a purchase.
        /// </summary>
        private bool CheckRelatedSalePage()
        {
            return (_materialBarcode != null && !ViewModel.IsTicketItemAlreadyAdded(_materialBarcode.GUID, _materialBarcodeUnit)
                && (ShowItemsRelatedPage() && !_materialBarcode.HasSegments && (ViewModel.CurrentTicket.Type == (int)TicketType.Sales || ViewModel.CurrentTicket.Type == (int)TicketType.Purchases)));
        }

        /// <summary>
        /// A null HasCrossSaleMaterials or HasUpSaleMaterials counts as false; each page also needs
        /// its feature turned on in the view model.
        /// </summary>
        private void HandleRelatedSaleMaterialBarcode()
        {
            if ((ViewModel.HasCrossSaleMaterial && (_materialBarcode.HasCrossSaleMaterials == null ? false : _materialBarcode.HasCrossSaleMaterials.Value)))
                ShowCrossSaleMaterialPage(_materialBarcode);

            if ((ViewModel.HasUpSaleMaterial && (_materialBarcode.HasUpSaleMaterials == null ? false : _materialBarcode.HasUpSaleMaterials.Value)))
                ShowUpSaleMaterialPage(_materialBarcode, _materialBarcodeUnit);
        }

        /// <summary>
        /// Opens the serial numbers page for the barcode material, passing the existing ticket line
        /// when the material is already on the ticket in this unit.
        /// </summary>
        private void HandleSNMaterialBarcode()
        {
            if (!ViewModel.IsTicketItemAlreadyAdded(_materialBarcode.GUID, _materialBarcodeUnit))
            {
                ShowSerialNumbersPage(_materialBarcode.GUID);
            }
            else
            {
                TicketItemViewModel _tiketItem = ViewModel.GetTciketItem(_materialBarcode.GUID);
                ShowSerialNumbersPage(_materialBarcode.GUID, _tiketItem);
            }
        }

        /// <summary>
        /// Adds a compound child material found by barcode. It adds directly when the material has
        /// at most one unit or is not yet on the ticket; otherwise a unit picker opens and hands
        /// the chosen unit to OnCellSelected.
        /// </summary>
        private async Task HandleCompoundMaterialBarcode()
        {
            Dictionary<MaterialUnit, string> matUnitList = _materialBarcode.GetUnitList();

            // The third argument, true, changes how IsTicketItemAlreadyAdded matches existing
            // lines for compound materials.
            if (matUnitList.Count <= 1 || !ViewModel.IsTicketItemAlreadyAdded(_materialBarcode.GUID, _materialBarcodeUnit, true))
            {
                TicketItemViewModel addedItem = ViewModel.AddItem(_materialBarcode.GUID, _materialBarcodeUnit);
                ScrollToSelectedItem(addedItem);
            }
            else
            {
                // The unit picker calls OnCellSelected, which sends the choice through the same
                // path as a tapped cell.
                await PopupNavigation.Instance.PushAsync(new MaterialUnitsPage(OnCellSelected, matUnitList, _materialBarcode));
            }
        }

        /// <summary>
        /// Opens the picker for materials that share one barcode; OnDoneChoosingBarcodeMaterials
        /// receives the chosen quantities.
        /// </summary>
        private async void ShowCommonBarcodeMaterialsView(List<MaterialCellViewItem> barcodeMaterials)
        {
            _commonBarcodeMaterialsPage = new CommonBarcodeMaterialsPage(barcodeMaterials, OnDoneChoosingBarcodeMaterials);
            await ShowPopupPageAsync(_commonBarcodeMaterialsPage);
        }

        /// <summary>
        /// Adds what was picked for a shared barcode. Lines with zero quantity are dropped.
        /// Segmented materials each open the sub-item picker with their unit and quantity, the rest
        /// are added in a single AddItems call, and then the picker popup is removed.
        /// </summary>
        private async void OnDoneChoosingBarcodeMaterials(List<MaterialCellViewItem> choosenMaterials)
        {
            // Example: picks of 2, 0 and 1 keep only the two lines with quantity 2 and 1.
            List<MaterialCellViewItem> items = choosenMaterials.Where(m => m.Quantity > 0).ToList();
            List<MaterialCellViewItem> nonCompiundItems = new List<MaterialCellViewItem>();
            // Materials that the view model cannot find are skipped.
            foreach (var item in items)
            {
                Material matItem = ViewModel.GetMaterialByGuid(item.GUID);
                if (matItem != null)
                {
                    if (matItem.HasSegments)
                    {
                        // A failed GCC tax check returns at once: later materials are not added
                        // and the picker stays open.
                        if (!ViewModel.CheckGCCTax(matItem))
                            return;

                        await ShowCompoundSubItemSelection(item.GUID, false, true, item.Unit, true, item.Quantity);
                    }
                    else
                    {
                        nonCompiundItems.Add(item);
                    }
                }
            }
            // Non-segmented picks are added together so that the ticket updates once.
            if (nonCompiundItems != null && nonCompiundItems.Count > 0)
                ViewModel.AddItems(nonCompiundItems);

            // The picker is removed by reference instead of popping the top popup, because
            // sub-item pickers may have been pushed above it.
            await PopupNavigation.Instance.RemovePageAsync(_commonBarcodeMaterialsPage);
        }

        /// <summary>
        /// Recomputes the grid cell size and the carousel height from the page height, and stores
        /// the size in App.ScreenWidth and App.ScreenHeight as whole numbers.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Changes of 2 units or less in both dimensions are ignored.
            if ((Math.Abs(_width - width) > _epsilon) || (Math.Abs(_height - height) > _epsilon))
            {
                _width = width;
                _height = height;
                // The cast truncates; a height of 800.6 is stored as 800.
                App.ScreenHeight = (int)height;
                App.ScreenWidth = (int)width;

                // Example on Android with height 800: 800 - 45 - 67 - 6 = 682 units remain for the
                // grid and its pager.
                double pagingToolBarHeight = App.ScreenHeight - _pageLayoutHeight - _toolbarGridHeight - (_controlSpacing * 2);
                // Continuing the example: (682 - (16 + 16)) / 4 = 162.5, the height of each of the
                // four cell rows.
                double itemSize = (pagingToolBarHeight - ((ItemsPerRow * ItemsPerRow) + (ItemsPerRow * ItemsPerRow))) / ItemsPerRow;
                if (itemSize != listView.ItemSize)
                    listView.ItemSize = itemSize;
                if (ViewModel != null)
                {
                    // The carousel column height subtracts the spacing once, for example 800 - 45
                    // - 67 - 3 = 685.
                    ViewModel.CarouselColumnHeight = App.ScreenHeight - _pageLayoutHeight - _toolbarGridHeight - _controlSpacing;
                }
            }
        }

        /// <summary>
        /// Reattaches the search handler and restores the page after it has been shown before. On a
        /// return visit Initialize and DrawDashBoardGrid reload station data and the grid that
        /// OnDisappearing cleared. The ticket list is rebuilt, cached payment pages are dropped
        /// after a payment round trip, and focus goes back to a barcode entry.
        /// </summary>
        protected override void OnAppearing()
        {
            // Subscribed here and unsubscribed in OnDisappearing, so the handler is attached once
            // per visit.
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                _searchBar.OnTextChanged += OnSearchTextChanged;

            base.OnAppearing();

            // On the first appearance the constructor has already loaded the data, so only the
            // pager is reset, and only if a page was already loaded.
            if (!_firstLoad)
            {
                Initialize();
                DrawDashBoardGrid(false);
            }
            else
            {
                if (FilteredMaterials != null)
                    sfPager.MoveToFirstPage();
                _firstLoad = false;
            }
            // Rebuilds or shows the ticket items list that OnDisappearing removed.
            InitTranactionItemCollectionList();

            // Set by OnPayment before pushing the modal; clearing the cached pages makes the next
            // payment build pages for the current ticket.
            if (ViewModel.IsNavigationFromNoSale)
            {
                ViewModel.IsNavigationFromNoSale = false;

                if (_cashPage != null)
                    ClearCashPage();

                if (_paymentPage != null)
                    ClearPaymentPage();
            }

            // On UWP the keystroke entry takes focus directly; SetBarcodeEntryFocused below covers
            // the toolbar entry on the other platforms.
            if (_keyStrokeBarcodeEntry != null && _keyStrokeBarcodeEntry.IsVisible)
                _keyStrokeBarcodeEntry.Focus();

            // Gives focus to the toolbar barcode entry unless the search bar or a visible manual
            // entry is in use.
            SetBarcodeEntryFocused();
        }

        /// <summary>
        /// Refreshes the menu image and station data from the in-memory repository, then lets the
        /// view model set up its ticket. The layout is built only once, so later changes to
        /// _hasCustomers do not add or remove customer rows; later changes to _stationPaymentAction
        /// reach ShowCashLayout but not the button built by CashLayout.
        /// </summary>
        private void Initialize()
        {
            if (menuButton != null)
                menuButton.SetImage();
            inMemoryData = InMemoryDataRepository.GetInMemoryDataRepository();
            CurrentSuperVisors = inMemoryData.SuperVisors;
            // An empty debit account GUID means the station has no customers.
            _hasCustomers = inMemoryData.CurrentPosCard.DebitAccGUID != Guid.Empty;
            _stationPaymentAction = inMemoryData.CurrentPosCard.PaymentAction;

            // Called at construction and on every return visit, so the view model sets its ticket
            // up again each time the page appears.
            ViewModel.InitializeTicket();
        }

        /// <summary>
        /// Saves the current ticket and exchange transaction into the repository, detaches ticket
        /// line events, clears the material grid and drops the order pages. It also unhooks the
        /// ticket items list and removes it from the grid, so OnAppearing must rebuild it.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                _searchBar.OnTextChanged -= OnSearchTextChanged;

            if (ViewModel != null)
            {
                // Storing the ticket lets it survive while other pages run; the view model reads
                // it back in InitializeTicket.
                inMemoryData.CurrentTicket = ViewModel.CurrentTicket;
                inMemoryData.ExchangeTransaction = ViewModel.ExchangeTransaction;
            }

            // Detaches the view model's handlers from every line of the current ticket and of the
            // sale return ticket.
            UnSubscribeToCurrentTicketItemsEvents();
            UnSubscribeToSaleReturnTicketItemsEvents();

            // Empties the material grid; OnAppearing reloads it through DrawDashBoardGrid.
            ClearMaterialViewOldData();

            if (_orderSalePage != null)
                _orderSalePage = null;

            if (_salesOrdersPickupClosingOutPage != null)
                _salesOrdersPickupClosingOutPage = null;

            // The list is detached, stripped of its source and template, and removed; setting the
            // field to null makes InitTranactionItemCollectionList build a new list.
            if (_matListView != null)
            {
                _matListView.ItemTapped -= OnItemTapped;
                _matListView.ItemsSource = null;
                _matListView.ItemTemplate = null;
                // Removes the list from the row recorded in ticketListViewRowIndex, which is where
                // the rebuilt list goes back.
                ticketViewGrid.Children.Remove(_matListView);
            }
            _matListView = null;
        }

        /// <summary>
        /// Detaches the view model's handlers from each line of the current ticket; with no ticket
        /// it does nothing.
        /// </summary>
        private void UnSubscribeToCurrentTicketItemsEvents()
        {
            if (ViewModel.CurrentTicket == null)
                return;
            foreach (var item in ViewModel.CurrentTicket.TicketItems)
            {
                ViewModel.UnSubscribeToTicketItemEvents(item);
            }
        }

        /// <summary>
        /// Detaches the view model's handlers from each line of the exchange's sale return ticket,
        /// if there is one.
        /// </summary>
        private void UnSubscribeToSaleReturnTicketItemsEvents()
        {
            if (ViewModel.ExchangeTransaction == null)
                return;
            if (ViewModel.ExchangeTransaction.SaleReturnTicket == null)
                return;
            foreach (var item in ViewModel.ExchangeTransaction.SaleReturnTicket.TicketItems)
            {
                ViewModel.UnSubscribeToTicketItemEvents(item);
            }
        }

        /// <summary>
        /// Empties the material grid's data: the list view cells, the FilteredMaterials list and
        /// the pager's paged source.
        /// </summary>
        public void ClearMaterialViewOldData()
        {
            ClearItemListOldData();

            // After a page load FilteredMaterials is the list view's source, which
            // ClearItemListOldData has already emptied, so this block finds Count 0 in that case.
            if (FilteredMaterials != null && FilteredMaterials.Count > 0)
            {
                int matCount = FilteredMaterials.Count;
                for (int i = 0; i < matCount; i++)
                {
                    FilteredMaterials[i] = null;
                }

                FilteredMaterials.Clear();
            }

            // Clearing the paged source keeps it from holding rows of the previous filter.
            if (sfPager.PagedSource != null && sfPager.PagedSource != null)
                sfPager.PagedSource.Clear();

        }

        /// <summary>
        /// Redraws the grid for the current group or search: it clears the old data, recounts,
        /// updates the pager's page count and buttons, and moves to the first page, which triggers
        /// the on-demand load.
        /// </summary>
        private void DrawDashBoardGrid(bool isMatSearch)
        {
            ClearMaterialViewOldData();

            GetMaterialData(isMatSearch);

            sfPager.PageCount = _pagesCount;

            SetPagingButtonCount();

            // With no matches the pager is not moved, so no page is loaded and the grid stays
            // empty.
            if (FilteredMaterialCount > 0)
                sfPager.MoveToFirstPage();
        }

        /// <summary>
        /// Sets the numeric button count (6 on UWP, 5 elsewhere) and picks a display mode from the
        /// page count.
        /// </summary>
        private void SetPagingButtonCount()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                sfPager.NumericButtonCount = CarsoulPageCount;
            }
            else
            {
                sfPager.NumericButtonCount = CarsoulPageCount - 1;
            }
            // Example: 1 page shows numbers only, 4 pages add previous and next, and 10 pages add
            // first and last as well.
            if (_pagesCount == 1)
                sfPager.DisplayMode = PagerDisplayMode.Numeric;
            else if (_pagesCount <= CarsoulPageCount)
                sfPager.DisplayMode = PagerDisplayMode.PreviousNextNumeric;
            else
                sfPager.DisplayMode = PagerDisplayMode.FirstLastPreviousNextNumeric;
        }

        /// <summary>
        /// Counts the materials that match the name search or the current group, and derives the
        /// page count and the "page of" text from that total.
        /// </summary>
        private void GetMaterialData(bool isMatSearch)
        {
            if (isMatSearch)
            {
                FilteredMaterialCount = ViewModel.GetMaterialCountByName(_searchBar.Text, ViewModel.GroupGuid);
            }
            else
                FilteredMaterialCount = ViewModel.GetMaterialCountByGroup(ViewModel.GroupGuid);

            // At least one page, even when nothing matches.
            _pagesCount = 1;

            // Example: 40 materials give ceil(40 / 16) = 3 pages, while 16 or fewer stay at 1.
            if (FilteredMaterialCount > CarsoulPageChildCount)
                _pagesCount = (int)Math.Ceiling((double)FilteredMaterialCount / (double)CarsoulPageChildCount);

            // The localized "PageOf" pattern is filled with the page count.
            ViewModel.PagePositionText = string.Format(LocalizeManager.Localize("PageOf"), _pagesCount);
        }

        /// <summary>
        /// False while the ticket is closing out or is a return ticket linked to a sale; cell and
        /// barcode additions then skip the related-sale and picker pages.
        /// </summary>
        private bool ShowItemsRelatedPage()
        {
            return !ViewModel.CurrentTicket.IsClosingOut && !ViewModel.CurrentTicket.IsReturnTicketForExchangeFromSale && !ViewModel.CurrentTicket.IsReturnTicketReturnedFromSale;
        }

        /// <summary>
        /// Adds a tapped material, or one chosen in a unit picker, to the ticket. selectedUnit must
        /// hold a boxed MaterialUnit. A closed shift shows an error. Otherwise related-sale pages
        /// are offered first, then the material takes the segmented, serial-number or plain path.
        /// </summary>
        private async void OnCellSelected(Guid itemGuid, object selectedUnit)
        {
            // The closed-shift error needs a loaded repository and shift; with no repository or no
            // shift, nothing at all happens.
            if (inMemoryData != null && inMemoryData.CurrentShift != null && !inMemoryData.CurrentShift.IsOpenedShift)
            {
                ShowErrorMessage(AppResources.AddMaterialOnCloseShfitErrorMsgTitle, AppResources.AddMaterialOnCloseShfitErrorMsg);
                return;
            }

            // Everything below needs an opened shift and a current ticket.
            if (inMemoryData != null && inMemoryData.CurrentShift != null && inMemoryData.CurrentShift.IsOpenedShift)
            {
                if (ViewModel.CurrentTicket != null)
                {
                    var currentItem = ViewModel.GetSelectedMaterialByGuid(itemGuid);

                    // Cross-sale and up-sale pages open only for non-segmented materials on sales
                    // or purchases, when the feature is on, the material has related items and it
                    // is not yet on the ticket in this unit.
                    if (currentItem != null && ShowItemsRelatedPage() && !currentItem.HasSegments && (ViewModel.CurrentTicket.Type == (int)TicketType.Sales || ViewModel.CurrentTicket.Type == (int)TicketType.Purchases))
                    {
                        if (ViewModel.HasCrossSaleMaterial && currentItem.HasCrossSaleMaterials != null && currentItem.HasCrossSaleMaterials.Value && !ViewModel.IsTicketItemAlreadyAdded(itemGuid, (MaterialUnit)selectedUnit))
                            ShowCrossSaleMaterialPage(currentItem);
                        if (ViewModel.HasUpSaleMaterial && currentItem.HasUpSaleMaterials != null && currentItem.HasUpSaleMaterials.Value && !ViewModel.IsTicketItemAlreadyAdded(itemGuid, (MaterialUnit)selectedUnit))
                            ShowUpSaleMaterialPage(currentItem, (MaterialUnit)selectedUnit);
                    }
                    // Segmented materials pass the GCC tax check first. If the ticket already has
                    // a compound line for this material and unit, that line's sub-material is
                    // added again; otherwise the sub-item picker opens.
                    if (currentItem != null && ShowItemsRelatedPage() && currentItem.HasSegments)
                    {
                        if (!ViewModel.CheckGCCTax(currentItem))
                            return;
                        // The existing line supplies the sub-material that was chosen before.
                        TicketItemViewModel ticketItem = ViewModel.GetTciketCompoundItem(itemGuid, (MaterialUnit)selectedUnit);
                        if (ticketItem == null || ticketItem.MatGuid.IsNullOrEmpty())
                            await ShowCompoundSubItemSelection(itemGuid, false, false);
                        else
                        {
                            TicketItemViewModel addedItem = ViewModel.AddItem((Guid)ticketItem.MatGuid, (MaterialUnit)selectedUnit);
                            if (addedItem != null)
                                ScrollToSelectedItem(addedItem);
                        }
                    }
                    else if (currentItem != null && ShowItemsRelatedPage() && currentItem.SNFlag == true)
                    {
                        if (!ViewModel.IsTicketItemAlreadyAdded(itemGuid, (MaterialUnit)selectedUnit))
                        {
                            ShowSerialNumbersPage(itemGuid);
                        }
                        else
                        {
                            TicketItemViewModel _tiketItem = ViewModel.GetTciketItem(itemGuid);
                            ShowSerialNumbersPage(itemGuid, _tiketItem);
                        }
                    }
                    else
                    {
                        // The plain path; it also applies to segmented and serial-numbered
                        // materials while related pages are not allowed.
                        TicketItemViewModel addedItem = ViewModel.AddItem(itemGuid, (MaterialUnit)selectedUnit);
                        if (addedItem != null)
                            ScrollToSelectedItem(addedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Delete callback for a serial-numbered line left with no serial numbers: it removes the
        /// line, cancels special offers and closes the top popup.
        /// </summary>
        public async void EmptySerialNumbers(TicketItemViewModel ticketItemToDelete)
        {
            ViewModel.CurrentTicket.TicketItems.Remove(ticketItemToDelete);
            ViewModel.CancelSpecialOffers(true);
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Sets the line's quantity and serial list from the entered serial numbers. For example, 3
        /// serials give Qty 3 and the text "3 &gt;". It then closes the top popup.
        /// </summary>
        private async void UpdateTicketItemQtyFromSerialNumbersCount(List<SerialNumberItemViewModel> addedSerialNumbers, TicketItemViewModel item)
        {
            // The quantity follows the serial count.
            item.Qty = addedSerialNumbers.Count;
            item.SerialNumbers = addedSerialNumbers.Select(s => s.SerialNumber).ToList();
            item.SerialNumbersCount = addedSerialNumbers.Count.ToString() + " >";
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Result of the serial numbers page. An existing line with no serials is offered for
        /// deletion, and an existing line with serials is reconciled with its quantity. A new
        /// material with serials is added with one line per material, quantity equal to the serial
        /// count.
        /// </summary>
        private async void OnDoneSerialNumbers(List<SerialNumberItemViewModel> addedSerialNumbers, Material mat, TicketItemViewModel ticketItem)
        {
            // The existing-line check always uses Unit1, the unit the new line is also added in.
            if (ViewModel.IsTicketItemAlreadyAdded(mat.GUID, MaterialUnit.Unit1))
            {
                // The view model decides whether to delete; EmptySerialNumbers performs the
                // deletion and closes the popup, so this method returns here.
                if (addedSerialNumbers.Count == 0)
                {
                    ViewModel.DeleteForLackSerialNumbers(EmptySerialNumbers, ticketItem);
                    return;
                }

                TicketItemViewModel ti = ViewModel.GetTciketItem(mat.GUID);
                if (ti != null)
                {
                    ViewModel.IsSerialNumbersCountEqualTicketItemQty(addedSerialNumbers, ti, UpdateTicketItemQtyFromSerialNumbersCount);
                    return;
                }
            }
            else
            {
                // Example: entering 4 serials for a new material adds one line with quantity 4 in
                // Unit1.
                if (addedSerialNumbers.Count > 0)
                {
                    TicketItemViewModel addedItem = ViewModel.AddItem(mat.GUID, MaterialUnit.Unit1, addedSerialNumbers.Count);
                    if (addedItem != null)
                    {
                        ScrollToSelectedItem(addedItem);

                        Guid ticketItemGuid = addedItem.GUID;
                        // Each serial is tied to the new line's GUID before the list is attached
                        // to the line.
                        foreach (SerialNumberItemViewModel sn in addedSerialNumbers)
                            sn.SerialNumber.TicketItemGUID = ticketItemGuid;

                        TicketItemViewModel ti = ViewModel.GetTciketItem(mat.GUID);
                        if (ti != null)
                            ti.SerialNumbers = addedSerialNumbers.Select(s => s.SerialNumber).ToList();

                    }
                }
                else if (addedSerialNumbers.Count == 0 && mat != null && (mat.HasUpSaleMaterials.Value || mat.HasCrossSaleMaterials.Value))
                {
                    // With no serials and related materials present, every popup is closed,
                    // including any cross-sale or up-sale page opened before this one.
                    await PopupNavigation.Instance.PopAllAsync();
                    return;
                }
            }

            // In the remaining cases only the serial numbers popup is closed.
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Opens the sub-item picker for a segmented material, or warns when it has no sub-items.
        /// It returns true after either outcome and false only when an exception occurred, whose
        /// message is shown. The picker's OK calls OnCompoundSubItemSelected.
        /// </summary>
        private async Task<bool> ShowCompoundSubItemSelection(Guid compoundItemGuid, bool showUnitList, bool hasMaterialUnit = false, MaterialUnit selectedMatUnit = MaterialUnit.Unit1, bool hasInitQty = false, double initQty = 1d)
        {
            bool result = false;
            try
            {
                // The service is asked first, so the picker is built only for materials that have
                // sub-items.
                if (MaterialsService.HasSubItems(compoundItemGuid))
                {
                    _selectSubItemPickerPage = new CompoundSubItemPickerPage(compoundItemGuid, showUnitList, hasMaterialUnit, selectedMatUnit, hasInitQty, initQty);
                    _selectSubItemPickerPage.OnOkButtonClick += OnCompoundSubItemSelected;
                    await ShowPopupPageAsync(_selectSubItemPickerPage);
                }
                else
                {
                    AlertManager.DisplayAlert(AppResources.Warning, AppResources.CompoundItemHasNoSubItems, AppResources.Ok);
                }
                // A "no sub-items" warning still counts as handled.
                result = true;
            }
            catch (Exception ex)
            {
                AlertManager.DisplayAlert(AppResources.Error, ex.Message, AppResources.Ok);
            }

            return result;
        }

        /// <summary>
        /// Adds the sub-item chosen in the picker in its unit and quantity, offering cross-sale and
        /// up-sale pages first when it is not yet on the ticket. A null sub-item shows a warning
        /// and returns false.
        /// </summary>
        public bool OnCompoundSubItemSelected(Material selectedSubItem, MaterialUnit selectedUnit, double qty = 1d)
        {
            bool result = false;
            if (selectedSubItem != null)
            {
                // Each related page is offered only when the sub-item is not already on the ticket
                // in this unit; the true argument lets those pages fall back to the parent
                // material.
                if (!ViewModel.IsTicketItemAlreadyAdded(selectedSubItem.GUID, selectedUnit))
                    ShowCrossSaleMaterialPage(selectedSubItem, true);
                if (!ViewModel.IsTicketItemAlreadyAdded(selectedSubItem.GUID, selectedUnit))
                    ShowUpSaleMaterialPage(selectedSubItem, selectedUnit, true);
                // The quantity is narrowed to float for AddItem.
                TicketItemViewModel addedItem = ViewModel.AddItem(selectedSubItem.GUID, selectedUnit, (float)qty);
                ScrollToSelectedItem(addedItem);

                result = true;
            }
            else
            {
                AlertManager.DisplayAlert(AppResources.Warning, AppResources.CompoundSubItemNotExist, AppResources.Ok);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Opens the serial numbers page for a material, passing the existing line when there is
        /// one. Sale-linked return tickets and unknown materials do nothing. The ticket type is
        /// passed so that the page can treat sales and purchases differently.
        /// </summary>
        private async void ShowSerialNumbersPage(Guid itemGuid, TicketItemViewModel ticketItem = null)
        {
            if (ViewModel.CurrentTicket.IsReturnTicketForExchangeFromSale || ViewModel.CurrentTicket.IsReturnTicketReturnedFromSale)
                return;

            Material selectedMaterial = ViewModel.GetSelectedMaterialByGuid(itemGuid);

            if (selectedMaterial == null)
                return;

            // OnDoneSerialNumbers receives the result when the page finishes.
            _serialNumbersPage = new SerialNumbersPage(selectedMaterial, ticketItem, OnDoneSerialNumbers
                                                        , (TicketType)ViewModel.CurrentTicket.Type);
            await ShowPopupPageAsync(_serialNumbersPage);

        }

        /// <summary>
        /// Adds the cross-sale picks with a quantity above zero and closes the top popup.
        /// </summary>
        private async void OnDoneCrossSaleMaterials(List<MaterialCellViewItem> choosenMaterials)
        {
            ViewModel.AddItems(choosenMaterials.Where(m => m.Quantity > 0).ToList());
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Offers materials related to the given one as a cross sale. When the caller marks a
        /// compound sub-item that has no related materials of its own, the parent's list and
        /// question are used instead. Nothing opens when the feature is off, the GCC tax coding is
        /// none, or the list ends up empty.
        /// </summary>
        private async void ShowCrossSaleMaterialPage(Material item, bool isCompoundMaterial = false)
        {
            List<Material> crossSaleRelatedMat = new List<Material>();

            // Returns before any lookup when the feature is off.
            if (ViewModel == null || !ViewModel.HasCrossSaleMaterial)
                return;

            Material selectedMaterial = item;
            if (selectedMaterial != null || selectedMaterial.HasCrossSaleMaterials == true)
            {
                // The related list is read for the item first, before the tax coding check.
                crossSaleRelatedMat = MaterialsService.GetCrossSaleRelatedMaterialByGuid(item.GUID);

                if (ViewModel.IsMaterialGCCTaxCodingNone(selectedMaterial))
                    return;

                // The parent fallback applies only to compound sub-items (non-empty Parent) whose
                // own list is empty.
                if (isCompoundMaterial && !selectedMaterial.Parent.IsNullOrEmpty())
                    if (crossSaleRelatedMat == null || crossSaleRelatedMat.Count == 0)
                    {
                        selectedMaterial = ViewModel.GetSelectedMaterialByGuid(selectedMaterial.Parent);
                        crossSaleRelatedMat = MaterialsService.GetCrossSaleRelatedMaterialByGuid(selectedMaterial.GUID);
                        if (crossSaleRelatedMat == null || crossSaleRelatedMat.Count == 0)
                            return;
                    }
                var crossMaterials = ViewModel.GetMaterialsItemsFromCrossSaleList(crossSaleRelatedMat);

                if (crossMaterials == null || crossMaterials.Count == 0)
                    return;

                // The popup's question comes from selectedMaterial, which is the parent when the
                // fallback was used.
                _crossSalePage = new CrossSaleMaterialPage(crossMaterials, selectedMaterial.LocalizedCrossSaleQuestion, OnDoneCrossSaleMaterials);
                await ShowPopupPageAsync(_crossSalePage);

            }
        }

        /// <summary>
        /// Replaces the original line, identified by material and unit, with the up-sale picks
        /// whose quantity is above zero, then closes the top popup.
        /// </summary>
        private async void OnDoneUpSaleMaterials(List<MaterialCellViewItem> choosenMaterials, Guid materialGuid, MaterialUnit materialUnit)
        {
            ViewModel.ReplaceItem(materialGuid, materialUnit, choosenMaterials.Where(m => m.Quantity > 0).ToList());
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Offers up-sale alternatives for the given material, with the same parent fallback and
        /// early returns as ShowCrossSaleMaterialPage. The original item's GUID and unit, not the
        /// parent's, are passed so that the replacement targets the line actually added.
        /// </summary>
        private async void ShowUpSaleMaterialPage(Material item, MaterialUnit selectedUnit, bool isCompoundMaterial = false)
        {
            List<Material> upSaleRelatedMat = new List<Material>();

            if (ViewModel == null || !ViewModel.HasUpSaleMaterial)
                return;

            Material selectedMaterial = item;
            if (selectedMaterial != null || selectedMaterial.HasUpSaleMaterials == true)
            {
                upSaleRelatedMat = MaterialsService.GetUpSaleRelatedMaterialByGuid(item.GUID);

                if (ViewModel.IsMaterialGCCTaxCodingNone(selectedMaterial))
                    return;

                // A compound sub-item with no up-sale list of its own uses its parent's list.
                if (isCompoundMaterial && !selectedMaterial.Parent.IsNullOrEmpty())
                    if (upSaleRelatedMat == null || upSaleRelatedMat.Count == 0)
                    {
                        selectedMaterial = ViewModel.GetSelectedMaterialByGuid(selectedMaterial.Parent);
                        upSaleRelatedMat = MaterialsService.GetUpSaleRelatedMaterialByGuid(selectedMaterial.GUID);
                        if (upSaleRelatedMat == null || upSaleRelatedMat.Count == 0)
                            return;
                    }

                var upMaterials = ViewModel.GetMaterialsItemsFromUpSaleList(upSaleRelatedMat);

                if (upMaterials == null || upMaterials.Count == 0)
                    return;

                // The question text comes from the material's LocalizedCrossSaleQuestion.
                _upSalePage = new UpSaleMaterialPage(upMaterials, selectedMaterial.LocalizedCrossSaleQuestion, OnDoneUpSaleMaterials, item.GUID, selectedUnit);
                await ShowPopupPageAsync(_upSalePage);
            }
        }
        /// <summary>
        /// Puts focus on the toolbar barcode entry so that scanner input lands there, unless the
        /// user is in the search bar or a visible manual or keystroke entry is in use.
        /// </summary>
        public void SetBarcodeEntryFocused()
        {
            // Focus is left alone while the search bar is tapped, so typing a search is not
            // interrupted.
            if (_searchBar != null && _searchBar.IsTapped)
                return;

            if (barcodeEntry != null && barcodeEntry.IsVisible)
                return;

            if (_keyStrokeBarcodeEntry != null && _keyStrokeBarcodeEntry.IsVisible)
                return;

            // Only the toolbar entry is focused here; it exists only outside UWP.
            if (_autoDetectedBarcodeEntry != null)
                _autoDetectedBarcodeEntry.Focus();
        }

        /// <summary>
        /// Drops the cached cash page so that the next cash payment builds a new one.
        /// </summary>
        private void ClearCashPage()
        {
            _cashPage = null;
        }

        private void ClearPaymentPage()
        {
            _paymentPage = null;
        }

        /// <summary>
        /// Makes sure the ticket items list is present and visible. A hidden list is shown and
        /// given the ticket's lines if it has no source; a list removed by OnDisappearing is
        /// rebuilt into its recorded row.
        /// </summary>
        private void InitTranactionItemCollectionList()
        {
            // A list that exists and is visible is left as it is.
            if (_matListView != null && !_matListView.IsVisible)
            {
                _matListView.IsVisible = true;

                if (_matListView.ItemsSource == null && ViewModel.CurrentTicket != null)
                    _matListView.ItemsSource = ViewModel.CurrentTicket.TicketItems;
            }
            else
            {
                // The rebuilt list binds to CurrentTicket.TicketItems through
                // BuildTicketItemsListView and goes back into ticketListViewRowIndex.
                if (_matListView == null)
                {
                    ticketViewGrid.Children.Add(BuildTicketItemsListView(), 0, ticketListViewRowIndex);
                    _matListView.IsVisible = true;
                }
            }
        }
    }
}
