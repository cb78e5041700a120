/*
 * Backs the register page with the local SQLite store. The one server read is in OnShiftChanged,
 * which copies every external operation from DataRepository into the local store and shows those
 * not in the ClosedShift state. When a close shift is undone, tickets are flagged as not
 * transferred, operations are reloaded locally, and the shift is updated. Tickets, counts and
 * operations are otherwise read and written locally, and connectivity is always reported as
 * available.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteRegisterPageModel : RegisterPageModel
    {
        public SqlLiteRegisterPageModel(Plugin.Toasts.IToastNotificator toastNotificator, IRuntimePlatformChecker runtimePlatformChecker) : base(toastNotificator, runtimePlatformChecker)
        { }

        /// <summary>
        /// A null shift does nothing. Any exception in the steps shows the same "Sqlit is locked"
        /// message, whatever its cause.
        /// </summary>
        public override async void OnShiftChanged(Shift currentShift)
        {
            if (currentShift != null)
            {
                try
                {
                    var externalOperations = await DataRepository.ExternalOperationService.GetAllExternalOperations();
                    SqlLiteDataRepository.ExternalOperationService.SaveExternalOperations(externalOperations);
                    // Every operation is saved locally, but those in the ClosedShift state are
                    // left off the page.
                    InitializeExternalOperationsCollection(externalOperations.Where(e => e.State != (int)ExternalOperationState.ClosedShift).ToList());


                    await SqlLiteDataRepository.ShiftService.Update(currentShift);
                }
                catch (Exception)
                {
                    ErrorMessageRequest("Sqlit is locked");
                }
            }
        }
        protected override async void OnUnCloseShiftSuccessed()
        {
            // Every ticket outside the Opened, New and Deleted states is flagged as not
            // transferred.
            await SqlLiteDataRepository.TicketsService.SetAllTicketsUnTransfaredExcept(new TicketState[] { TicketState.Opened, TicketState.New, TicketState.Deleted });

            var externalOperations = await SqlLiteDataRepository.ExternalOperationService.GetExternalOperations(reload: true);

            // The reloaded operations are bound to the page before the shift is updated.
            InitializeExternalOperationsCollection(externalOperations);


            await SqlLiteDataRepository.ShiftService.Update(CurrentShift);
        }

        protected override async Task<bool> DeleteCloseShiftGeneratedExternalOperations()
        {
            // Returns the result of the local delete unchanged.
            if (!await SqlLiteDataRepository.ExternalOperationService.DeleteCloseShiftGeneratedExternalOperations())
                return false;
            return true;
        }
        protected override async Task<bool> DeleteExternalOperations()
        {
            string resutlMessage = string.Empty;
            try
            {
                resutlMessage = await SqlLiteDataRepository.ExternalOperationService.DeleteAllExternalOperations();

                // A non-empty message means the delete failed. An exception shows the locked
                // message, and the method then returns true.
                if (resutlMessage != string.Empty) return false;
            }
            catch (Exception)
            {
                ErrorMessageRequest("Sqlit is locked");
            }
            return true;
        }
        protected override async Task<List<ExternalOperationModel>> GetExternalOperations(bool reload)
        {
            return await SqlLiteDataRepository.ExternalOperationService.GetExternalOperations(reload);
        }
        protected override async Task<bool> SaveExternalOperation(ExternalOperationModel externalOperation)
        {
            return await SqlLiteDataRepository.ExternalOperationService.SaveExternalOperation(externalOperation);
        }

        protected override async Task<double> FetchShiftCash(Guid currencyGuid)
        {
            return await SqlLiteDataRepository.ShiftService.GetShiftCash(currencyGuid);
        }

        public override async Task<bool> IsThereOpenedTickets()
        {
            // Answers by returning the result of CancelOpenedTicketIfExist.
            return await CancelOpenedTicketIfExist();
        }

        protected override async Task<int> GetOpenedTicketsCount(bool includeNewState)
        {
            // includeNewState is passed through to the local count.
            return await SqlLiteDataRepository.TicketsService.GetOpenedTicketsCount(includeNewState);
        }

        protected override async Task<List<TicketModel>> GetOpenedTickets()
        {
            return await SqlLiteDataRepository.TicketsService.GetShiftTickets(TicketState.Opened);
        }

        public override async Task<bool> SaveTicket(TicketViewModel ticket)
        {
            // The model is prepared, then written only to the local store.
            PrepareTicketModel(ticket);
            return await SqlLiteDataRepository.TicketsService.SaveTicket(ticket.TicketModel);
        }

        public override async Task<bool> CancelAllOpenedTicket()
        {
            return await SqlLiteDataRepository.TicketsService.CancelAllOpenedTicket();
        }
        /// <summary>
        /// Reports a connection without checking anything; showProgressBar is ignored.
        /// </summary>
        public override async Task<bool> IsInternetConnected(bool showProgressBar = false)
        {
            return await Task.FromResult(true);
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
