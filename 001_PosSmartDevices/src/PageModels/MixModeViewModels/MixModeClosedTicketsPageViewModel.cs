/*
 * Lists the current shift's paid tickets from the local SQLite store, using a
 * MixModeServiceSwitchHandler.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    class MixModeClosedTicketsPageViewModel : ClosedTicketsPageViewModel
    {
        public MixModeClosedTicketsPageViewModel()
        {
            ServiceHandler = new MixModeServiceSwitchHandler();
        }

        protected override async Task<List<TicketModel>> FetchData()
        {
            // Paid tickets are read locally whatever the connectivity.
            return await SqlLiteDataRepository.TicketsService.GetShiftTickets(TicketState.Paid);
        }

        /// <summary>
        /// Both alert overrides are empty, so a lost connection or an unavailable service shows no
        /// message here.
        /// </summary>
        protected override void ShowNoInternetConnectionAlert()
        {
        }
        protected override void ShowServiceUnavailableAlert()
        {
        }
    }
}
