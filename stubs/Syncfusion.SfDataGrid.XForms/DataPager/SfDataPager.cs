// Stand-in for the vendor's data pager (Syncfusion.SfDataGrid.XForms.DataPager). With on-demand
// paging the app loads each page itself: every move to a page raises OnDemandLoading with that
// page's start index and size; placed in a layout, it loads the first page. Nothing is drawn.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms.DataPager
{
    public enum PagerDisplayMode
    {
        Numeric,
        PreviousNextNumeric,
        FirstLastPreviousNextNumeric
    }

    public class OnDemandLoadingEventArgs : EventArgs
    {
        public OnDemandLoadingEventArgs(int startIndex, int pageSize)
        {
            StartIndex = startIndex;
            PageSize = pageSize;
        }

        public int StartIndex { get; }

        public int PageSize { get; }
    }

    /// <summary>
    /// The pager's page store. With on-demand paging the app binds each page's items itself, so no
    /// page is kept here and each move loads again.
    /// </summary>
    public class PagedCollectionView
    {
        public void ResetCache()
        {
        }

        public void Clear()
        {
        }
    }

    public class SfDataPager : View
    {
        public static readonly BindableProperty PageCountProperty = BindableProperty.Create(nameof(PageCount), typeof(int), typeof(SfDataPager), 0);

        public static readonly BindableProperty PageSizeProperty = BindableProperty.Create(nameof(PageSize), typeof(int), typeof(SfDataPager), 10);

        public event EventHandler<OnDemandLoadingEventArgs> OnDemandLoading;

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public bool UseOnDemandPaging { get; set; }

        public int NumericButtonCount { get; set; } = 5;

        public PagerDisplayMode DisplayMode { get; set; } = PagerDisplayMode.FirstLastPreviousNextNumeric;

        public PagedCollectionView PagedSource { get; } = new PagedCollectionView();

        /// <summary>The page shown, counted from 0; -1 before the first load.</summary>
        public int PageIndex { get; private set; } = -1;

        /// <summary>Placed in a layout, the pager loads its first page, as the control does when first shown.</summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && PageIndex < 0 && PageCount > 0)
                Load(0);
        }

        /// <summary>Loads the first page, even when it is the page shown.</summary>
        public void MoveToFirstPage()
        {
            Load(0);
        }

        /// <summary>What a user's tap on a page button does: it loads that page, unless it is the page shown.</summary>
        public void MoveToPage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= PageCount || pageIndex == PageIndex)
                return;
            Load(pageIndex);
        }

        private void Load(int pageIndex)
        {
            PageIndex = pageIndex;
            if (UseOnDemandPaging)
                OnDemandLoading?.Invoke(this, new OnDemandLoadingEventArgs(pageIndex * PageSize, PageSize));
        }
    }
}
