/*
 * Holds the coupons shown on a return page and picks the page title from the first coupon's Type.
 */
using System.Collections.Generic;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.Base;

namespace PosSmartDevices.Pages
{
    public class ReturnCouponsPageViewModel : ViewModelBase
    {
        private List<POSSDReturnCoupon> _returnCoupons;

        public List<POSSDReturnCoupon> ReturnCoupons
        {
            get { return _returnCoupons; }
            set { SetProperty(ref _returnCoupons, value); }
        }

        /// <summary>
        /// Reads only the first coupon, so the list must hold at least one; Type 1 selects the card
        /// text, and any other value selects the coupon text.
        /// </summary>
        public string titleText => ReturnCoupons[0].Type == 1  ? Resources.AppResources.DuplicateReturnCardText : Resources.AppResources.DuplicateReturnCouponText;

        public ReturnCouponsPageViewModel(List<POSSDReturnCoupon> returnCoupons)
        {
            ReturnCoupons = returnCoupons;
        }
    }
}
