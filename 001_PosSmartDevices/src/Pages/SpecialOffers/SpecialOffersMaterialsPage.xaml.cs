/*
 * A popup page that lists special-offer materials in a four-column grid and pages them on demand
 * with a data pager, filtered by the search bar text. The constructor binds the view model, counts
 * the filtered records to set the page count, then builds the list and a pager row that holds a
 * label bound to PagePositionText. Each page request from the pager goes to
 * DataPager_OnDemandLoading, which fetches that slice and swaps it into the list after detaching
 * the old cells' callbacks. Searching, and appearing again after the first time, both clear the
 * data, recount and jump to the first page. Disappearing detaches the search handlers and clears
 * the text and the data.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Pages.Base;
using Xamarin.Forms;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.GridViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms.DataPager;
using PosSmartDevices.Common;
using PosSmartDevices.Utilities;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.PageModels.SpecialOfferViewModels;

namespace PosSmartDevices.Pages.SpecialOffers
{
    public partial class SpecialOffersMaterialsPage : PopupPageBase
    {
        Label pageLabel;
        public SpecialOfferViewModel ViewModel { get; set; }
        /// <summary>
        /// Number of pager pages, at least 1, recomputed by InitPagingCountData.
        /// </summary>
        int _pagesCount = 0;
        int _pageLabelLayoutHeight = 40;
        int _controlSpacing = 3;
        /// <summary>
        /// Record count for the current search text; it is 0 when the count query throws.
        /// </summary>
        int FilteredGroupCount;

        /// <summary>
        /// Items per page, used both as the pager PageSize and as the divisor for the page count.
        /// </summary>
        int CarsoulPageChildCount = 16;
        /// <summary>
        /// Upper limit on numeric buttons on UWP, and the page count above which the first/last
        /// buttons are shown.
        /// </summary>
        int CarsoulPageCount = 6;
        /// <summary>
        /// Grid column count; SetListItemSize also divides the list height by it, so four rows fill
        /// the list.
        /// </summary>
        int ItemsPerRow = 4;
        SfListView listView = null;
        SfDataPager sfPager = null;
        /// <summary>
        /// Read once at construction and passed on each page fetch.
        /// </summary>
        bool isRtl = Configuration.IsRtl();
        /// <summary>
        /// The first OnAppearingAnimationEnd only moves to the first page, because the constructor
        /// has already counted; later ones redraw fully.
        /// </summary>
        bool _firstLoad = true;

        public SpecialOffersMaterialsPage(SpecialOfferViewModel specialOffer)
        {
            InitializeComponent();
            // Must run before InitPagingCountData, which reads ViewModel and writes its
            // PagePositionText.
            ReInitialize(specialOffer);
            InitPagingCountData();
            // Popup size is two thirds of the screen width and four fifths of its height, e.g. a
            // 1000 height gives 800.
            layout.WidthRequest = App.ScreenWidth / 3 * 2;
            layout.HeightRequest = App.ScreenHeight / 5 * 4;
            layout.BackgroundColor = Color.White;
            layout.Spacing = _controlSpacing;
            // Sizing Card ListView
            listView = new SfListView();
            // This value is overwritten by SetListItemSize below.
            listView.ItemSize = CarsoulPageChildCount;
            listView.ItemTemplate = new DataTemplate(typeof(Pages.GridViews.CellView));
            listView.LayoutManager = new GridLayout
            {
                SpanCount = ItemsPerRow
            };
            listView.VerticalOptions = LayoutOptions.FillAndExpand;
            // Subtracts the pager row, the spacing and fixed margins of 67 and 50; e.g. 800 - 40 -
            // 3 - 67 - 50 = 640.
            listView.HeightRequest = layout.HeightRequest - _pageLabelLayoutHeight - _controlSpacing - 67 - 50;
            listView.BackgroundColor = ApplicationResourceDictionary.ExtraGrayBackground;
            listView.ItemSpacing = new Thickness(_controlSpacing);
            listView.ItemTapped += ListView_ItemTapped;
            SetListItemSize();
            layout.Children.Add(listView);


            sfPager = new SfDataPager();
            // With on-demand paging, the pager raises OnDemandLoading for each page instead of
            // holding all the data, so PageCount is set by hand.
            sfPager.UseOnDemandPaging = true;
            sfPager.PageSize = CarsoulPageChildCount;
            sfPager.PageCount = _pagesCount;
            SetPagingButtonCount();
            sfPager.HorizontalOptions = LayoutOptions.FillAndExpand;
            sfPager.VerticalOptions = LayoutOptions.Center;

            sfPager.OnDemandLoading += DataPager_OnDemandLoading;

            pageLabel = new Label
            {
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            pageLabel.SetBinding(Label.TextProperty, new Binding("PagePositionText"));
            var pageControls = new Grid();
            pageControls.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The pager takes 80% of the row width and the page label takes 20%.
            pageControls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            pageControls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            pageControls.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_pageLabelLayoutHeight, GridUnitType.Absolute) });
            pageControls.Children.Add(sfPager, 0, 0);
            pageControls.Children.Add(pageLabel, 1, 0);
            layout.Children.Add(pageControls);
        }

        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The type check already rules out null.
            if (e.ItemData != null && e.ItemData is CellViewModel)
            {
                CellViewModel selecteditem = e.ItemData as CellViewModel;
                // Only cells with segments open the compound-material popup; taps on other cells
                // are ignored.
                if (!selecteditem.HasSegments)
                    return;

                List<CellViewModel> compoundMaterials = ViewModel.GetSpecialOfferCompundMaterialsByParent(selecteditem.GUID);

                MaterialCompoundPage specialOfferCompoundMaterialPopupPage = new MaterialCompoundPage(selecteditem.GUID, compoundMaterials, selecteditem);
                await PopupNavigation.Instance.PushAsync(specialOfferCompoundMaterialPopupPage);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Live text-change handling is wired only on mobile; the search button is wired on
            // every platform.
            if ((Device.RuntimePlatform == "iOS") || (Device.RuntimePlatform == "Android"))
                _searchBar.OnTextChanged += OnSearchTextChanged;

            _searchBar.OnClicked += OnSearch;
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
            if (!_firstLoad)
            {
                DrawDashBoardGrid();
            }
            else
            {
                if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                    if (FilteredGroupCount > 1)
                        sfPager.MoveToFirstPage();

                _firstLoad = false;
            }
        }

        void DrawDashBoardGrid()
        {
            // Clears the old data, recounts with the current filter and resets the pager; when no
            // record matched, no move to the first page is made.
            ClearMaterialViewOldData();
            InitPagingCountData();
            sfPager.PageCount = _pagesCount;
            SetPagingButtonCount();
            if (FilteredGroupCount >= 1)
                sfPager.MoveToFirstPage();
        }

        public void ReInitialize(SpecialOfferViewModel specialOfferViewModel)
        {
            BindingContext = ViewModel = specialOfferViewModel;
        }

        void OnSearch(object sender, EventArgs e)
        {
            DrawDashBoardGrid();
        }

        void OnSearchTextChanged(object sender, EventArgs e)
        {
            // Only a cleared search box triggers a search here, restoring the unfiltered list;
            // typed text waits for the search button.
            if (((Device.RuntimePlatform == "iOS") || (Device.RuntimePlatform == "Android")) && string.IsNullOrEmpty(_searchBar.Text))
                OnSearch(sender, e);
        }

        protected override void OnDisappearing()
        {
            if ((Device.RuntimePlatform == "iOS") || (Device.RuntimePlatform == "Android"))
                _searchBar.OnTextChanged -= OnSearchTextChanged;
            _searchBar.OnClicked -= OnSearch;
            // Clearing the text makes the redraw on the next appearance count and fetch without a
            // filter.
            _searchBar.Text = string.Empty;
            ClearMaterialViewOldData();
            base.OnDisappearing();
        }


        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Example: 35 records / 16 = 2.19, which rounds up to 3 pages; 0 to 16 records give 1
        /// page.
        /// </summary>
        void InitPagingCountData()
        {
            FilteredGroupCount = GetDataCount();
            _pagesCount = 1;
            if (FilteredGroupCount > CarsoulPageChildCount)
                _pagesCount = (int)Math.Ceiling((double)FilteredGroupCount / CarsoulPageChildCount);
            // The localized "PageOf" format receives only the total page count.
            ViewModel.PagePositionText = string.Format(LocalizeManager.Localize("PageOf"), _pagesCount);
        }

        protected void ShowErrorMessage(string message)
        {
            AlertManager.DisplayAlert(PosSmartDevices.Resources.AppResources.Error, message, PosSmartDevices.Resources.AppResources.Ok);
        }

        /// <summary>
        /// On any exception it shows an alert and returns 0; with no search bar the filter stays
        /// empty.
        /// </summary>
        int GetDataCount()
        {
            string filter = string.Empty;
            int recordCount = 0;
            try
            {
                if (_searchBar != null)
                    filter = _searchBar.Text;

                recordCount = ViewModel.GetSpecialOfferMaterialCount(filter);
            }
            catch (Exception e)
            {
                ShowErrorMessage(e.Message);
            }
            return recordCount;
        }

        /// <summary>
        /// Returns null after an alert if the fetch throws; the pager handler then leaves the
        /// current page in place.
        /// </summary>
        List<CellViewModel> GetData(int startIndex, int count)
        {
            List<CellViewModel> cellModels = null;
            try
            {
                cellModels = ViewModel.GetSpecialOfferMaterials(startIndex, count, _searchBar.Text, isRtl);
            }
            catch (Exception e)
            {
                ShowErrorMessage(e.Message);
            }
            return cellModels;
        }

        /// <summary>
        /// On UWP, up to 6 numeric buttons are shown, e.g. 4 pages give 4 buttons with
        /// previous/next and 9 pages give 6 buttons plus first/last. Other platforms always show
        /// one numeric button, and only the mode depends on the page count.
        /// </summary>
        void SetPagingButtonCount()
        {
            if (Device.RuntimePlatform == "UWP")
            {
                if (_pagesCount == 1)
                {
                    sfPager.DisplayMode = PagerDisplayMode.Numeric;
                    sfPager.NumericButtonCount = 1;
                }
                else if (_pagesCount <= CarsoulPageCount)
                {
                    sfPager.NumericButtonCount = _pagesCount;
                    sfPager.DisplayMode = PagerDisplayMode.PreviousNextNumeric;
                }
                else
                {
                    sfPager.NumericButtonCount = CarsoulPageCount;
                    sfPager.DisplayMode = PagerDisplayMode.FirstLastPreviousNextNumeric;
                }
            }
            else
            {
                if (_pagesCount <= CarsoulPageCount)
                {
                    sfPager.NumericButtonCount = 1;
                    if (_pagesCount == 1)
                        sfPager.DisplayMode = PagerDisplayMode.Numeric;
                    else
                        sfPager.DisplayMode = PagerDisplayMode.PreviousNextNumeric;
                }
                else
                {
                    sfPager.DisplayMode = PagerDisplayMode.FirstLastPreviousNextNumeric;
                    sfPager.NumericButtonCount = 1;
                }
            }
        }

        void DataPager_OnDemandLoading(object sender, OnDemandLoadingEventArgs e)
        {
            // StartIndex and PageSize come from the pager, e.g. page 2 gives start 16 and count
            // 16.
            List<CellViewModel> _collView = GetData(e.StartIndex, e.PageSize);
            if (_collView != null)
            {
                List<CellViewModel> _items = _collView;
                // The pager's cache is reset and the list refilled from the fresh slice, so only
                // this page's items are shown.
                sfPager.PagedSource.ResetCache();
                ClearItemListOldData();
                listView.ItemsSource = _items;
            }
        }

        void ClearItemListOldData()
        {
            // Detaches each old cell's selection action and command, then empties and unbinds the
            // list, so the replaced cells hold no callbacks.
            if ((listView.ItemsSource != null) && (listView.ItemsSource is List<CellViewModel>))
            {
                List<CellViewModel> _items = listView.ItemsSource as List<CellViewModel>;
                int itemsCount = _items.Count;
                for (int index = 0; index < itemsCount; index++)
                {
                    CellViewModel model = _items[index];
                    model.OnCellSelectedAction = null;
                    model.OnCellSelectedCommand = null;
                    model = null;
                }
                _items.Clear();
                listView.ItemsSource = null;
            }
        }

        public void ClearMaterialViewOldData()
        {
            ClearItemListOldData();
            if ((this.sfPager.PagedSource != null) && (this.sfPager.PagedSource != null))
                this.sfPager.PagedSource.Clear();
        }

        void SetListItemSize()
        {
            // Uses the same height budget as the constructor; e.g. 640 / 4 rows = 160 per item.
            double listHeight = layout.HeightRequest - _pageLabelLayoutHeight - _controlSpacing - 67 - 50;
            double itemHeight = listHeight / ItemsPerRow;
            listView.ItemSize = itemHeight;
        }
    }
}
