/*
 * Takes shift cash for a currency from the SQLite repository's mix-mode service and inherits the
 * rest of the payment behaviour.
 */
using static PosSmartDevices.Data.SqlLiteDataRepository;
using System;
using System.Threading.Tasks;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    public class MixModePaymentPageModel : PaymentPageModel
    {
        public MixModePaymentPageModel(TicketViewModel ticket, ExchangeTransactionViewModel exchangeTransaction = null) : base(ticket, exchangeTransaction)
        {

        }
        public override async Task<double> GetShiftCash(Guid currencyGuid)
        {
            return await MixModeService.GetShiftCashAsync(currencyGuid);
        }
    }
}
