/*
 * Popup page built around a view model that wraps the close-shift page's view model; it shows the
 * view model's error messages as alerts and, when it disappears, hands its button-enabled state
 * back to the close-shift view model.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CentralBoxReceiptNumberPage : PopupPageBase
    {
        public CentralBoxReceiptNumberViewModel ViewModel { get; set; }

        public CentralBoxReceiptNumberPage(CloseShiftPageViewModel closeShiftViewModel)
        {
            InitializeComponent();
            BindingContext = ViewModel = new CentralBoxReceiptNumberViewModel(closeShiftViewModel);
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
        }

        async void ErrorMessageEventHandler(string message)
        {
            await DisplayAlert(AppResources.Error, message, AppResources.Ok);
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.RemovePageAsync(this);
            // This runs only after the awaited removal finishes, so the numbers are cleared once
            // the popup is already gone.
            ViewModel.ClearNumbers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here pairs with the constructor's subscription, so a closed popup no
            // longer raises alerts.
            ViewModel.ErrorMessageEvent -= ErrorMessageEventHandler;
            ViewModel.CloseShiftViewModel.IsCloseShiftButtonEnable = ViewModel.IsCloseShiftPageButtonsEnable;
        }
    }
}
