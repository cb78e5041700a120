/*
 * A popup lists a driver's orders in a styled data grid so the user can confirm collecting their
 * value. The view model is built from the driver and the orders. Done calls the view model's
 * CheckContent first. Only when that passes does it run the caller's callback and close the popup.
 * Cancel closes the popup without running the callback. Whenever the allocated size changes, the
 * main grid is set to 70% of the page, and both buttons are sized from the grid.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Models.Orders;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.OrdersViewModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Utilities;
using PosSmartDevices.Utilities.Syncfusion.Styles;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectOrdersValueFromDriverPage : PopupPageBase
    {
        private double _width;
        private double _height;
        public CollectOrdersValueFromDriverPageViewModel ViewModel { get; set; }

        public event Action OnDone = delegate { };

        public CollectOrdersValueFromDriverPage(Driver driver, List<TicketViewModel> orders, Action onCollectOrdersValueDone)
        {

            InitializeComponent();
            // This runs after InitializeComponent, because orderGrid only exists once the XAML has
            // loaded.
            InitializeGridStyle();
            BindingContext = ViewModel = new CollectOrdersValueFromDriverPageViewModel(driver, orders);
            OnDone = onCollectOrdersValueDone;
        }

        private void InitializeGridStyle()
        {
            orderGrid.GridStyle = new CustomGridStyle
            {
                LinesVisibility = GridLinesVisibility.Both,
                HeaderForegroundColor = ApplicationResourceDictionary.DarkBlue,
                HeaderBackgroundColor = ApplicationResourceDictionary.LightGray,
            };
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }

        }

        private void CalculatePageSize()
        {
            // For example, a 1000 x 800 page gives a 700 x 560 grid request.
            MainGrid.WidthRequest = (int)((_width * 70) / 100);
            MainGrid.HeightRequest = (int)((_height * 70) / 100);
            CalculateButtonsSize();
        }

        private void CalculateButtonsSize()
        {
            // This reads the grid's current laid-out Width, not the WidthRequest just set. With a
            // 700-wide grid, each button asks for 84.
            CancelButton.WidthRequest = MainGrid.Width * .12;
            DoneButton.WidthRequest = MainGrid.Width * .12;
        }
        private void DoneButton_Clicked(object sender, EventArgs e)
        {
            // If the content check fails, the popup stays open and the callback is not called.
            if (!ViewModel.CheckContent()) return;

            // The callback runs before the popup is popped, while the page is still on the popup
            // stack.
            OnDone();
            PopupNavigation.Instance.PopAsync();
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }
    }
}
