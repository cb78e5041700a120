/*
 * Hosts the view for entering a return coupon: it wires its own view model, tidies the typed code,
 * and answers the view model's duplicate-coupon event by fetching the coupons that share the code
 * and type, applying a single match directly or letting the user pick one from a popup.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.PaymentMethodsViewModels;

namespace PosSmartDevices.Pages
{
    public partial class RecieveReturnCouponPaymentMethodView : ContentView
    {
        public RecieveReturnCouponPaymentMethod ViewModel { get; set; }
        public RecieveReturnCouponPaymentMethodView()
        {
            InitializeComponent();
            // Assigning BindingContext here runs OnBindingContextChanged, which subscribes the
            // duplicate handler and disables the OK button.
            BindingContext = ViewModel = new RecieveReturnCouponPaymentMethod();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as RecieveReturnCouponPaymentMethod;
            ViewModel.HandelDublicateCoupon += ViewModel_HandelDublicateCoupon;
            ViewModel.IsOkButtonEnalbe = false;
        }

        private void OnTicketCodeEntryCompleted(object sender, EventArgs e)
        {
            ViewModel.Code = ViewModel.Code.ToLocalizedString();
        }
        
        private async void ViewModel_HandelDublicateCoupon()
        {
            var DuplicatedCoupons = await DataRepository.ReturnCouponsService.GetDuplicatedCoupon(ViewModel.Code, ViewModel.CouponType);
            // Exactly one match is applied at once; null, empty or several results all go to the
            // popup.
            if (DuplicatedCoupons != null && DuplicatedCoupons.Count == 1)
            {
                ViewModel.SetReturnCoupon(DuplicatedCoupons[0]);
            }
            else
            {
                var returnCouponsPage = new ReturnCouponsPage(DuplicatedCoupons);
                // The popup's selection feeds back into the same SetReturnCoupon used for a single
                // match.
                returnCouponsPage.OnSelectReturnCoupon += ViewModel.SetReturnCoupon;
                await Navigation.PushPopupAsync(returnCouponsPage);
            }
        }
    }
}
