/*
 * Loads the current shift's paid tickets and wraps each in a TicketViewModel for display. Each
 * ticket gets the bill type matching its type number, has its subtotal and item nets recomputed,
 * and the resulting list is sorted by type and then by number.
 */
using System.Collections.ObjectModel;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using System.Threading.Tasks;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;

namespace PosSmartDevices.PageModels
{
    public class ClosedTicketsPageViewModel : ViewModelBase
    {
        #region Fields
        ObservableCollection<TicketViewModel> _closedTicketslist;
        #endregion Fields
        #region Properties
        public bool IsEmployeeHasPrintClosedTransactionsPermission => CurrentUser.IsHasPermission(EmployeePermissionType.PrintClosedTransactions);

        public ObservableCollection<TicketViewModel> CloseTickets
        {
            get => _closedTicketslist;
            set
            {
                SetProperty(ref _closedTicketslist, value);
                OnPropertyChanged(nameof(NoClosedTicketsTextIsVisible));
            }
        }
        /// <summary>
        /// False while the list is null, so the empty message stays hidden until data has loaded.
        /// </summary>
        public bool NoClosedTicketsTextIsVisible => CloseTickets != null && CloseTickets.Count == 0;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Returns only tickets in the Paid state for the current shift; the method is virtual, so
        /// a subclass can supply other data.
        /// </summary>
        protected virtual async Task<List<TicketModel>> FetchData()
        {
            return await DataRepository.TicketsService.GetShiftTickets(TicketState.Paid);
        }
        public async Task LoadData()
        {
            var closedTickets = await FetchData();
            var tickets = new List<TicketViewModel>();
            foreach (var ticket in closedTickets)
            {
                // Type 2 uses the sales return bill type, 1 purchases, 3 purchases return, and any
                // other value the sales bill type.
                var billTypeData = ticket.Type == 2 ? InMemoryDataRepository.CurrentSalesReturnBillType : ticket.Type == 1 ? InMemoryDataRepository.CurrentPurchasesBillType: ticket.Type == 3 ? InMemoryDataRepository.CurrentPurchasesReturnBillType : InMemoryDataRepository.CurrentSalesBillType;
                var ticketVm = new TicketViewModel(ToastNotification.GetToastNotificator(), DependencyService.Get<IRuntimePlatformChecker>(), billTypeData, (TicketType)ticket.Type, ticket);
                // Totals are recomputed on each view model built from the stored ticket.
                ticketVm.CalculateSubTotal();
                ticketVm.UpdateTicketItemsNet(null);
                if (ticketVm.IsExchangeSaleTicket)
                    ticketVm.ExchangeSaleTicketNet = ticket.Net;
                tickets.Add(ticketVm);
            }
            CloseTickets = new ObservableCollection<TicketViewModel>(tickets.OrderBy(t => t.Type).ThenBy(t => t.Number));
        }
        #endregion Methods    
    }
}
