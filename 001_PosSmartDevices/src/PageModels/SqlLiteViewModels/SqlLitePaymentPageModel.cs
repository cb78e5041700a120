/*
 * Supplies the payment page with shift cash read from the local SQLite store.
 */
using PosSmartDevices.Data;
using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLitePaymentPageModel : PaymentPageModel
    {
        public SqlLitePaymentPageModel(TicketViewModel ticket, ExchangeTransactionViewModel exchangeTransaction = null) :
            base(ticket, exchangeTransaction)
        { }

        public override async Task<double> GetShiftCash(Guid currencyGuid)
        {
            // Returns the cash for the given currency from the local shift table.
            return await SqlLiteDataRepository.ShiftService.GetShiftCash(currencyGuid);
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
