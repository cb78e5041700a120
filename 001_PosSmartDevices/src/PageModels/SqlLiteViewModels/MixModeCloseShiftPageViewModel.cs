/*
 * Close-shift page for mixed mode. Expected cash comes from the base page when online. Offline,
 * the currency list is filled only from locally stored exchange rates. Data transfer goes through
 * the DataSynchronizer from DependencyService, and an empty result string counts as success.
 */
using System;
using System.Threading.Tasks;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels.SqlLiteViewModels;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class MixModeCloseShiftPageViewModel : CloseShiftPageViewModel
    {
        public MixModeCloseShiftPageViewModel(Shift shift) : base(shift)
        {
        }
        public async override Task LoadExpectedCash(Guid shiftGuid)
        {
            // When online, the base load receives CurrentShift.GUID, not the shiftGuid argument.
            if (await IsInternetConnected(false))
                await base.LoadExpectedCash(CurrentShift.GUID);
            else
            {
                CurrencyItemsList = new System.Collections.ObjectModel.ObservableCollection<CurrencyItemViewModel>(await ShiftService.GetCurrenciesExchangeRate());
            }
        }
        protected async override Task<bool> TransferData()
        {
            DataSynchronizer dataSynchronizer = DependencyService.Get<DataSynchronizer>();
            string resultMessage = await dataSynchronizer.TransferData(true);
            // Any non-empty message, however short, shows an error and makes TransferData report
            // false.
            if (resultMessage!=string.Empty)
            {
                ErrorMessageRequest("Error in Transfer data "+ resultMessage+ "MixModeCloseShiftPageViewModel");
                return false;
            }
            else
                return true;
        }
    }
}
