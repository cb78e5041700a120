/*
 * Lists the current shift's opened tickets from the local SQLite store. It installs a
 * MixModeServiceSwitchHandler as its service handler and suppresses the no-internet alert.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;


#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels
{
    public class MixModeOpenedTicketsViewModel : OpenedTicketsViewModel
    {
        public MixModeOpenedTicketsViewModel()
        {
            ServiceHandler = new Utilities.MixModeServiceSwitchHandler();
        }

        protected override async Task<List<TicketModel>> FetchData()
        {
            // The list is read from the local store whatever the connectivity.
            return await SqlLiteDataRepository.TicketsService.GetShiftTickets(TicketState.Opened);
        }

        /// <summary>
        /// Left empty so that being offline shows no alert on this screen.
        /// </summary>
        protected override void ShowNoInternetConnectionAlert()
        {

        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
