/*
 * Builds the list of the current shift's opened tickets for display. LoadData takes ticket models
 * from the overridable FetchData and wraps each one with the bill type that matches its ticket
 * type. It computes subtotals and item nets, then publishes the list ordered by type and then
 * number. Unless localdata is true, the ticket currently being edited is left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using PosSmartDevices.Utilities;
using Plugin.Toasts;
using PosSmartDevices.Interfaces;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Models;

namespace PosSmartDevices.PageModels
{
    public class OpenedTicketsViewModel : ViewModelBase
    {
        private ObservableCollection<TicketViewModel> _openedTicketslist;

        public ObservableCollection<TicketViewModel> OpenTickets
        {
            get => _openedTicketslist;
            set { SetProperty(ref _openedTicketslist, value); OnPropertyChanged(nameof(NoOpenTicketsTextIsVisible)); }
        }

        /// <summary>
        /// A null list counts as not loaded, so the empty-list text shows only after a load returns
        /// no tickets.
        /// </summary>
        public bool NoOpenTicketsTextIsVisible
        {
            get { return OpenTickets != null && OpenTickets.Count == 0; }
        }
        /// <summary>
        /// Subclasses can override this source; the base asks the ticket service for tickets in the
        /// Opened state.
        /// </summary>
        protected virtual async Task<List<TicketModel>> FetchData()
        {
            return await DataRepository.TicketsService.GetShiftTickets(TicketState.Opened);
        }
        public async Task LoadData(bool localdata=false)
        {

            Guid currentTicketGuid = default(Guid);
            var openedTickets = await FetchData();
            var tickets = new List<TicketViewModel>();
            foreach (var ticket in openedTickets)
            {
                // Returned sales, purchases and returned purchases each get their own bill type,
                // and any other type value falls back to the sales bill type.
                var billTypeData = ticket.Type == (int)TicketType.ReturnedSales ? InMemoryDataRepository.CurrentSalesReturnBillType :
                    (ticket.Type == (int)TicketType.Purchases ? InMemoryDataRepository.CurrentPurchasesBillType :
                    (ticket.Type == (int)TicketType.ReturnedPurchases ? InMemoryDataRepository.CurrentPurchasesReturnBillType :
                    InMemoryDataRepository.CurrentSalesBillType));

                var ticketVm = new TicketViewModel(ToastNotification.GetToastNotificator(),
                            DependencyService.Get<IRuntimePlatformChecker>(), billTypeData, (TicketType)ticket.Type, ticket);

                ticketVm.CalculateSubTotal();
                ticketVm.UpdateTicketItemsNet();
                tickets.Add(ticketVm);
            }

            if (InMemoryDataRepository.CurrentTicket != null)
            {
                currentTicketGuid = InMemoryDataRepository.CurrentTicket.Guid;
            }
            // With no current ticket, currentTicketGuid stays Guid.Empty, so the filter removes
            // only tickets whose Guid is empty.
            if (localdata) OpenTickets = new ObservableCollection<TicketViewModel>(tickets
                .OrderBy(t => t.Type).ThenBy(t => t.Number));
            else
           
            OpenTickets = new ObservableCollection<TicketViewModel>(tickets.Where(t => t.Guid != currentTicketGuid)
                .OrderBy(t => t.Type).ThenBy(t => t.Number));
            

            if (OpenTickets.Count == 0)
                return;

             // After the list is published, every non-null item of every listed ticket is reset.
             foreach (var item in OpenTickets)
             {
                if (item.TicketItems != null && item.TicketItems.Count > 0)
                {
                    foreach (var tickettItem in item.TicketItems)
                    {
                        if (tickettItem != null)
                            tickettItem.Reset();
                    }
                }
             }
        }
    }
}
