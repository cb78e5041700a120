/*
 * Drives the external operation page in mix mode. Shift cash comes from the local mix-mode
 * service. Saving first assigns a local number to an unnumbered operation, then goes through the
 * base (server) save when online or the local store when offline. OnDone starts
 * AddExternalOperation. When the base reports the service is back, the callback supplied at
 * construction is invoked.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    public class MixModeExternalOperationPageViewModel : ExternalOperationPageViewModel
    {
        public MixModeExternalOperationPageViewModel(ExternalOperationViewModel externalOperation = null, Action onDataTransferSuccessCallback = null)
            : base(externalOperation, onDataTransferSuccessCallback)
        {
            ServiceHandler = new MixModeServiceSwitchHandler();
            // The callback is also kept in _onDataTransferSuccessCallback, which OnServiceBack
            // invokes.
            _onDataTransferSuccessCallback = onDataTransferSuccessCallback;
        }

        #region [----------- Date functions ----------]
        
        protected override async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            return await SqlLiteDataRepository.MixModeService.GetShiftCashAsync(currencyGuid);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await AddExternalOperation or observe its
        /// exceptions.
        /// </summary>
        protected override async void OnDone()
        {
            await AddExternalOperation();
        }

        protected override async Task<bool> SaveExternalOperation()
        {
            // A Number of 0 means no number has been assigned yet. The local service issues one
            // before either save path, so online and offline saves both carry a number.
            if (CurrentExternalOperation.Number == 0)
                CurrentExternalOperation.Number = await SqlLiteDataRepository.MixModeService.GetNextNewExternalOperatioNumber();

            // The connectivity check runs with the progress bar shown. The result decides between
            // the base save and the local save of the operation model.
            return await IsInternetConnected(true) ? await base.SaveExternalOperation() :
                                               await SqlLiteDataRepository.ExternalOperationService.SaveExternalOperation(CurrentExternalOperation.ExternalOperationModel);
        }

        #endregion

        protected override async Task<bool> OnServiceBack()
        {
            if (await base.OnServiceBack())
            {
                // Runs only when the base succeeds. The ?. skips it when no callback was given.
                _onDataTransferSuccessCallback?.Invoke();

                return true;
            }

            return false;
        }

        protected override void ShowNoInternetConnectionAlert()
        {

        }
        protected override void ShowServiceUnavailableAlert()
        {
        }
    }
}
