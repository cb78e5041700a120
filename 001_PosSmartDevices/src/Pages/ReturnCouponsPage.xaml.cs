/*
 * A popup that lists return coupons, hands the coupon the user taps to every subscriber of
 * OnSelectReturnCoupon, and then closes itself. The page sizes its main grid as a fraction of the
 * space it is given, and recalculates only when that space changes.
 */
using PosSmartDevices.Models;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Pages.Base;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels;
using Syncfusion.ListView.XForms;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnCouponsPage : PopupPageBase
    {
        private double _width;
        private double _height;
        public ReturnCouponsPageViewModel ViewModel;
        public event Action<POSSDReturnCoupon> OnSelectReturnCoupon = delegate { };
        public ReturnCouponsPage(List<POSSDReturnCoupon> returnCoupon)
        {
            // The view model is built from the passed list and set as the binding context before
            // InitializeComponent, so the XAML bindings have data on first load.
            BindingContext = ViewModel = new ReturnCouponsPageViewModel(returnCoupon);
            InitializeComponent();
        }

        protected override void OnSizeAllocated(Double width, Double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can fire repeatedly with the same values, so comparing against the
            // cached size skips redundant grid resizing.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;
                CalculatePageSize();
            }
        }

        private void CalculatePageSize()
        {
            // Example: a 1000 by 800 allocation gives a grid of 500 by 240. Each fraction is
            // truncated by the int cast.
            MainGrid.WidthRequest = (int)(_width * 50 / 100);
            MainGrid.HeightRequest = (int)(_height * 30 / 100);
        }

        /// <summary>
        /// Occurs when the ItemSelected event occurs.
        /// </summary>
        private async void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            POSSDReturnCoupon selectedTicket = e.ItemData as POSSDReturnCoupon;
            // A tap on anything that is not a POSSDReturnCoupon is ignored, and the popup stays
            // open.
            if (selectedTicket == null) return;
            OnSelectReturnCoupon.Invoke(selectedTicket);
            await Navigation.PopPopupAsync();
        }
    }
}
