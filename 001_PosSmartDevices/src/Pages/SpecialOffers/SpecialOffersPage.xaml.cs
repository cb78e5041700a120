/*
 * On first construction, creates a SpecialOfferPageViewModel as the binding context and binds Main
 * to the data from LoadDate. Once a binding context exists, ReInitialize does nothing.
 */
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels.SpecialOfferViewModels;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.SpecialOffers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpecialOffersPage : ContentPageBase
    {
        public SpecialOfferPageViewModel ViewModel { get; set; }

        public SpecialOffersPage()
        {
            InitializeComponent();
            ReInitialize();
        }

        public void ReInitialize()
        {
            if (this.BindingContext == null)
            {
                BindingContext = ViewModel = new SpecialOfferPageViewModel();
                Main.DataSource = ViewModel.LoadDate();
                Main.DataBind();
            }


        }
    }
}
