/*
 * Popup where the user picks delivery areas to filter orders by, with a view model built from the
 * order list and the areas selected last time. Tapping the "select all" label marks every area as
 * selected. The main grid is sized to 30% of the page width and 80% of its height, recomputed only
 * when the size allocated to the page changes. The caller reads the choice through
 * GetSelectedAreas.
 */
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersAreasFilterPage : PosSmartDevices.Pages.Base.PopupPageBase
    {
        double _width;
        double _height;
        PosSmartDevices.PageModels.OrdersViewModels.OrdersAreasFilterViewModel _viewModel;

        public OrdersAreasFilterPage(List<TicketViewModel> orderList, List<DeliveryAreaItemViewModel> lastSelectedArea )
        {
            InitializeComponent();
            BindingContext = _viewModel = new PosSmartDevices.PageModels.OrdersViewModels.OrdersAreasFilterViewModel(orderList, lastSelectedArea);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += SelectAll_Tapped;
            SelectAllLabel.GestureRecognizers.Add(tapGestureRecognizer);
        }

        void SelectAll_Tapped(object sender, System.EventArgs e)
        {
            _viewModel.SetAllAreasSelected();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Skips recalculation when the size is unchanged, since OnSizeAllocated can run
            // repeatedly with the same values.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // Sizes are truncated to whole units; for example a 1000 by 600 page gives a grid of
            // 300 by 480.
            MainGrid.WidthRequest = (int)(_width * 30 / 100);
            MainGrid.HeightRequest = (int)(_height * 80 / 100);
        }

        public List<DeliveryAreaItemViewModel> GetSelectedAreas()
        {
            return _viewModel.GetSelectedAreas();
        }
    }
}
