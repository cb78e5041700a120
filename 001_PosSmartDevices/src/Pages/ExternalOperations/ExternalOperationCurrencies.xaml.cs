/*
 * Lets the user pick the currency of an external operation from a radio list in a popup, and
 * writes the choice into the shared ExternalOperationPageViewModel. OnAppearing fills the list and
 * preselects the currency at SelectedCurrencyIndex. A later selection stores the new index and
 * that currency's CurrencyVal on the operation model, then closes the popup so the page beneath
 * works with the new currency.
 */
using PosSmartDevices.Pages.Base;
using PosSmartDevices.PageModels;
using PosSmartDevices.PageModels.ExternalOperationsViewModels;
using PosSmartDevices.Extenstions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Pages.ExternalOperations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExternalOperationCurrencies : PopupPageBase
    {
        public ExternalOperationCurrenciesPageViewModel ViewModel { get; set; }
        /// <summary>
        /// True only from the end of InitailizeCurrencies until OnDisappearing; a selection change
        /// outside that window updates the model but does not close the popup.
        /// </summary>
        private bool _isAppeared;

        public ExternalOperationCurrencies(ExternalOperationPageViewModel externalOperationViewModel)
        {
            _isAppeared = false;
            InitializeComponent();
            BindingContext = ViewModel = new ExternalOperationCurrenciesPageViewModel(externalOperationViewModel);
        }

        private async void BackToExternalOperationsPage()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        private void OnSelectedCurrencyChanged(object selectedCurrency)
        {
            List<CurrencyItem> currenciesList = ViewModel.ExternalOperation.Currencies.Keys.ToList();

            // The index is a position in the Currencies key list, the same list
            // InitailizeCurrencies reads back from; picking the third key, for example, stores 2
            // and copies that key's CurrencyVal on the next line.
            ViewModel.ExternalOperation.SelectedCurrencyIndex = currenciesList.IndexOf((CurrencyItem)selectedCurrency);
            ViewModel.ExternalOperation.CurrentExternalOperation.ExternalOperationModel.CurrencyValue = currenciesList[currenciesList.IndexOf((CurrencyItem)selectedCurrency)].CurrencyVal;
            if (_isAppeared)
                BackToExternalOperationsPage();
        }

        private void InitailizeCurrencies()
        {
            currenciesRadioButtons.ItemSource = ViewModel.GetCurrencies();
            currenciesRadioButtons.InitializeControl(ViewModel.ExternalOperation.Currencies.Keys.ToList()[ViewModel.ExternalOperation.SelectedCurrencyIndex]);
            // Set only after InitializeControl, so any selection change raised while the stored
            // currency is being preselected leaves the popup open.
            _isAppeared = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitailizeCurrencies();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isAppeared = false;
        }
    }
}
