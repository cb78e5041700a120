/*
 * Lists the current shift's opened tickets from the SQLite tickets service. It uses a mix-mode
 * service switch handler and silences the no-internet and service-unavailable alerts.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    class MixModeOpenedTicketsViewModel : OpenedTicketsViewModel
    {
        public MixModeOpenedTicketsViewModel():base()
        {
            ServiceHandler = new MixModeServiceSwitchHandler();
        }
        protected override async Task<List<TicketModel>> FetchData()
        {
            return await TicketsService.GetShiftTickets(TicketState.Opened);
        }
        /// <summary>
        /// Both alerts are empty because FetchData reads local storage.
        /// </summary>
        protected override void ShowNoInternetConnectionAlert() { }
        protected override void ShowServiceUnavailableAlert() { }

    }
}
