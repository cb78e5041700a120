/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer.AddCustomerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactCustomerInfoView : ContentView
    {
        public ContactCustomerInfoView()
        {
            // Builds the XAML-declared children, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
