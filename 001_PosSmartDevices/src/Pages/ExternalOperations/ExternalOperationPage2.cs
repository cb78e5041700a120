/*
 * Main popup for entering an external operation. It builds its view model from the operation and a
 * transfer-success callback, and shows the error and no-internet alerts that model raises. It also
 * opens child popups for the currency and for the transaction type and account. The
 * transaction-type popup replaces this page instead of stacking on it, and pushes a new
 * ExternalOperationPage2 when it closes.
 */
using PosSmartDevices.PageModels;
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.PageModels.ExternalOperationsViewModels;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.PageModels.MixModeViewModels;
using PosSmartDevices.Extenstions;

namespace PosSmartDevices.Pages.ExternalOperations
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalOperationPage2 : PopupPageBase
    {
        public ExternalOperationPageViewModel ViewModel { get; set; }
        /// <summary>
        /// Kept so OnDisappearing can detach it from ViewModel.Done and so it can be passed on to
        /// ExternalOperationInfoPage.
        /// </summary>
        private event Action _onDone = () => { };

        public ExternalOperationPage2(ExternalOperationViewModel externalOperation = null,Action onDataTransferSuccessCallback = null,Action onDone = null)
        {
            InitializeComponent();
            ReIntialize(externalOperation, onDataTransferSuccessCallback, onDone);
        }

        private async void OnTransactionTypeButtonClicked(object sender, EventArgs e)
        {
           // This page is removed first; ExternalOperationInfoPage pushes a new instance carrying
           // the current operation and callbacks when it closes.
           await PopupNavigation.Instance.RemovePageAsync(this);
           await PopupNavigation.Instance.PushAsync(new ExternalOperationInfoPage(ViewModel,_onDone));
        }

        private async void OnCurrenciesButtonClicked(object sender, EventArgs e)
        {
            // Pushed on top without removing this page, because the currencies popup edits this
            // ViewModel in place.
            await PopupNavigation.Instance.PushAsync(new ExternalOperationCurrencies(ViewModel));
        }
        /// <summary>
        /// Reintializes the page via new external operation.
        /// This is done after receiving an external operation from server.
        /// </summary>
        /// <param name="externalOperation">external operation.</param>
        /// <param name="onDataTransferSuccessCallback">onDataTransferSuccessCallback.</param>
        public void ReIntialize(ExternalOperationViewModel externalOperation, Action onDataTransferSuccessCallback, Action onDone)
        {
            // Each call builds and binds a new view model and attaches the handlers to that
            // instance only; a null onDone adds nothing to Done.
            BindingContext = ViewModel = Factory.CreateViewModel<ExternalOperationPageViewModel, SqlLiteExternalOperatioViewModel, MixModeExternalOperationPageViewModel>(new object[] { externalOperation, onDataTransferSuccessCallback });
            ViewModel.Done += onDone;
            ViewModel.ErrorMessageEvent += ErrorMessageEventHandler;
            ViewModel.NoInternetConnectionEvent += NoInternetConnectionEventHandler;
            _onDone = onDone;
        }

        private void NoInternetConnectionEventHandler()
        {
            ShowNoInternetConnectionAlert();
        }

        private void ErrorMessageEventHandler(string message)
        {
            ShowErrorMessage(message);
        }

        public void OnCurrencyValueEntryCompleted(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;

            if (entry == null)
            {
                return;
            }
            // When editing ends, the shown value is reformatted from CurrencyValue through
            // ToPrice; senders that are not an Entry are ignored.
            ViewModel.SelectedCurrencyValueText = ViewModel.CurrentExternalOperation.CurrencyValue.ToPrice();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.Done -= _onDone;
        }
    }
}
