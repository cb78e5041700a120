/*
 * Backs the register page in mix mode. External operations are read and saved on the server when
 * online and in local SQLite when offline. When the shift changes, the server's operations are
 * copied into the local store. Tickets are saved on the server when online; a successful save also
 * pushes operation permissions, marks the ticket transferred and writes a local copy. Open-ticket
 * counts and lists always come from the local store. When the service comes back, external
 * operations are reloaded.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class MixModeRegisterPageModel : RegisterPageModel
    {
        public MixModeRegisterPageModel(Plugin.Toasts.IToastNotificator toastNotificator, IRuntimePlatformChecker runtimePlatformChecker) : base(toastNotificator, runtimePlatformChecker)
        {
            ServiceHandler = new Utilities.MixModeServiceSwitchHandler();
        }

        /// <summary>
        /// A null shift does nothing. Otherwise the steps run in order: fetch operations from the
        /// server with reload, save them locally, bind them to the page, then update the local
        /// shift. Any exception in these steps is shown as its message.
        /// </summary>
        public override async void OnShiftChanged(Shift currentShift)
        {
            if (currentShift != null)
            {
                try
                {
                    var externalOperations = await DataRepository.ExternalOperationService.GetExternalOperations(reload: true);
                    SqlLiteDataRepository.ExternalOperationService.SaveExternalOperations(externalOperations);
                    InitializeExternalOperationsCollection(externalOperations);


                    await SqlLiteDataRepository.ShiftService.Update(currentShift);
                }
                catch (Exception ex)
                {
                    ErrorMessageRequest(ex.Message);
                }
            }
        }
        protected override async Task<bool> DeleteCloseShiftGeneratedExternalOperations()
        {
            // Returns the result of the local delete unchanged.
            if (!await SqlLiteDataRepository.ExternalOperationService.DeleteCloseShiftGeneratedExternalOperations())
                return false;
            return true;
        }
        /// <summary>
        /// Reloads the external operations, then writes CurrentShift to the local shift table.
        /// </summary>
        protected override async void OnUnCloseShiftSuccessed()
        {
            LoadExternalOperations(true);
            await SqlLiteDataRepository.ShiftService.Update(CurrentShift);
        }

        public override async void CancelOperation(Guid operationId)
        {
            // Because this is async void, the caller cannot await the cancel.
            await OnCancelOperation(operationId);
        }

        #region [------------------Data Functions-------------------]

        protected override async Task<List<ExternalOperationModel>> GetExternalOperations(bool reload)
        {
            // Online the base (server) fetch is used; offline the local store is used.
            return await IsInternetConnected() ? await base.GetExternalOperations(reload) :
                                                 await SqlLiteDataRepository.ExternalOperationService.GetExternalOperations(reload);
        }

        protected override async Task<bool> SaveExternalOperation(ExternalOperationModel externalOperation)
        {
            // The progress bar is shown while connectivity is checked.
            return await IsInternetConnected(true) ? await base.SaveExternalOperation(externalOperation) :
                                                     await SqlLiteDataRepository.ExternalOperationService.SaveExternalOperation(externalOperation);
        }

        protected override async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            return await SqlLiteDataRepository.MixModeService.GetShiftCashAsync(currencyGuid);
        }

        public override async Task<bool> IsThereOpenedTickets()
        {
            // Answers by returning the result of CancelOpenedTicketIfExist.
            return await CancelOpenedTicketIfExist();
        }

        protected override async Task<int> GetOpenedTicketsCount(bool includeNewState)
        {
            // The count always comes from the local store. includeNewState is passed through to
            // it.
            return await SqlLiteDataRepository.TicketsService.GetOpenedTicketsCount(includeNewState);
        }

        protected override async Task<List<TicketModel>> GetOpenedTickets()
        {
            return await SqlLiteDataRepository.TicketsService.GetShiftTickets(TicketState.Opened);
        }

        /// <summary>
        /// The model is prepared first. Online, only a Success status from the server leads to the
        /// follow-up steps; any other status returns false with no local write. Offline, the result
        /// is the boolean from the local save.
        /// </summary>
        public override async Task<bool> SaveTicket(TicketViewModel ticket)
        {
            PrepareTicketModel(ticket);

            bool saveResult = false;

            if (await IsInternetConnected())
            {
                if (await DataRepository.TicketsService.SaveTicket(ticket.TicketModel) == ReturnCouponResultStatus.Success)
                {
                    // Permissions for this ticket are built by the local service and then sent to
                    // the server.
                    await DataRepository.OperationPermissionsService.SetOperationPermissions(SqlLiteDataRepository.OperationPermissionsService.GetTicketOperationPermissions(ticket));
                    // The ticket is marked as transferred before its local copy is written.
                    ticket.TransferState = TransferTicketState.Transferred;
                    ticket.TicketModel.SaveTicketLocally();
                    saveResult = true;
                }
            }

            else
            {
                saveResult = await SqlLiteDataRepository.TicketsService.SaveTicket(ticket.TicketModel);
            }

            return saveResult;
        }

        public override async Task<bool> CancelAllOpenedTicket()
        {
            // Cancels opened tickets in the local store only.
            return await SqlLiteDataRepository.TicketsService.CancelAllOpenedTicket();
        }
        #endregion

        protected override async Task<bool> OnServiceBack()
        {
            if (await base.OnServiceBack())
            {
                // Runs only after the base reports success. Operations are reloaded with reload
                // set to true.
                LoadExternalOperations(reload: true);

                return true;
            }

            return false;
        }

        protected override void OnInternetIsNotConnected()
        {
            // Shows the ConnectionError and NoInternetConnectionMsg resources.
            ErrorMessageRequest(AppResources.ConnectionError, AppResources.NoInternetConnectionMsg);
        }

        /// <summary>
        /// Both alert overrides are left empty, so no alert is shown here.
        /// </summary>
        protected override void ShowNoInternetConnectionAlert()
        {

        }
        protected override void ShowServiceUnavailableAlert()
        {
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
