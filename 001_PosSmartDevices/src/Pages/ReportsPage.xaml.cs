/*
 * Code-behind for the reports screen: it binds a new ReportsPageModel as its view model and tells
 * that model when a report item is tapped.
 */
using PosSmartDevices.Common;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using Xamarin.Forms;

namespace PosSmartDevices.Pages
{
    public partial class ReportsPage : ContentPageBase
    {
        public ReportsPageModel ViewModel { get; set; }

        public ReportsPage()
        {
            InitializeComponent();
            BindingContext = ViewModel = new ReportsPageModel();
        }
      
        #region MVVM EventHandlers

        private void NoInternetConnectionEventHandler()
        {
            // A lost connection is shown as an alert with a Cancel button instead of going through
            // the base page's error display.
            AlertManager.DisplayAlert(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg, AppResources.Cancel);
        }
        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }
        #endregion

        #region UI EventHandlers
        public void OnReportItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tap only signals the model, which then handles the change of selected page
            // itself.
            if (null != ViewModel)
                ViewModel.OnSelectedPageChanged();
        }
        #endregion
    }
}
