/*
 * Shows a popup that lists ticket special offers close to being applied. The constructor stores
 * the given list, and each time the page appears the list goes through the view model's LoadDate
 * and is bound to the Main view.
 */
using System.Collections.Generic;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.SpecialOfferViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.SpecialOffers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialOffersCloseToApplyPage : PopupPage
    {
        public SpecialOfferPageViewModel ViewModel { get; set; }

        private List<TicketSpecialOffer> _ticketSpecialOfferCloseToApplied { get; set; }


        public SpecialOffersCloseToApplyPage(List<TicketSpecialOffer> ticketSpecialOfferCloseToApplied)
        {
            InitializeComponent();
            ReInitialize();
            _ticketSpecialOfferCloseToApplied = ticketSpecialOfferCloseToApplied;
        }

        public void ReInitialize()
        {
            // ViewModel is set only when there is no binding context yet, and OnAppearing depends
            // on it having been set.
            if (BindingContext == null) BindingContext = ViewModel = new SpecialOfferPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Main.DataSource = ViewModel.LoadDate(_ticketSpecialOfferCloseToApplied, false);
            Main.DataBind(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
