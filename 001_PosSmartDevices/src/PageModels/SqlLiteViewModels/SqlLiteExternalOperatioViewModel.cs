/*
 * Drives the external operation page fully offline. Shift cash and saves both go to the local
 * SQLite store, and connectivity is always reported as available.
 */
using PosSmartDevices.Data;
using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteExternalOperatioViewModel: ExternalOperationPageViewModel
    {
        public SqlLiteExternalOperatioViewModel(ExternalOperationViewModel externalOperation = null, Action onDataTransferSuccessCallback = null)
            : base(externalOperation, onDataTransferSuccessCallback)
        { }

        #region [------------Data Functions------------]

        protected override async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            // The cash comes from the local shift table for the given currency.
            return await SqlLiteDataRepository.ShiftService.GetShiftCash(currencyGuid);
        }

        protected override async Task<bool> SaveExternalOperation()
        {
            // Saves only locally; the server is never contacted.
            return await SqlLiteDataRepository.ExternalOperationService.SaveExternalOperation(CurrentExternalOperation.ExternalOperationModel);
        }

        /// <summary>
        /// Reports a connection without checking anything; showProgressBar is ignored.
        /// </summary>
        public override async Task<bool> IsInternetConnected(bool showProgressBar = false)
        {
            return await Task.FromResult(true);
        }

        #endregion
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
