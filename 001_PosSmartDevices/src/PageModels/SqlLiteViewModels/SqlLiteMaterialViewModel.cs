/*
 * Handles ticket work on the sales screen against the local SQLite store only. Exchange-sale
 * tickets go to SaveExchangeTransaction, and other tickets are prepared and written locally.
 * Counts and ticket numbers are local, except order numbers, which still need a connection and
 * throw without one. Connectivity is always reported as available. A new ticket is refused when
 * the ticket's local record is in the New state.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteMaterialViewModel : MaterialViewModel
    {
        #region[------------------Functions----------------]

        public override async Task<ReturnCouponResultStatus> SaveTicket(TicketViewModel ticket)
        {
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
            PrepareTicketModel(ticket);

            // The boolean from the local write becomes Success or Error.
            if (await SqlLiteDataRepository.TicketsService.SaveTicket(ticket.TicketModel))
            {
                return ReturnCouponResultStatus.Success;
            }

            return ReturnCouponResultStatus.Error;
        }
        public override async Task<int> GetOpenTicketsCount()
        {
            // The false argument keeps tickets in the New state out of the count.
            return await SqlLiteDataRepository.TicketsService.GetOpenedTicketsCount(false);
        }
        public override async Task<int> GetNextNewTicketNumber(TicketType ticketType)
        {
            // Orders are numbered by the server even in this offline model.
            if (IsOrder)
                return await getNextOrderNumberAsync();

            return await SqlLiteDataRepository.TicketsService.GetNextNewTicketNumber((int)ticketType);
        }
        private async Task<int> getNextOrderNumberAsync()
        {
            // With no connection this throws instead of returning a number.
            if (!await IsConnectionAvailable(showProgressBar: false, showAlertMsg: false))
            {
                throw new Exception("GetNextNewOrderNumber: Can not excute no internet connection");
            }

            return await DataRepository.TicketsService.GetNextNewOrderNumber();
        }
        public override void CancelCurrentTicket()
        {
            HandleCancelCurrentTicket();
        }
        #endregion
        /// <summary>
        /// Reports a connection without checking anything; showProgressBar is ignored.
        /// </summary>
        public override async Task<bool> IsInternetConnected(bool showProgressBar = false)
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Unlike the mix-mode model, there is no pending-count guard. Only a local record in the
        /// New state blocks the rule below. That rule creates a ticket when there is none, or when
        /// it is blank: not an order, not a return-from-sale, not an exchange sale, not open, with
        /// zero items and no customer.
        /// </summary>
        protected override bool ShouldCreateNewTicket(TicketViewModel ticket, bool isOrder, bool isNavigationFromReturnFromSale, bool isOpen)
        {
            if (ticket != null)
            {
                var sqlOpenedTicket = SqlLiteDataRepository.TicketsService.GetTicketByTicketGuid(ticket.Guid);

                // If no local record is found, the ?. yields null, which does not equal New.
                if (sqlOpenedTicket?.State == (int)TicketState.New)
                    return false;
            }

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
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
