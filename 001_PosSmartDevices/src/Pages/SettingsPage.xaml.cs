/*
 * A settings screen that lists setting sections and switches the shown section through
 * SettingPageModel when one is tapped. It relays the synchronization view model's error and
 * no-connection events as an error message and an alert. It saves printing settings whenever the
 * page disappears.
 */
using PosSmartDevices.Pages.SettingViews;
using PosSmartDevices.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPageBase
    {
        public SettingPageModel ViewModel { get; set; }
        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new SettingPageModel();
            // If the synchronization view's binding context is not a ConnectionSettingsPageModel,
            // no handlers are attached and its errors are not shown here.
            ConnectionSettingsPageModel _helper = _synchronizationSettingsView.BindingContext as ConnectionSettingsPageModel;
            if (_helper != null)
            {
                _helper.ErrorMessageEvent += ErrorMessageEventHandler;
                _helper.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            }
        }

        private void NoInternetConnectionEventHandler()
        {
            AlertManager.DisplayAlert(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
        }

        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        private void OnItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            // Taps on items of any other type are ignored.
            if (e.SelectedItem is SettingsItemPageModel)
            {
                ViewModel.SelectedPage = (SettingsItemPageModel)e.SelectedItem;
                // The change handler is called explicitly after SelectedPage is assigned.
                ViewModel.OnSelectedPageChanged();
            }
        }

        protected override void OnDisappearing()
        {
            // Printing settings are saved before the base disappearing logic runs.
            _printSettingsView.SavePrintingSettings();
            base.OnDisappearing();
        }
    }
}
