/*
 * Supplies the cash page with the shift's cash total, read from the local mix-mode service in the
 * default currency.
 */
using PosSmartDevices.Data;
using System;
using System.Threading.Tasks;
using PosSmartDevices.Models;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    public class MixModeCashPageViewModel : CashPageViewModel
    {
        public MixModeCashPageViewModel(MaterialViewModel materialViewModel = null, TicketViewModel currentTicket = null) : base(materialViewModel, currentTicket)
        { }

        public override async Task<double> GetShiftCash()
        {
            // DefaultCurrencyItem on InMemoryDataRepository must be set before this call, because
            // its CurGUID is read directly.
            return await SqlLiteDataRepository.MixModeService.GetShiftCashAsync(InMemoryDataRepository.DefaultCurrencyItem.CurGUID);
        }
    }
}
