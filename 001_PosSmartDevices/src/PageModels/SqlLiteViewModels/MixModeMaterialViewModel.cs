/*
 * Material and ticket page model for mixed mode, where tickets are kept locally and sent to the
 * server only when that is possible. SaveTicket decides the route. Return-coupon payments on some
 * states need a connection. Opened tickets, or any ticket while offline, go to SaveTicketLocally
 * and get local numbers from MixModeService. Online saves go through SaveTicketChanges or
 * SaveExchangeTransaction, are marked transferred, and remove any copy stored as an opened ticket.
 * GetNewTicket rebuilds view models for locally stored new tickets.
 */
using System;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using System.Threading.Tasks;
using System.Collections.Generic;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using PosSmartDevices.Interfaces;
using MR.Gestures;
using Xamarin.Forms;
using PosSmartDevices.Resources;
using System.Linq;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class MixModeMaterialViewModel : MaterialViewModel
    {
        #region Constructor
        public MixModeMaterialViewModel() : base()
        {
            ServiceHandler = new MixModeServiceSwitchHandler();
        }
        #endregion

        #region Methods
        /// <summary>
        /// async void: the ticket is marked Opened, stored as an opened ticket, and then the count
        /// is refreshed. Callers are not told when this finishes.
        /// </summary>
        public override async void OpenNewTicket()
        {

            if (CurrentTicket != null)
                CurrentTicket.State = (int)TicketState.Opened;

            bool result = await AddCurrentTicketAsOpenedTicket();
            OpenTicketsCount = await GetOpenTicketsCount();
        }
        public override async Task<int> GetOpenTicketsCount()
        {
            return await TicketsService.GetOpenedTicketsCount(false);
        }
        public override List<TicketViewModel> GetNewTicket()
        {

            List<TicketViewModel> ticketViewModels = new List<TicketViewModel>();
            List<TicketModel> localTickets = TicketsService.GetNewTickets();
            List<TicketViewModel> newTickets = new List<TicketViewModel>();

            BillType billType;
            foreach (TicketModel ticket in localTickets)
            {
                // Returned sales, purchases and returned purchases get their own bill types. Sales
                // and any other type fall back to the sales bill type.
                billType = ticket.Type == (int)TicketType.ReturnedSales
                    ? InMemoryDataRepository.CurrentSalesReturnBillType
                    : ticket.Type == (int)TicketType.Purchases
                    ? InMemoryDataRepository.CurrentPurchasesBillType
                    : ticket.Type == (int)TicketType.ReturnedPurchases
                    ? InMemoryDataRepository.CurrentPurchasesReturnBillType
                    : InMemoryDataRepository.CurrentSalesBillType;

                TicketViewModel ticketViewModel = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billType, (TicketType)ticket.Type, ticket);
                // Totals and item nets are recomputed because the view models are rebuilt from
                // stored models.
                ticketViewModel.CalculateSubTotal();
                ticketViewModel.UpdateTicketItemsNet(null);
                newTickets.Add(ticketViewModel);
            }
            Guid currentOpenedTicketGuid = Guid.Empty;

            if (InMemoryDataRepository.CurrentTicket != null)
                currentOpenedTicketGuid = InMemoryDataRepository.CurrentTicket.Guid;

            // Sorted by type, then number. Example: Sales #3, Sales #1 and a returned sale #1 come
            // out as both sales first, #1 then #3, when Sales has the lower enum value.
            ticketViewModels = new List<TicketViewModel>(newTickets.OrderBy(t => t.Type).ThenBy(t => t.Number));


            // With no stored tickets the method returns null, not an empty list, so callers must
            // handle null.
            List<TicketViewModel> ticket2 = ticketViewModels.Count == 0 ? null : ticketViewModels;
            if (ticket2 != null)
            {
                foreach (TicketViewModel currentOpenedTicket in ticket2)
                {
                    if (currentOpenedTicket != null)
                    {
                        if ((currentOpenedTicket.TicketItems != null) && (currentOpenedTicket.TicketItems.Count > 0))
                        {
                            foreach (TicketItemViewModel newTicketItem in currentOpenedTicket.TicketItems)
                            {
                                if (newTicketItem != null)
                                    newTicketItem.Reset();
                            }
                        }
                    }
                }
            }
            return ticket2;
        }
        public override void CancelCurrentTicket()
        {
            HandleCancelCurrentTicket();
        }
        public override async Task<ReturnCouponResultStatus> SaveTicket(TicketViewModel ticket)
        {
            // A connection is required only when return-coupon payments exist and the state is 0,
            // or when the ticket is a Sales ticket that is Opened, or is in state 2 while flagged
            // as an opened ticket.
            if (ticket.ReturnCouponPaymentMethods != null
                && ticket.ReturnCouponPaymentMethods.Count > 0
                && (ticket.State == 0
                || (ticket.Type == (int)TicketType.Sales
                && (ticket.State == (int)TicketState.Opened || (ticket.State == 2 && ticket.IsOpenedTicket)))))
            {
                if (! await IsConnectionAvailable(false, false))
                {
                    ErrorMessageRequest(AppResources.NoInternetConnectionMsg);
                    return ReturnCouponResultStatus.Error;
                }
            }

            // Opened tickets are always saved locally, whatever the connection. Any other ticket
            // is saved locally only when there is no internet.
            if ((ticket.State == (int)TicketState.Opened)
                || (!await IsInternetConnected(true)))//true to discard confirmation alert
            {
                if (await SaveTicketLocally(ticket))
                    return ReturnCouponResultStatus.Success;
                else
                    return ReturnCouponResultStatus.Error;
            }
            else
            {
                bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;

                ReturnCouponResultStatus result;
                if (isSaleToExchange)
                {
                    result = await SaveExchangeTransaction();
                }
                else
                {
                    result = await SaveTicketChanges(ticket);
                    // After a successful server save, change tracking stops, PaymentDate is set to
                    // now, and the model is also written locally.
                    if (result == ReturnCouponResultStatus.Success)
                    {
                        ticket.TrackChanges = false;
                        ticket.PaymentDate = DateTime.Now;

                        ticket.TicketModel.SaveTicketLocally();
                    }
                }
                // Runs on both branches and whatever the result.
                ticket.TicketModel.SaveMemroyTicketItems();

                bool deleteOpenedTicketAfterPaidState = true;
                // For an exchange, the opened-ticket copy is looked up by the sale-return ticket's
                // GUID. If that delete fails, a successful server save is still reported as Error.
                if (result == ReturnCouponResultStatus.Success && ticket.State !=(int)TicketState.Opened)
                    if (isSaleToExchange)
                        deleteOpenedTicketAfterPaidState = await TicketsService.DeleteIfExistAsOpenedTicketAsync(ExchangeTransaction.SaleReturnTicket.Guid);
                    else
                        deleteOpenedTicketAfterPaidState = await TicketsService.DeleteIfExistAsOpenedTicketAsync(ticket.Guid);
                if (!deleteOpenedTicketAfterPaidState)
                    result = ReturnCouponResultStatus.Error;
                return result;
            }
        }
        /// <summary>
        /// Copies IsClosingOut and the current shift GUID onto the model and fills each item's
        /// MatGUID from its Material.
        /// </summary>
        private void PrepareTicketModel(TicketViewModel ticket)
        {
            TicketModel ticketModel = ticket.TicketModel;
            ticket.TicketModel.IsClosingOut = ticket.IsClosingOut;
            ticket.ShiftGuid = InMemoryDataRepository.CurrentShift.GUID;

            foreach (TicketItemModel ticketItem in ticketModel.TicketItems)
            {
                ticketItem.MatGUID = ticketItem.Material.GUID;
            }
        }
        protected override async Task<ReturnCouponResultStatus> SaveTicketChanges(TicketViewModel ticket)
        {
            PrepareTicketModel(ticket);

            ReturnCouponResultStatus result = await DataRepository.TicketsService.SaveTicket(ticket.TicketModel);
            if (result == ReturnCouponResultStatus.Success)
            {
                //save ticket operation permissions
                List<OperationPermission> ticketOperationPermissions = OperationPermissionsService.GetTicketOperationPermissions(ticket);

                if (ticketOperationPermissions != null && ticketOperationPermissions.Count > 0)
                    await DataRepository.OperationPermissionsService.SetOperationPermissions(ticketOperationPermissions);
                // The transferred state is set on the view model and in the local ticket store.
                ticket.TransferState = TransferTicketState.Transferred;
                TicketsService.UpdateTicketTransfareState(ticket.Guid, TransferTicketState.Transferred);
            }
            return result;
        }
        public async Task<bool> SaveTicketLocally(TicketViewModel ticket)
        {
            bool isSaleToExchange = ticket != null && ticket.IsExchangeSaleTicket;

            if (isSaleToExchange)
                return await SaveExchangeTransactionLocally();
            else
            {
                // This calls the base PrepareTicketModel, not the private one above, so local
                // saves follow the base preparation.
                base.PrepareTicketModel(ticket);

                // A number of 0 means the ticket has none yet, so it gets the next local number
                // for its type.
                if (ticket.TicketModel.Number == 0)
                    ticket.TicketModel.Number = await MixModeService.GetNextNewTicketNumber(ticket.Type);

                return await TicketsService.SaveTicket(ticket.TicketModel);
            }
        }
        /// <summary>
        /// IsTicket selects a local per-type ticket number from MixModeService. Otherwise the next
        /// order number comes from the server-side ticket service.
        /// </summary>
        public override async Task<int> GetNextNewTicketNumber(TicketType ticketType)
        {
            int result;
            if (IsTicket)
                result = await MixModeService.GetNextNewTicketNumber((int)ticketType);
            else
                result = await DataRepository.TicketsService.GetNextNewOrderNumber();
            return result;
        }
        /// <summary>
        /// Both alerts are empty overrides here, so neither alert is shown from this page model.
        /// </summary>
        protected override void ShowNoInternetConnectionAlert()
        { }

        protected override void ShowServiceUnavailableAlert()
        {
        }

        /// <summary>
        /// The sale-return ticket is saved first. If it fails, false is returned and the sale
        /// ticket is not saved. Numbers come from GetNextNewTicketNumber, so they depend on
        /// IsTicket.
        /// </summary>
        private async Task<bool> SaveExchangeTransactionLocally()
        {
            base.PrepareTicketModel(ExchangeTransaction.SaleReturnTicket);

            if (ExchangeTransaction.SaleReturnTicket.Number == 0)
                ExchangeTransaction.SaleReturnTicket.Number = await GetNextNewTicketNumber((TicketType)ExchangeTransaction.SaleReturnTicket.Type);

            
            bool result = await TicketsService.SaveTicket(ExchangeTransaction.SaleReturnTicket.TicketModel);
            if (!result)
                return false;

            base.PrepareTicketModel(ExchangeTransaction.SaleTicket);
            
            if (ExchangeTransaction.SaleTicket.Number == 0)
                ExchangeTransaction.SaleTicket.Number = await GetNextNewTicketNumber((TicketType)ExchangeTransaction.SaleTicket.Type);
            

            return await TicketsService.SaveTicket(ExchangeTransaction.SaleTicket.TicketModel);
        }
        #endregion

    }
}
