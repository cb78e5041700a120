/*
 * Lists the current shift's paid tickets from the local SQLite store.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteClosedTicketsPageViewModel : ClosedTicketsPageViewModel
    {
        protected override async Task<List<TicketModel>> FetchData()
        {
            // Only tickets in the Paid state are returned.
            return await SqlLiteDataRepository.TicketsService.GetShiftTickets(TicketState.Paid);
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
