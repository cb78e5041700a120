/*
 * Shows device information through bindings to a view model it creates itself, and turns that view
 * model's error and success message events into alert dialogs. Both events are subscribed in the
 * constructor, right after the view model is made.
 */
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.SettingViewModels;
using PosSmartDevices.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages.SettingViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoView : ContentView
    {
        public DeviceInfoViewModel ViewModel { get; set; }
        public DeviceInfoView()
        {
            InitializeComponent();
            // The same instance serves as both the binding source and the event source.
            BindingContext = ViewModel = new DeviceInfoViewModel();

            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.SuccessMessageEvent += SucessMessageEventHandler;
        }

        private void ErrorMessageEventHandler(string message)
        {
            AlertManager.DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        private void SucessMessageEventHandler(string title,string message)
        {
            AlertManager.DisplayAlert(AppResources.Success, message, AppResources.Ok);
        }

    }
}
