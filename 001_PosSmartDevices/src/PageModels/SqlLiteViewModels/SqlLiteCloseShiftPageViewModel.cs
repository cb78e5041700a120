/*
 * Closes a shift against local data. The currency list and its exchange rates come from the local
 * shift service. Data transfer goes through the DataSynchronizer from DependencyService and counts
 * as successful only when it returns an empty message.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteCloseShiftPageViewModel : CloseShiftPageViewModel
    {
        public SqlLiteCloseShiftPageViewModel(Shift shift) : base(shift)
        { }

        public override async Task LoadExpectedCash(Guid shiftGuid)
        {
            // The list is built from the local exchange rates whatever shiftGuid is passed.
            CurrencyItemsList = new ObservableCollection<CurrencyItemViewModel>(await SqlLiteDataRepository.ShiftService.GetCurrenciesExchangeRate());

            // Element 0 is selected only when the list holds at least one
            // currency.
            if (CurrencyItemsList != null && CurrencyItemsList.Count > 0)
                SelectedCurrency = CurrencyItemsList[0];
        }

        protected override async Task<bool> TransferData()
        {
            DataSynchronizer dataSynchronizer = DependencyService.Get<DataSynchronizer>();
            // The false argument is passed to TransferData, which returns a message string.
            string resultMessage = await dataSynchronizer.TransferData(false);
            // Any text, including null, differs from string.Empty and is treated as failure. The
            // text is shown and false is returned.
            if (resultMessage != string.Empty)
            {
                ErrorMessageRequest("Error in Transfer data" + resultMessage + "SqlLiteCloseShiftPageViewModel");
                return false;
            }

            return true;
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
