/*
 * Computes cash figures and transaction listings for the current POS shift by running raw SQL
 * against local SQLite tables: Ticket, CurrencyPaymentMethod, BankCardPaymentMethod,
 * POSSDTicketReturnCoupon, POSSDReturnCoupon and ExternalOperation. The shift, default currency
 * and current user come from the shared InMemoryDataRepository singleton, so that state must be
 * filled before any query method runs. GetShiftCash nets received amounts against paid amounts,
 * either for one currency or for all of them. GetCurrenciesExchangeRate calls GetShiftCash twice
 * per related currency to derive an average rate. The two digest methods build large UNION ALL
 * queries that tag each row with a numeric TransactionType; one aggregates the rows through a
 * scratch table, and the other returns them sorted by Number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.PageModels;
using PosSmartDevices.Models;
using PosSmartDevices.Enum;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteShiftService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// Shift service built on SqlLiteDataService&lt;Shift&gt;, whose AsyncConnection and Connection
    /// members run the SQL here; the assembly attribute above registers the class with
    /// Xamarin.Forms DependencyService so it can be resolved by type.
    /// </summary>
    public class SqlLiteShiftService : SqlLiteDataService<Shift>
    {
        /// <summary>
        /// Holds a reference to the repository singleton, taken once per instance. CurrentShift,
        /// DefaultCurrencyItem and CurrentUser are read from it on each call, so they reflect what
        /// the repository holds at call time, not at construction.
        /// </summary>
        private InMemoryDataRepository _inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
        /// <summary>
        /// Parameterless constructor, which DependencyService needs to create the instance.
        /// </summary>
        public SqlLiteShiftService()
        {
        }


        /// <summary>
        /// حساب قيمة العملة في الصندوق
        /// </summary>
        /// <param name="currency">guid العملة المطلوب حساب قيمتها</param>
        /// <param name="isEquivalent">هل القيمة هي قيمة مكافئة للفاتورة</param>
        public async Task<double> GetShiftCash(Guid currency, bool isEquivalent = false)
        {
            // Both values come from in-memory state; if CurrentShift or DefaultCurrencyItem is
            // null, this throws before any query runs.
            Guid shiftGuid = _inMemoryDataRepository.CurrentShift.GUID;
            Guid defaultCurr = _inMemoryDataRepository.DefaultCurrencyItem.CurGUID;

            // Each of the four SQL strings is built in pieces: the SELECT clause is chosen first
            // and the FROM/WHERE tail is appended after it, so the branches below must run in this
            // order.
            string ticketPaymentAmountQuery = "";
            string ticketRecievedAmountQuery = "";
            string externalPaymentAmountQuery = "";
            string externalRecievedAmountQuery = "";

            // Guid.Empty means all currencies. The per-currency branch filters payment lines by
            // CurrencyGUID, while the other branch falls back to ticket-level totals.
            if (currency != Guid.Empty)
            {
                // isEquivalent switches the sums from raw amounts to amounts multiplied by the
                // stored rate; for example, a line of Value 10 with CurrencyVal 1.5 adds 15
                // instead of 10.
                if (isEquivalent)
                {
                    ticketPaymentAmountQuery = ticketRecievedAmountQuery = "SELECT SUM(Value * CurrencyVal) ";
                    externalPaymentAmountQuery = externalRecievedAmountQuery = "SELECT SUM(Amount * CurrencyValue)";
                }
                else
                {
                    ticketPaymentAmountQuery = ticketRecievedAmountQuery = "SELECT SUM(Value) ";
                    externalPaymentAmountQuery = externalRecievedAmountQuery = "SELECT SUM(Amount)";
                }

                // Per-currency ticket totals join each ticket to its CurrencyPaymentMethod rows.
                // The payment side takes Type 1 or 2 tickets and the received side Type 0 or 3;
                // both are limited to State 0 and PayType 1 or 3 in this shift.
                ticketPaymentAmountQuery += "FROM Ticket AS t INNER JOIN CurrencyPaymentMethod AS c ON t.Guid = c.TicketGuid " +
                    $"WHERE t.ShiftGuid ='{shiftGuid}' AND State = 0  AND (Type = 2 OR Type = 1) " +
                    $"AND (c.CurrencyGUID ='{currency}') AND (PayType = 1 OR PayType = 3)";

                ticketRecievedAmountQuery += "FROM Ticket AS t INNER JOIN CurrencyPaymentMethod AS c ON t.Guid = c.TicketGuid " +
                    $"WHERE t.ShiftGuid ='{shiftGuid}' AND State = 0  AND (Type = 0 OR Type = 3) " +
                    $"AND c.CurrencyGUID ='{currency}' AND (PayType = 1 OR PayType = 3)";

            }
            else
            {
                // ticketPaymentAmountQuery and ticketRecievedAmountQuery are assigned here rather
                // than appended to, while the external queries get their SELECT clause here and
                // are appended to below.
                externalPaymentAmountQuery = externalRecievedAmountQuery = isEquivalent ? "SELECT SUM(Amount * CurrencyValue)" : "SELECT SUM(Amount)";
                // With no currency filter, the ticket side sums CollectedValue from Ticket alone,
                // with no join and no rate multiplication, even when isEquivalent is true.
                ticketPaymentAmountQuery = $"SELECT SUM(CollectedValue) FROM Ticket WHERE ShiftGuid ='{shiftGuid}' AND State = 0  AND (Type = 2 OR Type = 1)";
                ticketRecievedAmountQuery = $"SELECT SUM(CollectedValue) FROM Ticket WHERE ShiftGuid ='{shiftGuid}' AND State = 0 AND (Type = 0 OR Type = 3)";

            }

            // External operations of this shift with State 0 and GenerateState other than 1 are
            // split by IsPayment into the paid and received sums.
            externalPaymentAmountQuery += $" FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}' " +
                $" AND IsPayment = 1 AND State = 0 " +
                $" AND GenerateState != 1 ";

            // The currency filter is added only when a currency was given, so Guid.Empty covers
            // every currency's external operations.
            if (currency != Guid.Empty) externalPaymentAmountQuery += $" AND CurrencyGUID ='{currency}'";

            externalRecievedAmountQuery += $" FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}' " +
                $" AND IsPayment = 0 AND State = 0 AND " +
                $" GenerateState != 1 ";
            if (currency != Guid.Empty) externalRecievedAmountQuery += $" AND CurrencyGUID ='{currency}'";

            // Each scalar is awaited in turn on the same async connection. Values arrive as float,
            // so the arithmetic below runs in single precision and is widened to double only on
            // return.
            float ticketRecievedAmount = await AsyncConnection.ExecuteScalarAsync<float>(ticketRecievedAmountQuery);
            float ticketPaymentAmount = await AsyncConnection.ExecuteScalarAsync<float>(ticketPaymentAmountQuery);

            // Only when the requested currency is the default one, Net of Type 2 tickets with
            // RelationType 1 or 2 is also counted as paid; with Guid.Empty this step is skipped.
            if (currency != Guid.Empty && currency == defaultCurr)
                ticketPaymentAmount += await AsyncConnection.ExecuteScalarAsync<float>(
                    $" SELECT SUM(Net) FROM Ticket pt WHERE pt.ShiftGUID = '{shiftGuid}' AND [State] = 0 AND " +
                    $" pt.Type = 2 AND (pt.RelationType = 1 OR pt.RelationType = 2)");

            float ticketAmount = ticketRecievedAmount - ticketPaymentAmount;
            float externalPaymentAmount = await AsyncConnection.ExecuteScalarAsync<float>(externalPaymentAmountQuery);
            float externalRecievedAmount = await AsyncConnection.ExecuteScalarAsync<float>(externalRecievedAmountQuery);

            // The result is tickets received minus tickets paid, plus external received minus
            // external paid. Example: received 500, paid 120 plus 30 from the default-currency
            // step gives 350; external received 40 and paid 10 then give 380.
            return ticketAmount + externalRecievedAmount - externalPaymentAmount;
        }

        /// <summary>
        /// Builds one entry per related currency with its expected cash and the average rate it was
        /// taken at, using two GetShiftCash calls per currency.
        /// </summary>
        public async Task<List<CurrencyItemViewModel>> GetCurrenciesExchangeRate()
        {
            // Currencies and the default currency come from CurrenciesService here, while
            // GetShiftCash uses the in-memory DefaultCurrencyItem for its own default-currency
            // check.
            var relatedCurrencies = SqlLiteDataRepository.CurrenciesService.GetRelatedCurrencies();

            Guid defaultCurrencyGuid = SqlLiteDataRepository.CurrenciesService.GetDefaultCurrency().CurGUID;

            List<CurrencyItemViewModel> currencyChangeRate = new List<CurrencyItemViewModel>();

            // Each iteration awaits two full GetShiftCash runs, so the number of queries grows
            // with the number of related currencies.
            foreach (var item in relatedCurrencies)
            {
                // The raw total and the rate-weighted total for the same currency; the second
                // drives the average rate below.
                double sumCurrencyValue = await GetShiftCash(item.CurGUID);
                double sumCurrEquilavent = await GetShiftCash(item.CurGUID, true);

                // A default currency with no cash is still listed, with rate 1, so the default
                // appears even in an empty shift.
                if (sumCurrencyValue == 0 && item.CurGUID == defaultCurrencyGuid)
                {
                    currencyChangeRate.Add(new CurrencyItemViewModel
                    {
                        CurrGUID = item.CurGUID,
                        ExchangeAverage = 1,
                        ExpectedCash = sumCurrencyValue,
                        CurrencyName = item.LocalizedName
                    });
                }
                else if (sumCurrencyValue != 0)
                {
                    // The rate is the weighted total over the raw total; for example, 100 units
                    // with an equivalent of 1500 give 15. Non-default currencies with zero cash
                    // are left out, which also keeps this division away from zero.
                    currencyChangeRate.Add(new CurrencyItemViewModel
                    {
                        CurrGUID = item.CurGUID,
                        ExchangeAverage = sumCurrEquilavent / sumCurrencyValue,
                        ExpectedCash = sumCurrencyValue,
                        CurrencyName = item.LocalizedName
                    });
                }
            }
            // Entries follow the order of GetRelatedCurrencies; an empty related list gives an
            // empty result.
            return currencyChangeRate;
        }

        /// <summary>
        /// Finds the Shift row whose EmployeeGUID matches the current user through the synchronous
        /// Connection, then wraps it in a completed task. The result is null when no row matches,
        /// and a null CurrentUser throws inside the predicate.
        /// </summary>
        public Task<Shift> GetCurrentUserShift()
        {
            var result = Connection.Table<Shift>().FirstOrDefault(s => s.EmployeeGUID == _inMemoryDataRepository.CurrentUser.Guid);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Returns the first Shift row with no filter or ordering, or null when the table is empty;
        /// which row comes first is left to SQLite.
        /// </summary>
        public Task<Shift> GetLocalShift()
        {
            var result = Connection.Table<Shift>().FirstOrDefault();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Collects every tagged amount of the current shift into the ShiftInfoTemp table, reads
        /// the rows back and turns each one into a digest entry carrying per-type totals.
        /// </summary>
        public async Task<List<ShiftDiegstGroupTemp>> GetShiftDigestInfo()
        {
            // Every branch of the query below is restricted to this shift GUID, inlined as a
            // quoted literal.
            Guid shiftGuid = _inMemoryDataRepository.CurrentShift.GUID;

            PosCard posCard = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard;

            Guid floatCashAccGuid = posCard.ContinuesCashGUID;
            Guid posGuid = posCard.Guid;
            // The default currency is written as a literal CurrencyGUID, with rate 1, for bank
            // card and coupon rows, which take no currency from their own tables in the query.
            Guid defaultCurrency = _inMemoryDataRepository.DefaultCurrencyItem.CurGUID;

            // Both employee account GUIDs must be set. Calling .Value on an empty nullable throws
            // InvalidOperationException, and because this runs outside the try block, the
            // exception reaches the caller instead of producing null.
            Guid employeeExtraAccountGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.ExtraAccountGUID.Value;
            // The TransactionType 20 branch matches the extra account against CreditAccountGUID
            // and the minus account against DebitAccountGUID. Rows credited to the extra account
            // keep a positive sign and the rest are negated; for example, Amount 50 at
            // CurrencyValue 2 becomes 50 and 100, or -50 and -100.
            Guid employeeMinusAccountGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.MinusAccountGUID.Value;

            // Each UNION ALL branch emits the same eight columns in the order of ShiftInfoTemp,
            // with a constant TransactionType tag. Return and outgoing branches negate their
            // amounts, so summing one type gives a signed total. The external-operation branches
            // pass the row's own Type as ExternalTransactionType and its IsPayment flag, while
            // ticket branches use 0 for both.
            string query =
                // بيوع نقدي مبالغ اجنبية
               " SELECT 1 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, PC.CurrencyGUID AS CurrencyGUID, PT.Guid AS TransactionGUID, PC.CurrencyVal AS CurrencyVal, PC.Value AS AmountValue, Pc.Value * Pc.CurrencyVal AS sumAmount " +
               $" FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID WHERE  ShiftGuid = '{shiftGuid}' " +
               " AND PT.Type = 0 AND PT.State = 0 UNION ALL" +

               // بيوع نقدي مبلغ محلي
               $" SELECT 1 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Value AS AmountValue, PC.Value  AS sumAmount " +
               " FROM Ticket PT INNER JOIN BankCardPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 " +
               "UNION ALL" +
               // بيوع نقدي مبلغ قسيمة استرجاع

               $" SELECT 1 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount AS AmountValue, PC.Amount  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 " +
               "UNION ALL" +

               //كافة فواتير المرتجع 
               " SELECT 2 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, PC.CurrencyGUID AS CurrencyGUID," +
               $" PT.Guid AS TransactionGUID, PC.CurrencyVal AS CurrencyVal, PC.Value * -1 AS AmountValue, Pc.Value* Pc.CurrencyVal * -1  AS sumAmount " +
               " FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE PT.ShiftGuid = '{shiftGuid}'" +
               $"AND PT.Type = 2 AND PT.State = 0 AND (RelationType <> 2 AND RelationType <> 1) UNION ALL " +
               $" SELECT 2 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID," +
               $" PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount * -1 AS AmountValue, Pc.Amount * -1  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE PT.ShiftGuid = '{shiftGuid}'" +
               $"AND PT.Type = 2 AND PT.State = 0 AND (RelationType <> 2 AND RelationType <> 1) UNION ALL " +
               $" SELECT 2 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID," +
               $" PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PT.Net * -1 AS AmountValue, PT.Net * -1  AS sumAmount " +
               " FROM Ticket PT " +
               $" WHERE PT.ShiftGuid = '{shiftGuid}'" +
               $"AND PT.Type = 2 AND PT.State = 0 AND (RelationType = 2 OR RelationType = 1)" +
              " UNION ALL " +
              //قسائم فواتير المرتجع
              " SELECT 6 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, PC.CurrencyGUID AS CurrencyGUID, PT.Guid AS TransactionGUID, PC.CurrencyVal AS CurrencyVal, value * -1 AS AmountValue, value * -1  AS sumAmount " +
              " FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID" +
              $" WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 AND LaterValue <> 0 AND PayType = 2" +
              " UNION ALL " +
              // قسائم فواتير المرتجع 
              " SELECT 7 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, PC.CurrencyGUID AS CurrencyGUID, PT.Guid AS TransactionGUID, PC.CurrencyVal AS CurrencyVal, value AS AmountValue, value  AS sumAmount FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
              $"WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND LaterValue <> 0 AND PayType = 2 " +
              "UNION ALL " +
              //بيوع محلية
              $" SELECT 8 AS TransactionType, 0 AS IsPayment,0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID ," +
              $"PB.BankCardGUID AS TransactionGUID, 1 AS CurrencyVal, PB.Value * -1 AS AmountValue, PB.Value * -1 AS sumAmount " +
              $" FROM Ticket PT INNER JOIN BankCardPaymentMethod PB ON PT.Guid = PB.TicketGUID " +
              $" WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 " +
               "UNION ALL" +
              //قسائم فواتير البيع

               $" SELECT 9 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount AS AmountValue, PC.Amount  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND PC.Type = 0 AND PC.IsReceipt = 0 " +
               "UNION ALL" +

               //قسائم فواتير المرتجع (صادرة)
               $" SELECT 10 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount AS AmountValue, PC.Amount  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND PC.Type = 1 AND PC.IsReceipt = 0 " +
               "UNION ALL" +
               // قسائم فواتير البيع واردة
               $" SELECT 11 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount* -1 AS AmountValue, PC.Amount* -1  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 AND PC.Type = 0 AND PC.IsReceipt = 1 " +
               "UNION ALL" +
               // قسائم سابقة لفواتير المرتجع
               $" SELECT 13 AS TransactionType, 0 AS IsPayment, 0 AS ExternalTransactionType, '{defaultCurrency}' AS CurrencyGUID, PT.Guid AS TransactionGUID, 1 AS CurrencyVal, PC.Amount* -1 AS AmountValue, PC.Amount* -1  AS sumAmount " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 AND PC.Type = 1 AND PC.IsReceipt = 1 " +
               "UNION ALL" +
               " SELECT 17 AS TransactionType, IsPayment AS IsPayment, [Type] AS ExternalTransactionType,  CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount* -1 AS AmountValue, Amount* CurrencyValue * -1  AS sumAmount " +
               $" FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}'" +
               " AND State = 0 AND IsPayment = 1 AND Type<> 3 AND Type <> 6 AND type <> 0 " +
               "UNION ALL " +
               "SELECT 18 AS TransactionType, IsPayment AS IsPayment, [Type] AS ExternalTransactionType, CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount AS AmountValue, Amount* CurrencyValue  AS sumAmount " +
               $"FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}' " +
               " AND State = 0 AND IsPayment = 0 AND Type<> 3 AND Type <> 6  AND Type <> 0 " +
               " UNION ALL " +
               " SELECT 19 AS TransactionType, IsPayment AS IsPayment, [Type] AS ExternalTransactionType, CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount* -1 AS AmountValue, Amount* CurrencyValue * -1  AS sumAmount FROM ExternalOperation " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND State = 0 AND IsPayment = 1 AND Type = 3 " +
               " UNION ALL " +
               " SELECT 21 AS TransactionType, IsPayment AS IsPayment, [Type] AS ExternalTransactionType, CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount AS AmountValue, Amount * CurrencyValue  AS sumAmount FROM ExternalOperation " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND State = 0 AND IsPayment = 0 AND Type = 3 " +
               // قائمة مدخلات تحت الحساب  والمبالغ العائمة
               " UNION ALL " +
               "SELECT 16 AS TransactionType , IsPayment, Type  AS ExternalTransactionType, CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount AS AmountValue, Amount* CurrencyValue  AS sumAmount  FROM ExternalOperation " +
               $" WHERE ShiftGuid = '{shiftGuid}'  AND GenerateState = 0 " +
               //مدخلات تحت الحساب موظفين 
               " UNION ALL " +
               $"SELECT 20 AS TransactionType , IsPayment, Type AS ExternalTransactionType , CurrencyGUID AS CurrencyGUID, Guid AS TransactionGUID, CurrencyValue AS CurrencyVal, " +
               $"CASE CreditAccountGUID WHEN '{employeeExtraAccountGuid}' THEN Amount" +
               $"  ELSE Amount* -1 END  AS AmountValue, " +
               $"CASE CreditAccountGUID WHEN '{employeeExtraAccountGuid}' THEN Amount* CurrencyValue " +
               $"ELSE Amount * CurrencyValue * -1 END  AS sumAmount" +
               " FROM ExternalOperation" +
               $" WHERE ShiftGuid = '{shiftGuid}' " +
               $"AND GenerateState = 1 AND Type = 6 " +
               $"AND( CreditAccountGUID = '{employeeExtraAccountGuid}' OR DebitAccountGUID = '{employeeMinusAccountGuid}') " +
               //مدفوعات تحت الحساب موظفين
               " UNION ALL" +
               " SELECT 22 AS TransactionType , IsPayment, [Type]  AS ExternalTransactionType, CurrencyGUID AS CurrencyGUID, [Guid] AS TransactionGUID, CurrencyValue AS CurrencyVal, Amount* -1  AS AmountValue, Amount* CurrencyValue* -1  AS sumAmount FROM ExternalOperation " +
               $"WHERE ShiftGuid = '{shiftGuid}' AND GenerateState = 1 AND[Type] = 0 ";

            // Table creation, filling, reading and mapping all sit inside the try block, so any
            // SQL or mapping failure returns null rather than an empty list; callers must check
            // for null.
            try
            {
                // Column order here must match the SELECT lists of the query, because the INSERT
                // below names no target columns.
                await AsyncConnection.ExecuteAsync(
               " CREATE TABLE IF NOT EXISTS ShiftInfoTemp  (TransactionType INT, IsPayment BIT, ExternalTransactionType INT,  CurrencyGUID[UNIQUEIDENTIFIER], TransactionGUID[UNIQUEIDENTIFIER], CurrencyVal FLOAT, AmountValue FLOAT, sumAmount FLOAT )");
                // The table persists across calls, so clearing it first keeps rows from an earlier
                // digest out of this one.
                await AsyncConnection.ExecuteAsync("DELETE FROM  ShiftInfoTemp ");
                // The whole UNION ALL result is inserted in a single statement, so the table holds
                // exactly this shift's rows before it is read.
                await AsyncConnection.ExecuteAsync($"INSERT INTO ShiftInfoTemp  {query} ");
                string finalResult = $" SELECT * FROM ShiftInfoTemp";

                // All inserted rows are read back into TempResult with no filter or ordering, so
                // the digest has one entry per inserted row.
                var tempResultList = await AsyncConnection.QueryAsync<TempResult>(finalResult);

                // Rows are not grouped: each becomes one entry and rescans the whole list, so
                // totals repeat across entries of the same type. TransactionsCount counts rows
                // sharing the TransactionGUID across all types. For the bank card type, sums are
                // limited to rows with the same TransactionGUID; for other types they cover the
                // whole type, and AmountValue also matches CurrencyGUID. Example: two type 1 rows
                // with sumAmount 10 and 20 each get 30.
                var finalResultList =
                    tempResultList.Select(i => new ShiftDiegstGroupTemp
                    {
                        TransactionType = i.TransactionType,
                        IsPayment = i.IsPayment,
                        ExternalTransactionType = i.ExternalTransactionType,
                        TransactionGUID = i.TransactionGUID,
                        TransactionsCount = tempResultList.Where(g => g.TransactionGUID == i.TransactionGUID).Count(),
                        SumTransactionTotal = i.TransactionType == ShiftDigestTransactionType.BankCard ?  //Bank Cards
                        tempResultList.Where(g => g.TransactionType == i.TransactionType && g.TransactionGUID == i.TransactionGUID)
                        .Sum(t => t.sumAmount) : tempResultList.Where(g => g.TransactionType == i.TransactionType).Sum(t => t.sumAmount),
                        CurrencyGUID = i.CurrencyGUID,
                        AmountValue = i.TransactionType == ShiftDigestTransactionType.BankCard ?  //Bank Cards
                        tempResultList.Where(g => g.TransactionType == i.TransactionType && g.CurrencyGUID == i.CurrencyGUID
                    && g.TransactionGUID == i.TransactionGUID).Sum(t => t.AmountValue) : tempResultList.Where(g => g.TransactionType == i.TransactionType && g.CurrencyGUID == i.CurrencyGUID).Sum(t => t.AmountValue)
                    }).ToList();

                // Entries keep the row order returned by SELECT *, which has no ORDER BY.
                return finalResultList;

            }
            catch (System.Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the individual transactions of the current shift, one row per payment line,
        /// coupon line or external operation, tagged with the same TransactionType numbers as the
        /// digest and sorted by Number.
        /// </summary>
        public async Task<List<ShiftDiegstDetailItem>> GetShiftDigestDetaislInfo()
        {
            Guid shiftGuid = _inMemoryDataRepository.CurrentShift.GUID;


            PosCard posCard = InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard;

            Guid floatCashAccGuid = posCard.ContinuesCashGUID;
            Guid posGuid = posCard.Guid;
            Guid defaultCurrency = _inMemoryDataRepository.DefaultCurrencyItem.CurGUID;
            // As in the digest, both nullable account GUIDs are dereferenced outside the try
            // block, so a missing one throws to the caller.
            Guid employeeExtraAccountGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.ExtraAccountGUID.Value;
            Guid employeeMinusAccountGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser.MinusAccountGUID.Value;

            // Each branch yields fourteen aliased columns. Amount is the whole ticket Net and
            // PartialAmount is the share of that payment line, so a ticket paid in two currencies
            // appears twice with the same Amount. External rows use Date for both dates and have
            // no customer. Coupon branches join POSSDReturnCoupon and use date() for
            // CouponExpireDate: ExpiryDays 0 gives NULL, and ExpiryDays 30 gives TransactionDate
            // plus 30 days. Non-coupon rows carry NULL and an empty code.
            string query =
                " SELECT 1 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, CustomerGuid AS CustomerGuid, value AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyVal CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
               $" FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID WHERE  ShiftGuid = '{shiftGuid}' " +
               " AND PT.Type = 0 AND PT.State = 0  UNION ALL " +

               " SELECT 1 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment,  Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, CustomerGuid AS CustomerGuid, value AS PartialAmount, " +
               $"'{defaultCurrency}' CurrencyGUID, 1 CurrencyValue , null AS CouponExpireDate, '' CouponCode " +
               $" FROM Ticket PT INNER JOIN BankCardPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 UNION ALL" +

               " SELECT 1 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment,  Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount AS PartialAmount, " +
               $" '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 UNION ALL" +

               " SELECT 2 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment,  Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net * -1 AS Amount, CustomerGuid AS CustomerGuid, value * -1 AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyVal CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
               " FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE PT.ShiftGuid = '{shiftGuid}'" +
               " AND PT.Type = 2 AND PT.State = 0 AND RelationType <> 2 AND RelationType <> 1 UNION ALL" +

               $" SELECT 2 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment,  Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net * -1 AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue , null AS CouponExpireDate, '' CouponCode " +
               " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND RelationType <> 2 AND RelationType <> 1 UNION ALL" +

               $" SELECT 2 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment,  Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net * -1 AS Amount, PT.CustomerGuid AS CustomerGuid, Net * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue , null AS CouponExpireDate, '' CouponCode " +
               " FROM Ticket PT " +
               $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND (RelationType = 2 OR RelationType = 1) " +
             "UNION ALL " +

             // قسائم الفواتير 
             $" SELECT 6 TransactionType, PT.Guid TransactionGuid, 0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, CustomerGuid AS CustomerGuid, LaterValue * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID" +
             $" WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND LaterValue <> 0 AND PayType = 2 AND PT.State = 0 " +
             " UNION ALL " +

             // قسائم المرتجع
             $" SELECT 7 TransactionType, PT.Guid TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, CustomerGuid AS CustomerGuid, LaterValue * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM Ticket PT INNER JOIN CurrencyPaymentMethod PC ON PT.Guid = PC.TicketGUID " +
             $" WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND LaterValue <> 0 AND PayType = 2 AND PT.State = 0 " +
             " UNION ALL " +

             // بيوع محلية
             $" SELECT 8 TransactionType, PB.BankCardGUID TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, CustomerGuid AS CustomerGuid, Value * -1 AS PartialAmount, " +
             $" '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             $" FROM Ticket PT INNER JOIN BankCardPaymentMethod PB ON PT.Guid = PB.TicketGUID " +
             $" WHERE PT.ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 " +
             "UNION ALL" +

             //قسائم فواتير 
             $" SELECT 9 TransactionType, PT.GUID TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount AS PartialAmount, " +
             $"'{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, CASE R.ExpiryDays WHEN 0 THEN NULL ELSE date(R.TransactionDate,'+'||R.ExpiryDays||' day') END AS CouponExpireDate, R.Code CouponCode " +
             " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID  INNER JOIN POSSDReturnCoupon R ON PC.ReturnCouponGUID = R.GUID" +
             $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND PC.Type = 0 AND PC.IsReceipt = 0 " +
             "UNION ALL" +
             //قسائم فواتير المرتجع (صادرة)
             $" SELECT 10 TransactionType, PT.GUID TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, CASE R.ExpiryDays WHEN 0 THEN NULL ELSE date(R.TransactionDate,'+'||R.ExpiryDays||' day') END AS CouponExpireDate, R.Code CouponCode " +
            " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID  INNER JOIN POSSDReturnCoupon R ON PC.ReturnCouponGUID = R.GUID" +
             $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 2 AND PT.State = 0 AND PC.Type = 1 AND PC.IsReceipt = 0 " +
             "UNION ALL" +
             // قسائم فواتير البيع واردة
             $" SELECT 11 TransactionType, PT.GUID TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, CASE R.ExpiryDays WHEN 0 THEN NULL ELSE date(R.TransactionDate,'+'||R.ExpiryDays||' day') END AS CouponExpireDate, R.Code CouponCode " +
             " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID  INNER JOIN POSSDReturnCoupon R ON PC.ReturnCouponGUID = R.GUID" +
             $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 AND PC.Type = 0 AND PC.IsReceipt = 1 " +
             "UNION ALL" +
             // قسائم سابقة لفواتير المرتجع
             $" SELECT 13 TransactionType, PT.GUID TransactionGuid,0 ExternalTransactionType, 0 IsPayment, Number AS Number, OpenDate AS OpenDate, PaymentDate AS CloseDate, Net AS Amount, PT.CustomerGuid AS CustomerGuid, PC.Amount * -1 AS PartialAmount, '{defaultCurrency}' CurrencyGUID, 1 CurrencyValue, CASE R.ExpiryDays WHEN 0 THEN NULL ELSE date(R.TransactionDate,'+'||R.ExpiryDays||' day') END AS CouponExpireDate, R.Code CouponCode " +
             " FROM Ticket PT INNER JOIN POSSDTicketReturnCoupon PC ON PT.Guid = PC.TicketGUID  INNER JOIN POSSDReturnCoupon R ON PC.ReturnCouponGUID = R.GUID" +
             $" WHERE ShiftGuid = '{shiftGuid}' AND PT.Type = 0 AND PT.State = 0 AND PC.Type = 1 AND PC.IsReceipt = 1 " +
             "UNION ALL" +
             " SELECT 17 TransactionType, Guid TransactionGuid,type ExternalTransactionType, IsPayment IsPayment, Number AS Number, Date AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid, Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             $" FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}' " +
             " AND State = 0 AND IsPayment = 1 AND Type<> 3 AND Type <> 6 AND type <> 0 " +
             "UNION ALL" +
             " SELECT 18 TransactionType,Guid TransactionGuid,type ExternalTransactionType, IsPayment IsPayment, Number AS Number, Date AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid, Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             $" FROM ExternalOperation WHERE ShiftGuid = '{shiftGuid}' " +
             " AND State = 0 AND IsPayment = 0 AND Type<> 3 AND Type <> 6  AND Type <> 0 " +
               "UNION ALL" +
             " SELECT 19 TransactionType,Guid TransactionGuid,type ExternalTransactionType, IsPayment IsPayment, Number AS Number, Date AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid, Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM ExternalOperation " +
             $" WHERE ShiftGuid = '{shiftGuid}' AND State = 0 AND IsPayment = 1 AND Type = 3 " +
             "UNION ALL" +

             " SELECT 21 TransactionType,Guid TransactionGuid,type ExternalTransactionType, IsPayment IsPayment, Number AS Number, [Date] AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid, Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM ExternalOperation " +
             $" WHERE ShiftGuid = '{shiftGuid}' AND State = 0 AND IsPayment = 0 AND Type = 3 " +
             "UNION ALL" +

             " SELECT 16 TransactionType,Guid TransactionGuid,type ExternalTransactionType, IsPayment IsPayment,Number AS Number, [Date] AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid , Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM ExternalOperation " +
             $" WHERE ShiftGuid = '{shiftGuid}'  AND GenerateState = 0 " +
             "UNION ALL" +

             " SELECT 20 TransactionType,Guid TransactionGuid,type ExternalTransactionType,IsPayment IsPayment, Number AS Number, [Date] AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid, Amount AS PartialAmount, CurrencyGUID CurrencyGUID, CurrencyValue CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM ExternalOperation" +
             $" WHERE ShiftGuid = '{shiftGuid}' " +
             $"AND GenerateState = 1 AND Type = 6 " +
             $"AND( CreditAccountGUID = '{employeeExtraAccountGuid}' OR DebitAccountGUID = '{employeeMinusAccountGuid}') " +
             "UNION ALL" +
             " SELECT 22 TransactionType,Guid TransactionGuid, type ExternalTransactionType, IsPayment IsPayment, Number AS Number, [Date] AS OpenDate, [Date] AS CloseDate, Amount AS Amount, null CustomerGuid , Amount AS PartialAmount, CurrencyGUID, CurrencyValue, null AS CouponExpireDate, '' CouponCode " +
             " FROM ExternalOperation " +
             $" WHERE ShiftGuid = '{shiftGuid}' AND GenerateState = 1 AND [Type] = 0 " +
             "   ORDER BY Number";

            // Any query or mapping failure returns null instead of a list.
            try
            {

                // ORDER BY Number applies to the whole UNION ALL, so tickets and external
                // operations interleave by number, and the payment lines of one ticket share the
                // same Number.
                return await AsyncConnection.QueryAsync<ShiftDiegstDetailItem>(query);


            }
            catch (System.Exception)
            {
                return null;

            }

        }
    }
}
