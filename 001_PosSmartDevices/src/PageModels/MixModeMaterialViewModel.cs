/*
 * Routes ticket work on the sales screen to either the remote service or the local SQLite store,
 * depending on whether the internet is reachable when each call runs. SaveTicket sends
 * exchange-sale tickets to SaveExchangeTransaction and all other tickets to SaveTicketChanges.
 * SaveTicketChanges prepares the model, then saves it through the proxy service when online or
 * writes it locally when offline. Open-ticket counts and next ticket numbers use the same
 * online/offline split, and order numbers always need a connection. OpenTicketsToDownCount is
 * shared state: while it is positive, ShouldCreateNewTicket refuses new tickets, and
 * CancelCurrentTicket resets it to zero.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using System;
using System.Threading.Tasks;
using PosSmartDevices.Data;

namespace PosSmartDevices.PageModels
{
    public class MixModeMaterialViewModel : MaterialViewModel
    {
        #region[------------------Functions----------------]

        public override async Task<ReturnCouponResultStatus> SaveTicket(TicketViewModel ticket)
        {
            // The initial Success is always replaced by the status of whichever branch runs.
            var saveState = ReturnCouponResultStatus.Success;

            // A null ticket counts as a non-exchange ticket, so it goes to SaveTicketChanges.
            bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;

            if (isSaleToExchange)
                saveState = await SaveExchangeTransaction();
            else
                saveState = await SaveTicketChanges(ticket);

            return saveState;
        }

        protected override async Task<ReturnCouponResultStatus> SaveTicketChanges(TicketViewModel ticket)
        {
            // The model is prepared before the connectivity check, so the remote save and the
            // local save both receive the prepared TicketModel.
            PrepareTicketModel(ticket);
            var isConnected = await IsInternetConnected();

            if (isConnected)
            {
                var saveResult = await SqlLiteDataRepository.TicketsProxyService.SaveTicket(ticket);

                // Online, only a Success status from the proxy is passed back. Any other status
                // falls through to OfflineError, and nothing is written locally in that case.
                if (saveResult == ReturnCouponResultStatus.Success)
                    return saveResult;
            }
            else
            {
                // Offline, the boolean from the local write becomes Success or Error.
                if (await SqlLiteDataRepository.TicketsService.SaveTicket(ticket.TicketModel))
                    return ReturnCouponResultStatus.Success;

                return ReturnCouponResultStatus.Error;
            }

            return ReturnCouponResultStatus.OfflineError;
        }

        public override async Task<int> GetOpenTicketsCount()
        {
            var isConnected = await IsInternetConnected();

            if (isConnected)
            {
                // Online, the count comes from the service response body, read as an int.
                var ticketReceivedFromService = await GetTicketReceivedFromService();

                if (ticketReceivedFromService != null && ticketReceivedFromService.IsSuccessStatusCode)
                {
                    var ticketsCountResult = await GetResponseAsync<int>(ticketReceivedFromService);

                    if (ticketsCountResult.Error == null)
                    {
                        return ticketsCountResult.Value;
                    }
                }
                // -1 is returned when the response is null, has a non-success status code, or its
                // body gives an error. The local count is not used as a fallback here.
                return -1;
            }
            // Offline, the count comes from the local tickets store.
            return await SqlLiteDataRepository.TicketsService.GetOpenedTicketsCount();
        }
        public override async Task<int> GetNextNewTicketNumber(TicketType ticketType)
        {
            var isConnected = await IsInternetConnected();

            if (isConnected)
            {
                // Online orders take their number from getNextOrderNumberAsync. Other ticket types
                // take theirs from the repository cast to MixModeService.
                if (IsOrder)
                    return await getNextOrderNumberAsync();

                return await (SqlLiteDataRepository as MixModeService).GetNextNewTicketNumber(ticketType);
            }

            // Offline, the local store issues the number, keyed by the enum's int value. IsOrder
            // is not checked on this path.
            int nextTicketNumber = await SqlLiteDataRepository.TicketsService.GetNextNewTicketNumber((int)ticketType);
            return nextTicketNumber;
        }

        private async Task<int> getNextOrderNumberAsync()
        {
            // The check runs with no progress bar and no alert. With no connection it throws
            // instead of returning a number.
            if (!await IsConnectionAvailable(false, false))
            {
                throw new Exception("GetNextNewOrderNumber: Can not excute no internet connection");
            }

            return await DataRepository.TicketsService.GetNextNewOrderNumber();
        }

        public override void CancelCurrentTicket()
        {
            HandleCancelCurrentTicket();

            // The count is reset after the base cancel handling, so the first guard in
            // ShouldCreateNewTicket stops blocking new tickets.
            OpenTicketsToDownCount = 0;
        }

        #endregion

        /// <summary>
        /// The checks run in order. A positive pending count returns false. A ticket whose local
        /// record is in the New state returns false. Otherwise a new ticket is created when there
        /// is no ticket at all, or when the ticket is blank: not an order, not a return-from-sale
        /// navigation, not an exchange sale, not open, with no items and no customer. For example,
        /// a ticket with 0 items and no customer gives true, and the same ticket with one item
        /// gives false.
        /// </summary>
        protected override bool ShouldCreateNewTicket(TicketViewModel ticket, bool isOrder, bool isNavigationFromReturnFromSale, bool isOpen)
        {
            if (OpenTicketsToDownCount > 0)
                return false;

            // The local record is looked up by Guid. If none is found, the ?. yields null, which
            // does not equal New, so the check moves on.
            if (ticket != null && SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid)?.State == (int)TicketState.New)
                return false;

            // Because || has the lowest precedence, a null ticket alone makes the result true.
            return ticket == null ||
                               !isOrder &&
                               !isNavigationFromReturnFromSale &&
                               ticket != null &&
                               !ticket.IsSaleTicketForExchangeFromSale &&
                               !ticket.IsSaleTicketForGeneralExchange &&
                               !isOpen &&
                               ticket.TicketItems != null &&
                               ticket.TicketItems.Count == 0 &&
                               ticket.CustomerGuid.IsNullOrEmpty();
        }

    }
}
