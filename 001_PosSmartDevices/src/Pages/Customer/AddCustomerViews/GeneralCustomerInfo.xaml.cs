/*
 * Loads a XAML view and sets its grid's horizontal alignment by runtime platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer.AddCustomerViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralCustomerInfo : ContentView
    {
        public GeneralCustomerInfo()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the grid exists; on UWP the grid aligns to the
            // start, elsewhere it is centered.
            generalCustomerGrid.HorizontalOptions = (Device.RuntimePlatform != "UWP" ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand);
        }
    }
}
