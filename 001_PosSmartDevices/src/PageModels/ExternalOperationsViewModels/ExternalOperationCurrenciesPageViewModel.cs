/*
 * Turns the currencies of a shared ExternalOperationPageViewModel into radio-button items. Each
 * pair's key becomes the item value. Its localized name is the main text, with " *" added for the
 * default currency, and its code is the second text.
 */
using PosSmartDevices.Controls.CustomControls;
using CustomRadioButton = PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.PageModels.Base;
using System.Collections.Generic;

namespace PosSmartDevices.PageModels.ExternalOperationsViewModels
{
    public class ExternalOperationCurrenciesPageViewModel : ViewModelBase
    {
        public ExternalOperationPageViewModel ExternalOperation { get; set; }

        public ExternalOperationCurrenciesPageViewModel(ExternalOperationPageViewModel externalOperationViewModel)
        {
            ExternalOperation = externalOperationViewModel;
        }

        /// <summary>
        /// Builds a new list on each call, in the collection's enumeration order, with every item
        /// enabled. Only the keys of Currencies are used.
        /// </summary>
        public List<CustomRadioButton.RadioGroupItemSource> GetCurrencies()
        {
            var tempList = new List<CustomRadioButton.RadioGroupItemSource>();
            foreach (var currency in ExternalOperation.Currencies)
            {
                var tempItem = new CustomRadioButton.RadioGroupItemSource
                {
                    Value = currency.Key,
                    Text1 = currency.Key.LocalizedName + (currency.Key.IsDefault ? " *" : string.Empty),
                    Text2 = currency.Key.Code,
                    IsEnabled = true
                };
                tempList.Add(tempItem);
            }

            return tempList;
        }
    }
}
