/*
 * Shows a popup that lets the user pick a material group from a paged, searchable grid, then
 * raises GroupSelected with the group's Guid and name and closes itself. The constructor builds
 * three rows: a search bar, an SfListView laid out four cells across, and a bottom row with an
 * all-materials icon, an on-demand SfDataPager with a page label, and an inventory icon.
 * InitPagingCountData asks the view model how many groups match the search text and derives the
 * page count. For each page, DataPager_OnDemandLoading fetches that slice through GetData, wires
 * every cell back to OnCellSelected and swaps it into the list. A search click, clearing the text
 * on iOS or Android, or any appearance after the first calls DrawDashBoardGrid, which clears old
 * cells, recounts and returns to page one.
 */
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Pages.ReportViews;
using PosSmartDevices.Pages.GridViews;
using PosSmartDevices.Controls;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms.DataPager;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Common;
using PosSmartDevices;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPage : PopupPageBase
    {
        #region Variables
        /// <summary>
        /// Empty default handlers let both events be invoked without a null check.
        /// </summary>
        public event Action MaterialListChanged = () => { };
        /// <summary>
        /// Carries the group Guid and its display name; AllMaterialsOnTappedHandler raises it with
        /// Guid.Empty and the all-materials label.
        /// </summary>
        public event Action<Guid, string> GroupSelected = (a, c) => { };

        private CustomSearchBar _searchBar = null;
        private Button _materialsInventory = null;

        /// <summary>
        /// Set by InitPagingCountData and never below 1.
        /// </summary>
        private int _pagesCount = 0;
        /// <summary>
        /// Height of the bottom row; it is also subtracted when sizing the list and its cells.
        /// </summary>
        private int _pageLabelLayoutHeight = 45;
        private int _controlSpacing = 3;

        /// <summary>
        /// Cells per page, used as the pager's PageSize; 16 fills the four-across grid in four
        /// rows.
        /// </summary>
        private int CarsoulPageChildCount = 16;
        /// <summary>
        /// Base number of numeric pager buttons; SetPagingButtonCount uses one fewer outside UWP.
        /// </summary>
        private int CarsoulPageCount = 6;
        private int ItemsPerRow = 4;

        private SfListView listView = null;
        private SfDataPager sfPager = null;

        /// <summary>
        /// Read once when the page is built and passed to every FilterGroup call.
        /// </summary>
        bool isRtl = Configuration.IsRtl();

        #endregion
        public GroupPage()
        {
            InitializeComponent();
            // This must run before InitPagingCountData, which calls into ViewModel.
            ReIntialize();

            // _searchBar is still null here, so the first count uses empty search text.
            InitPagingCountData();


            // The popup is two thirds of the screen wide and four fifths tall, e.g. a 1000-high
            // screen gives 800.
            layout.WidthRequest = App.ScreenWidth / 3 * 2;
            layout.HeightRequest = App.ScreenHeight / 5 * 4;
            layout.BackgroundColor = Color.White;
            layout.Spacing = _controlSpacing;

            // -- Build Search Bar Grid -- //
            Grid searchBarGrid = new Grid();
            searchBarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            _searchBar = new CustomSearchBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                TextColor = Color.Black,
                Placeholder = AppResources.Search,
                Margin = new Thickness(3, 0, 3, 0),
                Image = "SearchIcons.png",
                BorderThicknessColor = Color.LightGray,
                BorderThickness = Device.RuntimePlatform == "UWP" ? new Thickness(1, 1, 1, 1) : new Thickness(2, 2, 2, 2),
                SearchTextWidthSize = 4.75,
                SearchIconWidthSize = 0.25,
            };
            _searchBar.OnClicked += OnSearch;

            _materialsInventory = new Button
            {
                Style = ApplicationResourceDictionary.WhiteBackgroundButtonStyle,
                BorderColor = Color.White,
                BorderWidth = 0,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                Text = AppResources.MaterialsInventory,
                Margin = 3,
            };

            searchBarGrid.Children.Add(_searchBar, 0, 0);

            layout.Children.Add(searchBarGrid);

            // --- Build List View ---   
            listView = new SfListView();
            // Placeholder size; SetListItemSize replaces it once layout.HeightRequest is set.
            listView.ItemSize = CarsoulPageChildCount;
            listView.ItemTemplate = new DataTemplate(typeof(CellView));
            listView.LayoutManager = new GridLayout() { SpanCount = ItemsPerRow };
            listView.VerticalOptions = LayoutOptions.FillAndExpand;
            // Height left after the bottom row, one spacing and two fixed offsets, e.g. 800 - 45 -
            // 3 - 67 - 50 = 635.
            listView.HeightRequest = layout.HeightRequest - _pageLabelLayoutHeight - _controlSpacing - 67 - 50;
            listView.BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground;
            listView.ItemSpacing = new Thickness(_controlSpacing);

            // The list's tap event selects a group only on Android; on every platform, cells also
            // get OnCellSelectedAction in DataPager_OnDemandLoading.
            if (Device.RuntimePlatform == "Android")
                listView.ItemTapped += ListView_ItemTapped;


            SetListItemSize();
            // --- Build sf Pager ---       
            sfPager = new SfDataPager();
            // With on-demand paging the pager holds no full source; it raises OnDemandLoading with
            // a StartIndex and PageSize for each page it shows.
            sfPager.UseOnDemandPaging = true;
            sfPager.PageSize = CarsoulPageChildCount;
            sfPager.PageCount = _pagesCount;
            SetPagingButtonCount();
            sfPager.HorizontalOptions = LayoutOptions.FillAndExpand;
            sfPager.VerticalOptions = LayoutOptions.Center;
            sfPager.OnDemandLoading += DataPager_OnDemandLoading;

            layout.Children.Add(listView);

            // ---- Build Bottom ---- //
            double iconSize = Device.RuntimePlatform == "UWP" ? 35 : 40;

            FancyImage allMaterialsIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = iconSize,
                WidthRequest = iconSize,
                Margin = new Thickness(2),
                BackgroundColor = Color.White,
                Source = ImageResourceExtension.GetImageSource("allproduct.png")
            };
            allMaterialsIcon.Tapped +=AllMaterialsOnTappedHandler;
            Label dataPagerIndexLabel = new Label
            {
                TextColor=Color.Gray,
                BackgroundColor=Color.White,
                HorizontalOptions=LayoutOptions.Center,
                VerticalOptions=LayoutOptions.Center
            };
            // Binds to the view model's PagePositionText, which InitPagingCountData fills.
            dataPagerIndexLabel.SetBinding(Label.TextProperty, new Binding("PagePositionText"));
            Grid dataPagerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // The pager takes nine tenths of the middle cell and the page label takes the rest.
            dataPagerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) });
            dataPagerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
            dataPagerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            dataPagerGrid.Children.Add(sfPager, 0, 0);
            dataPagerGrid.Children.Add(dataPagerIndexLabel, 1, 0);

            FancyImage materialsInventoryIcon = new FancyImage
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = iconSize,
                WidthRequest = iconSize,
                Margin = new Thickness(3),
                BackgroundColor = Color.Transparent,
                Source = ImageResourceExtension.GetImageSource("stockbalance.png")
            };
            materialsInventoryIcon.Tapped += OnMaterialsInventoryClick;
            // The inventory icon shows or hides with the view model's IsMaterialsInventoryVisible
            // flag.
            materialsInventoryIcon.SetBinding(IsVisibleProperty, new Binding("IsMaterialsInventoryVisible"));

            Grid bottomGrid = new Grid();
            bottomGrid.HorizontalOptions = LayoutOptions.Fill;
            // Both icons take their own width and the pager grid fills the column between them.
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            bottomGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(_pageLabelLayoutHeight) });
            bottomGrid.Children.Add(allMaterialsIcon, 0, 0);
            bottomGrid.Children.Add(dataPagerGrid, 1, 0);
            bottomGrid.Children.Add(materialsInventoryIcon, 2, 0);
            layout.Children.Add(bottomGrid);
        }

        /// <summary>
        /// Raises GroupSelected with an empty Guid before closing, so handlers run while the popup
        /// is still open.
        /// </summary>
        private async void AllMaterialsOnTappedHandler(object arg1, EventArgs arg2)
        {
             GroupSelected.Invoke(Guid.Empty, AppResources.AllMaterialsLabel);
            await this.Navigation.PopPopupAsync(true);
   
        }

        /// <summary>
        /// A view model is created only when no binding context exists, so repeated calls from
        /// OnAppearingAnimationEnd keep the existing one and its state.
        /// </summary>
        public void ReIntialize()
        {
            if (BindingContext == null)
                BindingContext = ViewModel = new GroupPageViewModel();
        }

        public GroupPageViewModel ViewModel { get; set; }
        private void OnCancel(object sender, EventArgs e)
        {
            this.Navigation.PopPopupAsync(true);
        }
        private void OnSearch(object sender, EventArgs e)
        {
            DrawDashBoardGrid();
        }
        /// <summary>
        /// Only on iOS and Android, and only when the text becomes empty, does typing reload the
        /// grid; other text waits for the search button.
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            if ((Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android") && string.IsNullOrEmpty(_searchBar.Text)) OnSearch(sender, e);
        }

        private bool _firstLoad = true;

        /// <summary>
        /// On the first appearance the pager is moved to page one only when more than one group
        /// matches; every later appearance redraws the whole grid.
        /// </summary>
        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
            ReIntialize();
            if (!_firstLoad)
            {
                DrawDashBoardGrid();
                return;
            }
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                if (FilteredGroupCount > 1)
                    sfPager.MoveToFirstPage();
            }
            // After this, each appearance takes the DrawDashBoardGrid path above.
            _firstLoad = false;
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing first means clearing the text below cannot run OnSearchTextChanged;
            // OnAppearing subscribes again.
            _searchBar.OnTextChanged -= OnSearchTextChanged;
            _searchBar.Text = string.Empty;
            ClearMaterialViewOldData();
            base.OnDisappearing();
        }
        /// <summary>
        /// Needs a connection and at least one store for the current POS card; only then does it
        /// close the popup and open the inventory report modally.
        /// </summary>
        private async void OnMaterialsInventoryClick(object sender, EventArgs e)
        {

            if (!await ViewModel.CheckInternetConnected())
            {
                AlertManager.DisplayAlert(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
                return;
            }
            var num_Stores = await DataRepository.MaterialsInventoryService.GetNumberStationStores(InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.Guid);
            if (num_Stores <= 0)
            {
                AlertManager.DisplayAlert(AppResources.NoPOSStoresError, AppResources.NoPOSStoresMsg, AppResources.Cancel);
                return;
            }
            // The popup is closed before the report is pushed onto the app navigator.
            await this.Navigation.PopPopupAsync(true);
            await App.Navigator.Navigation.PushModalAsync(new MaterialsInventoryReport(false));
        }

        /// <summary>
        /// Order matters: old cells are cleared, the match count and page count are recomputed with
        /// the current search text, and the pager's count and buttons are updated before moving to
        /// page one. With zero matches the pager is not moved and the list stays empty.
        /// </summary>
        private void DrawDashBoardGrid()
        {
            ClearMaterialViewOldData();
            InitPagingCountData();
            sfPager.PageCount = _pagesCount;
            SetPagingButtonCount();
            if (FilteredGroupCount >= 1)
                sfPager.MoveToFirstPage();
        }

        protected override void OnAppearing()
        {
            // Subscribed on the same platforms that OnSearchTextChanged acts on; OnDisappearing
            // removes it.
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android") _searchBar.OnTextChanged += OnSearchTextChanged;
            base.OnAppearing();
        }

        /// <summary>
        /// The view model records the choice first, and GroupSelected fires only if it resolved a
        /// SelectedGroup; the popup closes either way.
        /// </summary>
        private async void OnCellSelected(Guid itemGuid, object args)
        {
            ViewModel.SetSelectedGroup(itemGuid, args.ToString());

            if (ViewModel.SelectedGroup != null)
                GroupSelected(itemGuid, args.ToString());

            await this.Navigation.PopPopupAsync(true);
        }
        int FilteredGroupCount = 0;
        /// <summary>
        /// Example: 35 matches at 16 per page give ceil(35 / 16) = 3 pages; 16 or fewer, including
        /// zero, give one page.
        /// </summary>
        private void InitPagingCountData()
        {
            string searchText = string.Empty;
            if (_searchBar != null)
                searchText = _searchBar.Text;

            FilteredGroupCount = ViewModel.GetGroupCount(searchText);

            _pagesCount = 1;
            if (FilteredGroupCount > CarsoulPageChildCount)
                _pagesCount = (int)Math.Ceiling((double)FilteredGroupCount / CarsoulPageChildCount);

            // The localized PageOf format receives only the page count.
            ViewModel.PagePositionText = string.Format(LocalizeManager.Localize("PageOf"), _pagesCount);
        }

        private List<CellViewModel> GetData(int startIndex, int count)
        {
            // Reads _searchBar.Text directly; the pager's events can only arrive after the
            // constructor has created the search bar.
            return ViewModel.FilterGroup(startIndex, count, _searchBar.Text, isRtl);
        }

        private void SetPagingButtonCount()
        {
            // Six numeric buttons on UWP, five elsewhere.
            if (Device.RuntimePlatform == "UWP")
                sfPager.NumericButtonCount = CarsoulPageCount;
            else
                sfPager.NumericButtonCount = CarsoulPageCount - 1;

            // A single page shows plain numbers; any larger count shows first, last, previous and
            // next buttons alongside them.
            if (_pagesCount == 1)
                sfPager.DisplayMode = PagerDisplayMode.Numeric;
            else if (_pagesCount <= CarsoulPageCount)
                sfPager.DisplayMode = PagerDisplayMode.FirstLastPreviousNextNumeric;
            else
                sfPager.DisplayMode = PagerDisplayMode.FirstLastPreviousNextNumeric;
        }

        #region List View
        private void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData != null && e.ItemData is CellViewModel)
            {
                var data = e.ItemData as CellViewModel;
                OnCellSelected(data.GUID, data.LocalizedName);
            }
        }
        /// <summary>
        /// A null slice leaves the current list untouched; otherwise the pager cache is reset, the
        /// old cells are detached, and the new cells are wired and shown, even when the slice is
        /// empty.
        /// </summary>
        private void DataPager_OnDemandLoading(object sender, OnDemandLoadingEventArgs e)
        {
            List<CellViewModel> items = GetData(e.StartIndex, e.PageSize);
            if (items != null)
            {
                List<CellViewModel> vItems = items;

                sfPager.PagedSource.ResetCache();
                ClearItemListOldData();

                if (vItems != null && vItems.Count > 0)
                {
                    int vItemsCount = vItems.Count;
                    for (int i = 0; i < vItemsCount; i++)
                    {
                        CellViewModel vItem = vItems[i];
                        // Lets a cell report its own selection back to this page.
                        vItem.OnCellSelectedAction = OnCellSelected;
                    }
                }

                listView.ItemsSource = vItems;
            }
        }

        /// <summary>
        /// Acts only when ItemsSource is a List&lt;CellViewModel&gt;. It drops each old cell's
        /// selection delegate and command so they no longer reach this page, then empties the list
        /// and unbinds it.
        /// </summary>
        private void ClearItemListOldData()
        {
            if (listView.ItemsSource != null && listView.ItemsSource is List<CellViewModel>)
            {
                var mView = listView.ItemsSource as List<CellViewModel>;
                int mViewsCount = mView.Count;
                for (int i = 0; i < mViewsCount; i++)
                {
                    CellViewModel mItem = mView[i];
                    mItem.OnCellSelectedAction = null;
                    mItem.OnCellSelectedCommand = null;
                    mItem = null;
                }
                mView.Clear();
                listView.ItemsSource = null;
            }
        }

        /// <summary>
        /// Public, and also run from OnDisappearing so a hidden popup keeps no cells.
        /// </summary>
        public void ClearMaterialViewOldData()
        {
            ClearItemListOldData();
            if (sfPager.PagedSource != null && sfPager.PagedSource != null)
                sfPager.PagedSource.Clear();
        }

        /// <summary>
        /// Rows and columns both equal ItemsPerRow, so each cell gets a quarter of the usable
        /// height. Example: 800 - 45 - 6 - 67 - 50 = 632, which gives 632 / 4 = 158 on UWP, or (632
        /// - 16) / 4 = 154 elsewhere.
        /// </summary>
        private void SetListItemSize()
        {
            double height = layout.HeightRequest - _pageLabelLayoutHeight - (_controlSpacing * 2) - 67 - 50;
            double itemSize = ((height - (Device.RuntimePlatform == "UWP" ? 0 : ItemsPerRow * ItemsPerRow))) / ItemsPerRow;
            listView.ItemSize = itemSize;
        }
        #endregion
    }
}
