/*
 * A Xamarin.Forms content view with no logic of its own; its layout comes entirely from compiled
 * XAML.
 */
using PosSmartDevices.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.Customer.AddCustomerViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainCustomerView : ContentView
    {
        public MainCustomerView()
        {
            // This builds the XAML-declared controls; any named elements stay null until it has
            // run.
            InitializeComponent();
        }
	}
}
