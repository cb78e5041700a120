/*
 * Supplies the cash page with the current shift's cash, read from the local shift table in the
 * default currency.
 */
using PosSmartDevices.Data;
using System;
using System.Threading.Tasks;
using PosSmartDevices.Models;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteCashPageViewModel : CashPageViewModel
    {
        public SqlLiteCashPageViewModel(MaterialViewModel materialViewModel = null, TicketViewModel currentTicket = null) : base(materialViewModel, currentTicket)
        { }

        #region [------------------Data Functions-------------------]

        public override async Task<double> GetShiftCash()
        {
            // DefaultCurrencyItem on InMemoryDataRepository must be set before this call, because
            // its CurGUID is read directly.
            return await SqlLiteDataRepository.ShiftService.GetShiftCash(InMemoryDataRepository.DefaultCurrencyItem.CurGUID);
        }

        #endregion
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
