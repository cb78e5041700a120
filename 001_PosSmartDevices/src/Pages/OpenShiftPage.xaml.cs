/*
 * Popup page for opening a shift. It binds a view model obtained from Factory.CreateViewModel and
 * asks it for the initial cash amount. It shows the view model's error and no-connection events
 * through the base page's alert helpers, and Cancel closes the popup.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels.SqlLiteViewModels;

namespace PosSmartDevices.Pages
{
    public partial class OpenShiftPage : Base.PopupPageBase
    {
        public OpenShiftPageViewModel ViewModel { get; set; }

        public OpenShiftPage()
        {
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            var repository = InMemoryDataRepository.GetInMemoryDataRepository();
            BindingContext = ViewModel = Factory.CreateViewModel<OpenShiftPageViewModel, SqlLiteOpenShiftPageViewModel, PageModels.SqlLiteViewModels.MixModeOpenShiftPageViewModel>();
            ViewModel.FetchInitialCash();
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
        }

        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        void ErrorMessageEventHandler(string message){
            ShowErrorMessage(message);
        }

        protected async void OnCancel(object sender, EventArgs e)
        {
            // Removes this page from the Rg.Plugins.Popup navigation stack.
            await Navigation.PopPopupAsync();
        }

        protected override void OnDisappearing()
        {
            // Detaches the error handler so a view model that outlives the page no longer calls
            // into it.
            base.OnDisappearing();
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
        }
    }

}
