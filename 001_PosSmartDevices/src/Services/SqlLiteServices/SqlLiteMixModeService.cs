/*
 * Keeps one counter row per shift (MixModeInfo) and one cash row per shift and currency
 * (MixModeShiftCashCurrency) in the local SQLite store. Saving a ticket or an external operation
 * raises the matching maximum-number column when the new number is larger, then adjusts the cash
 * held in each currency involved. The GetNextNew readers return the stored maximum plus one. Most
 * methods take the shift GUID from the in-memory repository's current shift, so a shift must be
 * current before they are called. Delete wipes these tables together with the stored ticket
 * tables.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteMixModeService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlLiteMixModeService : SqlLiteDataService<MixModeInfo>
    {
        /// <summary>
        /// Makes sure the given shift has a counter row. FindAsync looks the row up by primary key
        /// using the shift GUID, and the shift's info is fetched and added only when nothing is
        /// found. Returns true when the row already exists, otherwise whatever Add reports.
        /// </summary>
        public async Task<bool> AddCurrentShiftInfo(Guid shiftGuid)
        {
            //  check if shift info already exist ,which means current shift has been open before so no need to add it . 
            if (await AsyncConnection.FindAsync<MixModeInfo>(shiftGuid) != null)
                return true;

            var currentShiftInfo = await DataRepository.ShiftService.GetShiftInfo(shiftGuid);

            return await Add(currentShiftInfo);

        }

        public async Task<int> GetNextNewTicketNumber(int ticketType)
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            // Picks the column from four fixed literals. Any ticket type other than purchases,
            // returned sales or returned purchases reads MaxSalesTicketNumber, and that includes
            // sales.
            var maxTicketNumber = ticketType == (int)TicketType.Purchases ? "MaxPurchasesTicketNumber" : ticketType == (int)TicketType.ReturnedSales ? "MaxReturnedSalesTicketNumber" : ticketType == (int)TicketType.ReturnedPurchases ? "MaxReturnedPurchasesTicketNumber" : "MaxSalesTicketNumber";

            var query = $"SELECT {maxTicketNumber} FROM MixModeInfo WHERE ShiftGuid=?";

            // When the shift has no counter row the scalar comes back as 0, so the first ticket
            // gets 1. A stored maximum of 41 gives 42.
            var result = await AsyncConnection.ExecuteScalarAsync<int>(query, shiftGuid);

            return result + 1;
        }

        /// <summary>
        /// Uses the same rule as ticket numbers: the stored maximum plus one, or 1 when no counter
        /// row exists yet.
        /// </summary>
        public async Task<int> GetNextNewExternalOperatioNumber()
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            var query = "SELECT MaxExternalOperationNumber FROM MixModeInfo WHERE ShiftGuid=?";

            var result = await AsyncConnection.ExecuteScalarAsync<int>(query, shiftGuid);

            return result + 1;
        }

        public async Task<float> GetShiftCashAsync(Guid currencyGuid)
        {
            var inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
            var shiftGuid = inMemoryDataRepository.CurrentShift.GUID;
            // An empty GUID selects the default currency, so that currency's GUID replaces it
            // before the lookup.
            currencyGuid = currencyGuid == Guid.Empty ? inMemoryDataRepository.DefaultCurrencyItem.CurGUID : currencyGuid;

            var shiftCashQuery = "SELECT CurrentShiftCash FROM MixModeShiftCashCurrency WHERE ShiftGuid=? AND CurrencyGuid=?";

            // A currency with no cash row for this shift reads as 0.
            var cash = await AsyncConnection.ExecuteScalarAsync<float>(shiftCashQuery, shiftGuid, currencyGuid);

            return cash;
        }

        public async Task<bool> AddOrUpdateMixModeInfo(TicketModel ticket)
        {
            try
            {
                // Tickets with IsCameFromOpenTickets set return true without changing counters or
                // cash.
                if (ticket.IsCameFromOpenTickets)
                    return true;

                var savedTicketNumber = ticket.Number.Value;

                // A ticket still numbered 0 raises the counter as if it carried the next number
                // for its type, so a stored maximum of 7 becomes 8. The ticket's own Number stays
                // 0.
                if (savedTicketNumber == 0)
                    savedTicketNumber = await GetNextNewTicketNumber(ticket.Type);

                var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

                var ticketType = ticket.Type;

                var orderType = ticket.OrderType;

                var ticketState = ticket.State;

                var query = "SELECT * FROM MixModeInfo WHERE ShiftGuid=?";

                var sqlLiteQueryResult = await AsyncConnection.QueryAsync<MixModeInfo>(query, shiftGuid);

                var result = -1;

                var shouldUpdate = false;

                // Only the first row returned for the shift is used. When there is none, a new row
                // is built instead.
                var isEditMixModeInfo = sqlLiteQueryResult != null && sqlLiteQueryResult.Count > 0;

                MixModeInfo currentShiftMixModeInfo;

                if (isEditMixModeInfo)
                {
                    currentShiftMixModeInfo = sqlLiteQueryResult[0];

                    //  check ticket state is VOID or NOT and save the max ticket number of each ticket type on different column in db
                    if (ticketType == (int)TicketType.Sales && ((int)orderType == 0 || ticket.State == 0))
                    {
                        // A sales ticket raises the sales counter only when orderType or State is
                        // 0. For example, a stored 10 and a ticket 12 stores 12, while a ticket 8
                        // keeps 10.
                        currentShiftMixModeInfo.MaxSalesTicketNumber = SaveMaxTicketNumber(savedTicketNumber, currentShiftMixModeInfo.MaxSalesTicketNumber, ref result, ref shouldUpdate);
                    }
                    else if (ticketType == (int)TicketType.Purchases)
                    {
                        currentShiftMixModeInfo.MaxPurchasesTicketNumber = SaveMaxTicketNumber(savedTicketNumber, currentShiftMixModeInfo.MaxPurchasesTicketNumber, ref result, ref shouldUpdate);
                    }
                    else if (ticketType == (int)TicketType.ReturnedSales)
                    {
                        currentShiftMixModeInfo.MaxReturnedSalesTicketNumber = SaveMaxTicketNumber(savedTicketNumber, currentShiftMixModeInfo.MaxReturnedSalesTicketNumber, ref result, ref shouldUpdate);
                    }
                    else if (ticketType == (int)TicketType.ReturnedPurchases)
                    {
                        currentShiftMixModeInfo.MaxReturnedPurchasesTicketNumber = SaveMaxTicketNumber(savedTicketNumber, currentShiftMixModeInfo.MaxReturnedPurchasesTicketNumber, ref result, ref shouldUpdate);
                    }

                    // Writes the row back whichever branch ran, including when no counter rose.
                    await AsyncConnection.UpdateAsync(currentShiftMixModeInfo);
                }
                else
                {
                    // First ticket of the shift: only the column for this ticket's type gets its
                    // number, with sales under the same orderType/State rule. The other counters
                    // and cash start at 0.
                    currentShiftMixModeInfo = new MixModeInfo
                    {
                        ShiftGuid = shiftGuid,
                        MaxSalesTicketNumber = (ticketType == (int)TicketType.Sales && ((int)orderType == 0 || ticketState == 0)) ? savedTicketNumber : 0,
                        MaxPurchasesTicketNumber = ticketType == (int)TicketType.Purchases ? savedTicketNumber : 0,
                        MaxReturnedSalesTicketNumber = ticketType == (int)TicketType.ReturnedSales ? savedTicketNumber : 0,
                        MaxReturnedPurchasesTicketNumber = ticketType == (int)TicketType.ReturnedPurchases ? savedTicketNumber : 0,
                        MaxOrderNumber = 0,
                        CurrentShiftCash = 0
                    };
                    await AsyncConnection.InsertAsync(currentShiftMixModeInfo);
                }

                // Cash is written before this method returns, and a failure there returns false.
                await AddOrUpdateMixModeShiftCashCurrency(shiftGuid, ticket);

            }
            catch (Exception e)
            {
                // Any exception from the reads, the counter write or the cash step is returned as
                // false rather than rethrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the shift's cash rows in memory and writes every one back. It loads the
        /// existing rows, adds rows for currencies the ticket pays in, lets tickets with State 0
        /// adjust balances, then inserts or updates each row.
        /// </summary>
        private async Task AddOrUpdateMixModeShiftCashCurrency(Guid shiftGuid, TicketModel ticket)
        {
            //  hold all shift mixMode shiftCashCurrencies to calculate current shift cash in each currency
            var currentShiftCashInfo = new List<MixModeShiftCashCurrency>();

            var shiftCashQuery = "SELECT * FROM MixModeShiftCashCurrency WHERE ShiftGuid=?";

            var shiftCashQueryResult = await AsyncConnection.QueryAsync<MixModeShiftCashCurrency>(shiftCashQuery, shiftGuid);

            if (shiftCashQueryResult != null && shiftCashQueryResult.Count > 0)
            {
                currentShiftCashInfo.AddRange(shiftCashQueryResult);
            }

            // Tickets without cash or currency payments return here, before any cash row is
            // written.
            if (ticket.CurrencyPaymentMethods == null || !ticket.CurrencyPaymentMethods.Any(t => t.PayType == (int)PaymentMethods.Cash || t.PayType == (int)PaymentMethods.Currencies))
                return;

            var ticketCurrencyPaymentMethods = ticket.CurrencyPaymentMethods.Where(t => t.PayType == (int)PaymentMethods.Cash || t.PayType == (int)PaymentMethods.Currencies);

            foreach (var item in ticketCurrencyPaymentMethods)
            {
                // The list is searched again after each add, so a currency paid twice on one
                // ticket still gets only one new row.
                if (currentShiftCashInfo.FindIndex(c => c.ShiftGuid == shiftGuid && c.CurrencyGuid == item.CurrencyGUID) == -1)
                {
                    currentShiftCashInfo.Add(new MixModeShiftCashCurrency
                    {
                        ShiftGuid = shiftGuid,
                        CurrencyGuid = item.CurrencyGUID,
                        CurrentShiftCash = 0
                    });
                }
            }

            // Only tickets with State 0 move cash. Tickets in other states still cause
            // zero-balance rows to be written for currencies not seen before.
            if (ticket.State == 0)
            {
                foreach (var item in ticketCurrencyPaymentMethods)
                {
                    // Returned sales and purchases pay money out, so they subtract. A sale paid 50
                    // in a currency holding 200 gives 250, and a returned sale of 50 gives 150.
                    var isPayment = ticket.Type == (int)TicketType.ReturnedSales || ticket.Type == (int)TicketType.Purchases;
                    HandleCurrentShiftMixModeCashInfo(currentShiftCashInfo, shiftGuid, item.CurrencyGUID, isPayment, item.Value);
                }
            }

            foreach (var item in currentShiftCashInfo)
            {
                
                // Rows loaded from the database are updated and rows created above are inserted.
                // Rows this ticket did not touch are rewritten unchanged.
                if (shiftCashQueryResult.FindIndex(c => c.ShiftGuid == shiftGuid && c.CurrencyGuid == item.CurrencyGuid) == -1)
                {
                    await AsyncConnection.InsertAsync(item);
                    
                }
                else
                {
                    await AsyncConnection.UpdateAsync(item);
                    
                }
            }

            
        }

        /// <summary>
        /// Returns the stored MaxOrderNumber plus one, or 1 when the shift has no counter row. New
        /// ticket rows set MaxOrderNumber to 0.
        /// </summary>
        internal async Task<int> GetNextNewOrderNumber()
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            var query = "SELECT MaxOrderNumber FROM MixModeInfo WHERE ShiftGuid=?";

            var result = await AsyncConnection.ExecuteScalarAsync<int>(query, shiftGuid);

            return result + 1;
        }

        /// <summary>
        /// Adds the amount to the matching row's cash, negated for payments. A currency with no row
        /// is ignored, and only the first matching row changes.
        /// </summary>
        private void HandleCurrentShiftMixModeCashInfo(List<MixModeShiftCashCurrency> currentShiftCashInfo, Guid shiftGuid, Guid currencyGuid, bool isPayment, double amount)
        {
            if (currentShiftCashInfo.FindIndex(c => c.ShiftGuid == shiftGuid && c.CurrencyGuid == currencyGuid) == -1)
                return;

            currentShiftCashInfo.Where(c => c.ShiftGuid == shiftGuid && c.CurrencyGuid == currencyGuid).FirstOrDefault().CurrentShiftCash += (isPayment ? -1 : 1) * amount;
        }

        /// <summary>
        /// Returns the larger of the ticket number and the stored maximum, and the caller stores
        /// that value. A tie keeps the stored value and leaves shouldUpdate as it was. Assigning
        /// MaxTicketNumber changes only the local copy.
        /// </summary>
        private int SaveMaxTicketNumber(int savedTicketNumber, int MaxTicketNumber, ref int result, ref bool shouldUpdate)
        {
            //  Check saved ticket number from db with current ticket number and save max 
            if (savedTicketNumber > MaxTicketNumber)
            {
                MaxTicketNumber = savedTicketNumber;
                result = savedTicketNumber;
                shouldUpdate = true;

            }
            else
                result = MaxTicketNumber;


            return result;
        }

        /// <summary>
        /// Raises MaxExternalOperationNumber when this operation's number is larger, then applies
        /// its cash. Returns the stored maximum after that step, so a stored 5 and an operation 3
        /// give 5. Returns -1 when the insert does not report one row or the cash step fails.
        /// </summary>
        public async Task<int> AddOrUpdateMixModeInfo(ExternalOperationModel externalOperation)
        {
            var savedExternalOperationNumber = externalOperation.Number;
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            var query = "SELECT * FROM MixModeInfo WHERE ShiftGuid=?";

            var sqlLiteQueryResult = await AsyncConnection.QueryAsync<MixModeInfo>(query, shiftGuid);

            var result = -1;

            var shouldUpdate = false;

            if (sqlLiteQueryResult != null && sqlLiteQueryResult.Count > 0)
            {
                var currentShiftMixModeInfo = sqlLiteQueryResult[0];


                //  Check saved ticket number from db with current ticket number and save max number in db
                if (savedExternalOperationNumber > currentShiftMixModeInfo.MaxExternalOperationNumber)
                {
                    currentShiftMixModeInfo.MaxExternalOperationNumber = savedExternalOperationNumber;
                    result = savedExternalOperationNumber;
                    shouldUpdate = true;
                }
                else
                    result = currentShiftMixModeInfo.MaxExternalOperationNumber;


                // The counter row is written only when the number rose.
                if (shouldUpdate)
                    await AsyncConnection.UpdateAsync(currentShiftMixModeInfo);

            }
            else
            {
                // A new row sets only the shift and the external-operation counter. The other
                // counters keep whatever MixModeInfo initialises them to.
                var currentShiftMixModeInfo = new MixModeInfo
                {
                    ShiftGuid = shiftGuid,
                    MaxExternalOperationNumber = savedExternalOperationNumber
                };

                if (await AsyncConnection.InsertAsync(currentShiftMixModeInfo) == 1)
                    result = savedExternalOperationNumber;
            }

            // The cash step reports its own errors as false, which becomes -1 here even though the
            // counter has already been saved.
            if (await AddOrUpdateMixModeShiftCashCurrency(shiftGuid, externalOperation))
                return result;

            return -1;

        }

        /// <summary>
        /// Loads the one cash row for the operation's currency, or starts a zero row. The row is
        /// saved only when the cash calculation accepts the operation.
        /// </summary>
        private async Task<bool> AddOrUpdateMixModeShiftCashCurrency(Guid shiftGuid, ExternalOperationModel externalOperation)
        {
            try
            {
                var shiftCashQuery = "SELECT * FROM MixModeShiftCashCurrency WHERE ShiftGuid=? AND CurrencyGuid =?";

                var shiftCashQueryResult = await AsyncConnection.QueryAsync<MixModeShiftCashCurrency>(shiftCashQuery, shiftGuid, externalOperation.CurrencyGUID);

                var shiftCurrencyItemFound = false;

                var shiftCashCurrencyItem = new MixModeShiftCashCurrency
                {
                    CurrencyGuid = externalOperation.CurrencyGUID,
                    CurrentShiftCash = 0,
                    ShiftGuid = shiftGuid
                };

                if (shiftCashQueryResult != null && shiftCashQueryResult.Count > 0)
                {
                    // Only the first row for this shift and currency is adjusted.
                    shiftCashCurrencyItem = shiftCashQueryResult[0];
                    shiftCurrencyItemFound = true;
                }

                if (HandleCurrentShiftMixModeInfo(shiftCashCurrencyItem, externalOperation))
                {
                    if (shiftCurrencyItemFound)
                        await AsyncConnection.UpdateAsync(shiftCashCurrencyItem);
                    else
                        await AsyncConnection.InsertAsync(shiftCashCurrencyItem);
                }

            }
            catch (Exception e)
            {
                // A failed read or write is returned as false.
                return false;
            }


            return true;

        }

        /// <summary>
        /// An edit first undoes the previous amount in its previous direction, then applies the new
        /// one. For example, cash 100 with an earlier payment of 30, edited to a receipt of 50,
        /// gives 130 and then 180.
        /// </summary>
        private bool HandleCurrentShiftMixModeInfo(MixModeShiftCashCurrency shiftCashCurrencyItem, ExternalOperationModel externalOperation)
        {
            //  calculate current shift cash in each currency here
            if (externalOperation.IsEdit)
            {
                shiftCashCurrencyItem.CurrentShiftCash += (externalOperation.WasItPayment ? 1 : -1) * externalOperation.PrevAmount;
                shiftCashCurrencyItem.CurrentShiftCash += (externalOperation.IsPayment ? -1 : 1) * externalOperation.Amount;

                return true;
            }
            else
            {
                // State 0 applies the amount, with payments subtracting, and State 1 reverses it,
                // with payments adding back. Any other state changes nothing and returns false, so
                // no row is saved.
                if (externalOperation.State == 0)
                {
                    shiftCashCurrencyItem.CurrentShiftCash += externalOperation.IsPayment ? -1 * externalOperation.Amount : externalOperation.Amount;

                    return true;
                }
                else if (externalOperation.State == 1)
                {
                    shiftCashCurrencyItem.CurrentShiftCash += externalOperation.IsPayment ? externalOperation.Amount : -1 * externalOperation.Amount;

                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Clears the counter and cash tables and then the stored ticket tables, one DeleteAll per
        /// type in this order, on the synchronous Connection.
        /// </summary>
        public void Delete()
        {
            Connection.DeleteAll<MixModeInfo>();
            Connection.DeleteAll<MixModeShiftCashCurrency>();
            Connection.DeleteAll<TicketModel>();
            Connection.DeleteAll<TicketItemModel>();
            Connection.DeleteAll<CurrencyPaymentMethodModel>();
            Connection.DeleteAll<BankCardPaymentMethodModel>();
            Connection.DeleteAll<POSSDTicketReturnCoupon>();
            Connection.DeleteAll<POSSDTicketOrderInfo>();
            Connection.DeleteAll<TicketCustomerDiscount>();
        }
    }
}
