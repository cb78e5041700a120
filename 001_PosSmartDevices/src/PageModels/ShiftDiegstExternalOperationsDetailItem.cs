/*
 * Adds a bindable caption for the external operation type to a shift digest detail row;
 * ConvertToExternalOperationType fills it, and everything else, including the per-currency list
 * built at construction, is inherited.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels
{
    public class ShiftDiegstExternalOperationsDetailItem : ShiftDiegstDetailItem
    {
        #region Text Properties
        private string _externalTransactionTypeText;
        public string ExternalTransactionTypeText
        {
            get { return _externalTransactionTypeText; }
            set { SetProperty(ref _externalTransactionTypeText, value); }
        }
        #endregion
        

    }
}
