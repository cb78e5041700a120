/*
 * Pushes locally stored tickets, external operations and return coupons to the remote data
 * repository, then marks or deletes the local SQLite copies. TransferData runs the three transfers
 * in that order and stops at the first one that reports a problem. Each step returns an empty
 * string on success and a message on failure. After saving tickets and external operations,
 * TransferOperationPermissions also pushes their operation permissions. The assembly attribute
 * registers the class with Xamarin.Forms DependencyService.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Enum;
using System.Threading.Tasks;
using System;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Utilities.DataSynchronizer))]
namespace PosSmartDevices.Utilities
{
    public class DataSynchronizer
    {
        /// <summary>
        /// A failing step returns before the later ones run. Its message gets a marker naming the
        /// step, and an empty result means all three succeeded.
        /// </summary>
        public async Task<string> TransferData(bool deleteOnTransferSuccess = false)
        {
            var resultMessage= string.Empty;
            
            resultMessage = await TransferTickets(deleteOnTransferSuccess);
            if (resultMessage != string.Empty)
                return resultMessage + "  ___function Name___TransferTicketsExceptOpenedAndNew";

            resultMessage = await TransferExternalOperatoins(deleteOnTransferSuccess);
            if (resultMessage != string.Empty)
                return resultMessage + "  ___function Name___TransferExternalOperatoins";

            resultMessage = await TransferReturnCoupons(deleteOnTransferSuccess);
            if (resultMessage != string.Empty)
                return resultMessage + "  ___function Name___TransferReturnCoupons";

            return resultMessage;
        }

        public async Task<bool> IsThereTicketsToTransfer()
        {
            var anyTicket=await Data.SqlLiteDataRepository.TicketsService.AnyTicket();
            return anyTicket;
        }

        public async Task<string> TransferTickets(bool deleteOnTransferSuccess = false)
        {
            string result = string.Empty;
            // Tickets in the Opened, New or Deleted state are left out.
            var tickets = await Data.SqlLiteDataRepository.TicketsService.GetAllUnTransfaredTicketsExcept(TicketState.Opened, TicketState.New,TicketState.Deleted);
            if (tickets == null || !tickets.Any())
                return result;

            var results = await Data.DataRepository.TicketsService.SaveTickets(tickets);

            // The remote call must return one result per ticket. A null, empty or mismatched list
            // fails the whole batch with a fixed message before anything is marked locally.
            if ((results == null || results.Count != tickets.Count) || (results == null || !results.Any()))
                return "Error in Transfer Tickets";

            try
            {
                // Only tickets whose result is Success, matched by Guid to TicketGuid, are marked
                // as transferred locally. Failed tickets are not marked.
                await Data.SqlLiteDataRepository.TicketsService.UpdateTransfaredTicketState(
                        tickets.Join(results.Where(r => r.SaveState == SaveTicketState.Success), t => t.Guid, r => r.TicketGuid, (t, r) => t).ToList());
            }
            catch (Exception er)
            {
                return result = er.Message;
            }

          // Failures are reported after the successful tickets are already marked. With two failed
          // tickets coded A1 and B2, the message gives count 2, then lists the codes and the
          // exception messages, each on a new line.
          var UnTransferredTickets = results.Where(r => r.SaveState == SaveTicketState.Failed).ToList();
          if(UnTransferredTickets!=null && UnTransferredTickets.Count > 0)
            {
                var errMessage = " UnTransferredTicketsCount : {0} {1} UnTransferredTicketsCode : {2} {3} error:{4} ";
                string ExceptionMessage = string.Empty;
                string ticketsCode = string.Empty;
                foreach (var item in UnTransferredTickets)
                {
                    ticketsCode = ticketsCode + "\n" + item.TicketCode;
                    ExceptionMessage = ExceptionMessage + "\n" + item.ExceptionMessage;
                }
                result = string.Format(errMessage, UnTransferredTickets.Count.ToString(), "\n", ticketsCode, "\n", ExceptionMessage);
                return result;
            }

            try
            {
                // Runs only when no ticket failed; a thrown error is returned as its message.
                await TransferOperationPermissions(OperationType.Ticket, OperationType.TicketItem);
            }catch(Exception er)
            {
                return result = er.Message;
            }

                return result;
        }

        public async Task<string> TransferExternalOperatoins(bool deleteOnTransferSuccess = false)
        {
            var result = string.Empty;
            var externalOperations = await Data.SqlLiteDataRepository.ExternalOperationService.GetAllExternalOperations();
            if (externalOperations == null || externalOperations.Count == 0)
                return result;

            // A non-empty string from the remote save is its error, returned before permissions or
            // local data are touched.
            result = await Data.DataRepository.ExternalOperationService.SaveExternalOperations(externalOperations);

            if (result != string.Empty)
                return result;

            try
            {
                await TransferOperationPermissions(OperationType.ExternalOperation);
            }
            catch(Exception er)
            {
                result= er.Message;
            }

            
            // Local operations are deleted only when the save and the permissions push both
            // succeeded and the caller asked for it. The delete call's own string becomes the
            // result.
            if (result == string.Empty & deleteOnTransferSuccess)
                result = await Data.SqlLiteDataRepository.ExternalOperationService.DeleteAllExternalOperations();

            return result;
        }

        private async Task TransferOperationPermissions(params OperationType[] operationTypes)
        {
            // Reads permissions for only the given operation types. Exceptions from the remote
            // call are not caught here but by the callers.
            var externalOperationPermissions = Data.SqlLiteDataRepository.OperationPermissionsService.GetAllOperationPermissions(operationTypes);

            if (externalOperationPermissions == null || externalOperationPermissions.Count == 0)
                return;

            await Data.DataRepository.OperationPermissionsService.SetOperationPermissions(externalOperationPermissions);
        }
        
        public async Task<string> TransferReturnCoupons(bool deleteOnTransferSuccess = false)
        {
            string result = string.Empty;
            var returnCoupons = await Data.SqlLiteDataRepository.ReturnCouponsService.GetReturnCoupons();
            if (returnCoupons == null || returnCoupons.Count == 0)
                return result;

            result = await Data.DataRepository.ReturnCouponsService.SaveReturnCoupons(returnCoupons);

            // Coupons have no permissions step; local coupons are deleted only after a clean save,
            // when requested.
            if (result == string.Empty & deleteOnTransferSuccess)
            {
                result = await Data.SqlLiteDataRepository.ReturnCouponsService.DeleteAllReturnCoupons();
            }

            return result;
        }

    }
}
