/*
 * Stores point-of-sale tickets and their child rows (items, serial numbers, currency and bank-card
 * payments, return-coupon entries, customer discounts, order info) in the local SQLite database,
 * and loads them back as filled object graphs through the Connection and AsyncConnection inherited
 * from SqlLiteDataService<TicketModel>. The assembly attribute registers the class with
 * Xamarin.Forms DependencyService. Many reads and bulk operations are scoped to
 * InMemoryDataRepository's CurrentShift, so they need a current shift. SaveTicket numbers a ticket
 * and calls AddOrUpdateTicket, which sends unsaved tickets to HandleNewTicket and otherwise
 * updates the row and reconciles children by GUID. GetShiftTickets sets IsCameFromOpenTickets,
 * which SaveTicket reads and AddOrUpdateTicket clears.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Helper;
using PosSmartDevices.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static PosSmartDevices.Data.SqlLiteDataRepository;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteTicketService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// Ticket-specific service built on SqlLiteDataService&lt;TicketModel&gt;. It uses the
    /// inherited Connection for synchronous statements and transactions and AsyncConnection for
    /// awaited queries. It also calls sibling services such as BankCardsService, TicketsService,
    /// CustomersService, ReturnCouponsService, MaterialsService and SNCheckDuplicateService to fill
    /// the related parts of a ticket.
    /// </summary>
    public class SqlLiteTicketService : PosSmartDevices.Data.SqlLiteDataService<TicketModel>
    {
        /// <summary>
        /// Save the ticket that it's saved for the first time in current shift, in the shift if it's a new ticket
        /// then save it in ticket types 
        /// </summary>
        /// <param name="ticket">the ticket we save</param>
        /// <returns></returns>
        public async Task<bool> SaveTicket(TicketModel ticket)
        {
            // A zero Number marks an unnumbered ticket, which gets the next number for its type in
            // the current shift before it is saved. Example: if the highest counted number for
            // that type is 14, the ticket becomes 15. HandleNewTicket repeats this check, so a new
            // ticket left at 0 by a failed lookup is numbered again there.
            if (ticket.Number == 0)
                ticket.Number = await this.GetNextNewTicketNumber(ticket.Type);

            // The flag is captured before AddOrUpdateTicket because the update path resets
            // IsCameFromOpenTickets to false. Read afterwards, it would always be false for
            // existing tickets, and mix-mode info would also be written for reopened tickets.
            var IsComeFromOpenTickets = ticket.IsCameFromOpenTickets;
            var result = await AddOrUpdateTicket(ticket);
            // Mix-mode info is recorded only after a successful save, only when the current POS
            // card is in mix mode, and only for tickets that were not loaded from the open-tickets
            // list.
            if (result && InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsMixMode && !IsComeFromOpenTickets)
            {
                SqlLiteMixModeService MixModeService = Xamarin.Forms.DependencyService.Get<SqlLiteMixModeService>();
                await MixModeService.AddOrUpdateMixModeInfo(ticket);
            }
            return result;
        }

        public async Task<bool> DeleteIfExistAsOpenedTicketAsync(Guid ticketGuid)
        {
            // Only a ticket in Opened state qualifies. A ticket with the same Guid in any other
            // state is left alone.
            var ticket = await AsyncConnection.Table<TicketModel>().Where(t => t.Guid == ticketGuid
                                       && t.State == (int)TicketState.Opened).FirstOrDefaultAsync();
            // Having nothing to delete counts as success, so callers can use this method without
            // checking first.
            if (ticket == null)
                return true;
            return await this.DeleteTicketTicketModel(ticketGuid);
        }

        /// <summary>
        /// Deletes the ticket with its items, payment methods and return coupons within a transaction
        /// </summary>
        /// <param name="ticketGuid">The ticket guid  to be removed from the database</param>
        /// <returns>Successful deletion of ticketItem and ticket model or not</returns>
        public async Task<bool> DeleteTicketTicketModel(Guid ticketGuid)
        {
            try
            {
                // All five deletes share one transaction, so a failure part-way leaves the ticket
                // and its children as they were.
                Connection.BeginTransaction();
                // Child rows are found through a join on the Ticket row, so they must be deleted
                // before the Ticket row itself. If the ticket were deleted first, these subqueries
                // would match nothing and the children would stay behind.
                var deleteTicketItemQuery = string.Format("DELETE FROM TicketItem WHERE Guid IN (SELECT TI.Guid FROM Ticket T INNER JOIN TicketItem TI ON T.Guid = TI.TicketGuid WHERE T.Guid ='{0}')",ticketGuid);
                Connection.Execute(deleteTicketItemQuery);

                var deleteCurrencyPaymentMethodQuery = string.Format("DELETE FROM CurrencyPaymentMethod WHERE Guid IN (SELECT PM.Guid FROM Ticket T INNER JOIN CurrencyPaymentMethod PM ON T.Guid = PM.TicketGUID WHERE T.Guid ='{0}')",ticketGuid);
                Connection.Execute(deleteCurrencyPaymentMethodQuery);

                var deleteBankCardPaymentMethodQuery = string.Format("DELETE FROM BankCardPaymentMethod WHERE Guid IN (SELECT PM.Guid FROM Ticket T INNER JOIN BankCardPaymentMethod PM ON T.Guid = PM.TicketGUID WHERE T.Guid ='{0}')", ticketGuid);
                Connection.Execute(deleteBankCardPaymentMethodQuery);

                var deleteTicketReturnCouponQuery = string.Format("DELETE FROM POSSDTicketReturnCoupon WHERE Guid IN (SELECT RC.Guid FROM Ticket T INNER JOIN POSSDTicketReturnCoupon RC ON T.Guid = RC.TicketGUID WHERE T.Guid ='{0}')", ticketGuid);
                Connection.Execute(deleteTicketReturnCouponQuery);

                // The parent row goes last, after every child query has used it for its join.
                var deleteTicketQuery = string.Format("DELETE FROM Ticket  WHERE Guid ='{0}'", ticketGuid);
                Connection.Execute(deleteTicketQuery);
                Connection.Commit();
            }
            catch(Exception ex)
            {
                // Rollback undoes whichever deletes already ran. The exception itself is dropped,
                // and only false reaches the caller.
                Connection.Rollback();
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Order numbers are global across the POSSDTicketOrderInfo table, not per shift. The next
        /// number is the highest stored Number plus one, or 1 when the table is empty. Example:
        /// stored numbers 3 and 7 give 8.
        /// </summary>
        internal int GetNextNewOrderNumber()
        {
            if (!Connection.Table<PosSmartDevices.Models.POSSDTicketOrderInfo>().Any())
                return 1;
            return (Connection.Table<PosSmartDevices.Models.POSSDTicketOrderInfo>().Max(o => o.Number) + 1);
        }

        /// <summary>
        /// Check If there any ticket in the current shift because we can't remove the shift if there are any
        /// ticket in it (Even if it's a new , Opened , Closed) ,
        /// </summary>
        /// <returns></returns>
        public async Task<bool> AnyTicket()
        {
            // With no current shift there can be no shift tickets, so the method answers false
            // instead of reading the GUID of a null shift.
            var tempShift = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift;
            if (tempShift == null)
                return false;

            var shiftGuid = tempShift.GUID;
            // Tickets in any state match, and the first row found for the shift is enough to
            // answer true.
            var ticket = await AsyncConnection.Table<TicketModel>().Where(t => t.ShiftGUID == shiftGuid).FirstOrDefaultAsync();
            return ticket != null ? true : false;
        }

        /// <summary>
        /// Returns the current shift's tickets that have OrderType None and are still
        /// NotTransferred, minus those in the given states. Each comes back with its items, serial
        /// numbers, payments, return-coupon entries and customer discount attached.
        /// CurrentShift.GUID is read without a null check, so a current shift is required. Unlike
        /// GetShiftTickets, items are not ordered and materials are not attached.
        /// </summary>
        public async Task<List<TicketModel>> GetAllUnTransfaredTicketsExcept(params TicketState[] ticketStateList)
        {
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            // The state exclusions from ConvertTicketStateConditionToSQLString are appended last.
            // They begin with AND, so they depend on the WHERE clause built here. Passing no
            // states adds no state filter.
            var tickets = await AsyncConnection.QueryAsync<TicketModel>("SELECT * FROM Ticket " +
                                           string.Format("WHERE ShiftGuid ='{0}' ", shiftGuid) +
                                           string.Format(" AND OrderType = {0} ", (int)OrderType.None) +
                                           string.Format(" AND TransferState = {0} ", (int)TransferTicketState.NotTransferred) +
                                           ConvertTicketStateConditionToSQLString(ticketStateList));

            // Children are fetched with separate queries for each ticket and each child kind, so
            // the number of queries grows with the ticket count.
            foreach (var ticket in tickets)
            {
                //ticket items
                var tempList = await AsyncConnection.QueryAsync<TicketItemModel>(string.Format("SELECT * FROM TicketItem WHERE TicketGuid ='{0}'", ticket.Guid));
                ticket.TicketItems = tempList.ToObservableCollection();

                //currency payment method
                var currencyTempList = BankCardsService.GetCurrencyPaymentMethodListByTicket(ticket.Guid);
                ticket.CurrencyPaymentMethods = currencyTempList.ToObservableCollection();
                //payment method
                var paymentTempList = BankCardsService.GetBankPaymentMethodListByTicket(ticket.Guid);
                ticket.BankCardPaymentMethods = paymentTempList.ToObservableCollection();
                //return coupons
                var returnCouponTempList = await AsyncConnection.Table<POSSDTicketReturnCoupon>().Where(tr => tr.TicketGUID == ticket.Guid).ToListAsync();
                ticket.ReturnCouponPaymentMethods = returnCouponTempList.ToObservableCollection();
                // The customer discount is loaded for every ticket here, whether or not it has a
                // customer.
                ticket.CustomerDiscount = TicketsService.GetTicketCustomerDiscountByTicketGuid(ticket.Guid);
                foreach (var ticketItem in ticket.TicketItems)
                {
                    // Serial numbers are looked up for each item after the item collection has
                    // been assigned to the ticket.
                    ticketItem.SerialNumbers = SNCheckDuplicateService.GetSerialNumbersByTicketItem(ticketItem.Guid);
                }
            }
            return tickets;
        }

        /// <summary>
        /// Builds one " AND State != n " clause per excluded state, in the order given. Example:
        /// states whose values are 2 and 5 give " AND State != 2  AND State != 5 ". An empty array
        /// yields an empty string, so callers can append the result unconditionally, and a
        /// duplicate state just repeats its clause. The output always starts with AND and must
        /// follow an existing condition.
        /// </summary>
        private string ConvertTicketStateConditionToSQLString(params TicketState[] ticketStateList)
        {
            var result = string.Empty;
            if (ticketStateList.Count() > 0)
            {
                result = string.Format(" AND State != {0} ", (int)ticketStateList[0]);
                for (int i = 1; i < ticketStateList.Count(); i++)
                {
                    result += string.Format(" AND State != {0} ", (int)ticketStateList[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Wipes every row of the ticket, item, currency payment, bank-card payment, return-coupon
        /// entry and customer discount tables in one transaction, with no shift or state filter. A
        /// failure rolls everything back and returns false.
        /// </summary>
        public async Task<bool> DeleteAllTickets()
        {
            try
            {
                Connection.BeginTransaction();
                Connection.DeleteAll<TicketModel>();
                Connection.DeleteAll<TicketItemModel>();
                Connection.DeleteAll<CurrencyPaymentMethodModel>();
                Connection.DeleteAll<BankCardPaymentMethodModel>();
                Connection.DeleteAll<POSSDTicketReturnCoupon>();
                Connection.DeleteAll<TicketCustomerDiscount>();
                Connection.Commit();
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                return await Task.FromResult(false);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Deletes the current shift's tickets and their items in one transaction, except tickets
        /// in the given states. Only TicketItem and Ticket rows are deleted. The return value is an
        /// error message: an empty string means success, and otherwise it holds the exception
        /// message after the rollback.
        /// </summary>
        public string DeleteAllTicketsExcept(params TicketState[] ticketStateList)
        {
            string result = string.Empty;
            try
            {
                var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
                Connection.BeginTransaction();

                //ticket items

                string delteTicketItmesQuery = string.Format("DELETE FROM TicketItem WHERE Guid IN (SELECT TI.Guid FROM Ticket T INNER JOIN TicketItem TI ON T.Guid = TI.TicketGuid WHERE T.ShiftGuid ='{0}' ", shiftGuid) + ConvertTicketStateConditionToSQLString(ticketStateList) + ")";
                Connection.Execute(delteTicketItmesQuery);

                //ticket
                var deleteTicketsQuery = string.Format("DELETE FROM Ticket WHERE ShiftGuid ='{0}'", shiftGuid) +
                                           ConvertTicketStateConditionToSQLString(ticketStateList);
                Connection.Execute(deleteTicketsQuery);

                Connection.Commit();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                Connection.Rollback();
            }

            return result;
        }

        /// <summary>
        /// Remove the list of tickets that transfared to cloud from local db and update the rest of tickets transfare state
        /// </summary>
        /// <param name="successFullyTransferredTickets"></param>
        /// <returns></returns>
        public async Task<bool> UpdateTransfaredTicketState(List<TicketModel> successFullyTransferredTickets)
        {
            // A null or empty list means there is nothing to do and is reported as success.
            if (successFullyTransferredTickets == null || !successFullyTransferredTickets.Any())
                return true;

            foreach (var ticket in successFullyTransferredTickets)
            {
                // Tickets are marked in memory first and then written in one UpdateAllAsync call.
                // The method returns true only if every ticket's row was updated. Example: 5
                // tickets with 4 rows updated gives false, while all 5 in-memory objects stay
                // marked Transferred.
                ticket.TransferState = (int)TransferTicketState.Transferred;
            }
            return await AsyncConnection.UpdateAllAsync(successFullyTransferredTickets) == successFullyTransferredTickets.Count();
        }

        /// <summary>
        /// Select all the shift tickets for the current shift with the given state
        /// </summary>
        /// <param name="ticketState">The state filter of the tickets</param>
        /// <returns>list of tickets filtered by the state</returns>
        public async Task<List<TicketModel>> GetShiftTickets(TicketState ticketState = TicketState.Opened)
        {
            // The state defaults to Opened, which gives the open-tickets list. CurrentShift is
            // read directly, so a current shift must exist.
            Guid shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var IsRtl = Configuration.IsRtl();
            var tickets = await AsyncConnection.Table<TicketModel>().Where(t => t.ShiftGUID == shiftGuid
                                                                                && t.State == (int)ticketState).ToListAsync();

            foreach (var ticket in tickets)
            {
                //ticket items
                var tempList = await AsyncConnection.QueryAsync<TicketItemModel>(string.Format("SELECT * FROM TicketItem WHERE TicketGuid ='{0}' ORDER BY Number", ticket.Guid));
                ticket.TicketItems = tempList.ToObservableCollection();

                foreach (var ticketItem in ticket.TicketItems)
                {
                     ticketItem.SerialNumbers = SNCheckDuplicateService.GetSerialNumbersByTicketItem(ticketItem.Guid);
                }


                //currency payment method
                var currencyTempList = BankCardsService.GetCurrencyPaymentMethodListByTicket(ticket.Guid);
                ticket.CurrencyPaymentMethods = currencyTempList.ToObservableCollection();
                //payment method
                var paymentTempList = BankCardsService.GetBankPaymentMethodListByTicket(ticket.Guid);
                ticket.BankCardPaymentMethods = paymentTempList.ToObservableCollection();
                // Return-coupon entries are linked to the coupon records they reference. The first
                // entry of type Coupon fills ReturnCoupon and the first of type Card fills
                // ReturnCard, so further entries of the same type are not resolved.
                var returnCouponTempList = GetReturnCouponByTicketGuid(ticket.Guid);
                ticket.ReturnCouponPaymentMethods = returnCouponTempList.ToObservableCollection();
                if (ticket.ReturnCouponPaymentMethods != null)
                {
                    POSSDTicketReturnCoupon returnCouponPaymentMethod = ticket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Coupon);
                    if (returnCouponPaymentMethod != null)
                        ticket.ReturnCoupon = ReturnCouponsService.GetReturnCoupon(returnCouponPaymentMethod.ReturnCouponGUID, CouponType.Coupon);
                    POSSDTicketReturnCoupon returnCardPaymentMethod = ticket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Card);
                    if (returnCardPaymentMethod != null)
                        ticket.ReturnCard = ReturnCouponsService.GetReturnCoupon(returnCardPaymentMethod.ReturnCouponGUID, CouponType.Card);
                }

                // Tickets without a CustomerGUID value stop here. They get no customer name, no
                // coupon or card customer names, no order info and no customer discount.
                if (!ticket.CustomerGUID.HasValue)
                    continue;

                ticket.CustomerName = CustomersService.GetCustomerName(ticket.CustomerGUID);
                if (ticket.ReturnCoupon != null)
                {
                    ticket.ReturnCoupon.CustomerName = CustomersService.GetCustomerName(ticket.ReturnCoupon.CustomerGUID);
                }

                if (ticket.ReturnCard != null)
                {
                    ticket.ReturnCard.CustomerName = CustomersService.GetCustomerName(ticket.ReturnCard.CustomerGUID);
                }
                // Order info is loaded only for sales tickets that carry an order type, and only
                // when a row exists. Other tickets keep their current OrderInfo.
                if (ticket.Type == (int)TicketType.Sales && ticket.OrderType != (int)OrderType.None)
                {
                    POSSDTicketOrderInfo orderInfo = this.GetOrderInfoByTicketGuid(ticket.Guid);
                    if (orderInfo != null)
                        ticket.OrderInfo = orderInfo;
                }

                ticket.CustomerDiscount = TicketsService.GetTicketCustomerDiscountByTicketGuid(ticket.Guid);
            }

            // The second pass covers every loaded ticket, including those that skipped the
            // customer steps above.
            foreach (var ticket in tickets)
            {
                // Marks the ticket as reopened from the open list. SaveTicket reads this flag to
                // skip mix-mode info, and AddOrUpdateTicket clears it when the ticket is saved
                // again.
                ticket.IsCameFromOpenTickets = true;

                if (ticket.TicketItems != null && ticket.TicketItems.Count > 0)
                {
                    // Materials for all items of a ticket are fetched in one call and then matched
                    // to the items in memory by MatGUID.
                    List<Guid?> matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                    IList<Material> matList = getMaterials(matGuidList);

                    foreach (var ticketItem in ticket.TicketItems)
                    {
                        Material material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);
                        if (material != null)
                        {
                            ticketItem.Material = material;
                            // The stored item TaxRatio is copied onto the material, so the ticket
                            // keeps the ratio it was saved with rather than the material's present
                            // ratio. Items sharing a MatGUID get the same Material instance, which
                            // ends up holding the last such item's ratio.
                            ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                        }
                        else
                        {
                            // An item whose material does not resolve gets an empty Material, so
                            // item.Material is never null after this pass. The ticket is flagged
                            // with IsHasItemWithUnKnownMaterial.
                            ticketItem.Material = new Material();
                            ticket.IsHasItemWithUnKnownMaterial = true;
                            ticketItem.Material.BackgroundImage = null;
                        }
                    }

                }
            }
            return tickets;
        }

        /// <summary>
        /// Remove tickets with new status and add the tricket with 'New' status back to 'Open' if the mode is online mode.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteNewTickets()
        {
            // Returns true when there are no New tickets or all were processed. Any exception ends
            // the loop and returns false, and tickets handled before it stay changed.
            bool processStatus = true;
            try
            {
                // Unlike the shift-scoped reads, this query takes New tickets from every shift.
                var tickets = await AsyncConnection.Table<TicketModel>().Where(t => t.State == (int)TicketState.New).ToListAsync();
                if (tickets == null || tickets.Count == 0)
                    return processStatus;

                foreach (var ticket in tickets)
                {
                    // A New ticket that was previously Opened, in online mode, is first set back
                    // to Opened and its STATE attribute is written through TicketsService.
                    // MarkTicketAsDeleted is then called on it, as on every other ticket in the
                    // list.
                    if (ticket.PreviousState == (int)TicketState.Opened && InMemoryDataRepository.GetInMemoryDataRepository().CurrentPosCard.IsOnlineMode)
                    {
                        ticket.State = (int)TicketState.Opened;
                        var result = await DataRepository.TicketsService.SetTicketAttributeValue(ticket.Guid, "STATE", ticket.State.ToString());
                    }
                    ticket.MarkTicketAsDeleted();
                }
            }
            catch (Exception)
            {
                processStatus = false;
            }
            return processStatus;
        }

        public TicketModel GetTicketByTicketGuid(Guid? ticketGUID)
        {
            // A null or empty GUID returns null without querying. The other ticket-GUID lookups
            // below follow the same rule.
            if (ticketGUID.IsNullOrEmpty())
                return null;

            TicketModel result = null;
            List<TicketModel> results = null;
            string sql = null;
            string t = string.Empty;
            string c = string.Empty;
            try
            {
                t = string.Format(" t.Guid = '{0}' ", ticketGUID.Value);
                sql = string.Format("select * from  Ticket as  t where {0} ",
                    t.ToString());

                // When several rows match, only the first is returned; when none match, the result
                // is null.
                results = Connection.Query<TicketModel>(sql).ToList();
                if (results != null && results.Count > 0)
                    result = results[0];

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns the ticket's items in database order. The result is an empty list when the
        /// ticket has no items, and null only for a null or empty GUID, so callers must handle both
        /// cases.
        /// </summary>
        public List<TicketItemModel> GetTicketItemsByTicketGuid(Guid? ticketGUID)
        {
            if (ticketGUID.IsNullOrEmpty())
                return null;

            List<TicketItemModel> results = null;
            string sql = null;
            string t = string.Empty;
            string c = string.Empty;
            try
            {
                t = string.Format(" ti.TicketGUID = '{0}' ", ticketGUID.Value);
                sql = string.Format("select * from  TicketItem as ti where {0} ",
                    t.ToString());

                results = Connection.Query<TicketItemModel>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return results;
        }

        /// <summary>
        /// Returns every ticket of the shift, or only those in the given state when
        /// includeStateFilter is true. The state defaults to New but is ignored unless the filter
        /// is on. A null or empty shift GUID gives null.
        /// </summary>
        public List<TicketModel> GetTicketListByShiftGuid(Guid? shifGuid, bool includeStateFilter = false, TicketState state = TicketState.New)
        {
            if (shifGuid.IsNullOrEmpty())
                return null;

            List<TicketModel> results = null;
            string sql = null;
            string t = string.Empty;
            string c = string.Empty;
            try
            {
                t = string.Format(" t.ShiftGUID = '{0}' ", shifGuid.Value);
                if (includeStateFilter)
                    t += string.Format(" and  t.State = '{0}' ", (int)state);

                sql = string.Format("select * from  Ticket as  t where {0} ",
                    t.ToString());

                results = Connection.Query<TicketModel>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return results;
        }

        /// <summary>
        /// Loads the current shift's New tickets with their children and materials. Tickets with no
        /// items that were not previously Opened are passed to MarkTicketAsDeleted and left out of
        /// the result. The result is an empty list, never null, when nothing qualifies.
        /// </summary>
        public List<TicketModel> GetNewTickets()
        {
            Guid shiftGuid = PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var IsRtl = Configuration.IsRtl();
            List<TicketModel> tickets = GetTicketListByShiftGuid(shiftGuid, true, TicketState.New);
            List<TicketModel> results = new List<TicketModel>();

            if (tickets == null || tickets.Count == 0)
                return results;

            foreach (var ticket in tickets)
            {
                //ticket items
                var tempList = GetTicketItemsByTicketGuid(ticket.Guid);
                // Example: a New ticket with no items and PreviousState Opened fails the second
                // test, so it is kept and loaded below. The same ticket with PreviousState New is
                // marked deleted and skipped.
                if ((tempList == null || tempList.Count == 0) && ticket.PreviousState != (int)TicketState.Opened)
                {
                    ticket.MarkTicketAsDeleted();
                    continue;
                }
                else
                {
                    //get ticke items
                    if (tempList != null || tempList.Count > 0)
                    {
                        ticket.TicketItems = tempList.ToObservableCollection();
                        foreach (var ticketItem in ticket.TicketItems)
                        {
                            // Serial numbers are assigned only when some exist; otherwise the item
                            // keeps whatever SerialNumbers it already had.
                            var serialNumbers = SNCheckDuplicateService.GetSerialNumbersByTicketItem(ticketItem.Guid);
                            if (serialNumbers != null && serialNumbers.Count > 0)
                                ticketItem.SerialNumbers = serialNumbers;
                        }
                    }
                    //get currencyPaymentMethods
                    var currencyPaymentMethods = BankCardsService.GetCurrencyPaymentMethodListByTicket(ticket.Guid);
                    ticket.CurrencyPaymentMethods = currencyPaymentMethods.ToObservableCollection();
                    //get paymentMethods
                    var paymentMethods = BankCardsService.GetBankPaymentMethodListByTicket(ticket.Guid);
                    ticket.BankCardPaymentMethods = paymentMethods.ToObservableCollection();

                    //get ticket return coupon
                    var returnCouponPaymentMethods = GetReturnCouponByTicketGuid(ticket.Guid);
                    ticket.ReturnCouponPaymentMethods = returnCouponPaymentMethods.ToObservableCollection();
                    if (ticket.ReturnCouponPaymentMethods != null)
                    {
                        POSSDTicketReturnCoupon returnCouponPaymentMethod = ticket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Coupon);
                        if (returnCouponPaymentMethod != null)
                            ticket.ReturnCoupon = ReturnCouponsService.GetReturnCoupon(returnCouponPaymentMethod.ReturnCouponGUID, CouponType.Coupon);
                        POSSDTicketReturnCoupon returnCardPaymentMethod = ticket.ReturnCouponPaymentMethods.FirstOrDefault(c => c.Type == (int)CouponType.Card);
                        if (returnCardPaymentMethod != null)
                                ticket.ReturnCard = ReturnCouponsService.GetReturnCoupon(returnCardPaymentMethod.ReturnCouponGUID, CouponType.Card);
                    }

                    //get customer name by customerGuid
                    if (ticket.CustomerGUID.HasValue && ticket.CustomerGUID != Guid.Empty)
                    {
                        ticket.CustomerName = CustomersService.GetCustomerName(ticket.CustomerGUID);
                        ticket.CustomerDiscount = TicketsService.GetTicketCustomerDiscountByTicketGuid(ticket.Guid);
                    }

                    if (ticket.ReturnCoupon != null)
                    {
                        ticket.ReturnCoupon.CustomerName = CustomersService.GetCustomerName(ticket.ReturnCoupon.CustomerGUID);
                    }

                    if (ticket.ReturnCard != null)
                    {
                        ticket.ReturnCard.CustomerName = CustomersService.GetCustomerName(ticket.ReturnCard.CustomerGUID);
                    }

                    //get Order Info for the order ticket.
                    if (ticket.Type == (int)TicketType.Sales && ticket.OrderType != (int)OrderType.None)
                    {
                        POSSDTicketOrderInfo orderInfo = this.GetOrderInfoByTicketGuid(ticket.Guid);
                        if (orderInfo != null)
                            ticket.OrderInfo = orderInfo;
                    }

                    // Only tickets that reach this point are returned. IsCameFromOpenTickets is
                    // not set here.
                    results.Add(ticket);
                }
            }

            // This is the same material pass as in GetShiftTickets: the stored TaxRatio overrides
            // the material's, and unresolved materials become empty Material objects with the
            // ticket flagged.
            foreach (var ticket in results)
            {
                if (ticket.TicketItems != null && ticket.TicketItems.Count > 0)
                {
                    List<Guid?> matGuidList = ticket.TicketItems.Select(model => model.MatGUID).ToList();
                    IList<Material> matList = getMaterials(matGuidList);

                    foreach (var ticketItem in ticket.TicketItems)
                    {
                        Material material = matList.FirstOrDefault(m => m.GUID == ticketItem.MatGUID);
                        if (material != null)
                        {
                            ticketItem.Material = material;
                            ticketItem.Material.TaxRatio = ticketItem.TaxRatio;
                        }
                        else
                        {
                            ticketItem.Material = new Material();
                            ticket.IsHasItemWithUnKnownMaterial = true;
                            ticketItem.Material.BackgroundImage = null;
                        }
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Lists the return-coupon and return-card entries linked to a ticket. The result is null
        /// for a null or empty GUID, otherwise a list that may be empty.
        /// </summary>
        public List<POSSDTicketReturnCoupon> GetReturnCouponByTicketGuid(Guid? ticketGUID)
        {
            if (ticketGUID.IsNullOrEmpty())
                return null;

            List<POSSDTicketReturnCoupon> results = null;
            string sql = null;
            string t = string.Empty;
            string c = string.Empty;
            try
            {
                t = string.Format(" trc.TicketGUID = '{0}' ", ticketGUID.Value);
                sql = string.Format("select trc.* from  POSSDTicketReturnCoupon as  trc where {0} ",
                    t.ToString());

                results = Connection.Query<POSSDTicketReturnCoupon>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return results;
        }

        /// <summary>
        /// Returns the first order-info row of the ticket, or null when there is none or the GUID
        /// is null or empty.
        /// </summary>
        public POSSDTicketOrderInfo GetOrderInfoByTicketGuid(Guid? ticketGUID)
        {
            if (ticketGUID.IsNullOrEmpty())
                return null;

            List<POSSDTicketOrderInfo> results = null;
            POSSDTicketOrderInfo result = null;
            string sql = null;
            string t = string.Empty;
            string c = string.Empty;
            try
            {
                t = string.Format(" o.TicketGUID = '{0}' ", ticketGUID.Value);
                sql = string.Format("select o.* from  POSSDTicketOrderInfo as  o where {0} ", t.ToString());

                results = Connection.Query<POSSDTicketOrderInfo>(sql).ToList();
                if (results != null && results.Count > 0)
                    result = results[0];

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns the first customer-discount row stored for the ticket, or null when none exists
        /// or the GUID is null or empty.
        /// </summary>
        public TicketCustomerDiscount GetTicketCustomerDiscountByTicketGuid(Guid? ticketGUID)
        {
            if (ticketGUID.IsNullOrEmpty())
                return null;

            TicketCustomerDiscount result = null;
            string sql = null;
            string t = string.Empty;
            try
            {
                t = string.Format(" TicketGUID = '{0}' ", ticketGUID.Value);
                sql = string.Format("select * from  TicketCustomerDiscount  where {0} ",t.ToString());
                result = Connection.Query<TicketCustomerDiscount>(sql).FirstOrDefault();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Gets the next new ticket number in the current shift for the given ticket type
        /// </summary>
        /// <param name="ticketType">the ticket type</param>
        /// <returns></returns>
        public async Task<int> GetNextNewTicketNumber(int ticketType)
        {
            // Numbers are counted per shift and per ticket type. The result is the highest Number
            // among the shift's tickets of that type that match StateCondition, plus one; tickets
            // outside the condition are not counted. Example: counted numbers 1, 2 and 5 give 6.
            Guid shiftGuid = PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            string StateCondition = "((OrderType = 0 AND State != -1 AND State != 4) OR State = 0)";
            int result = 0;

            try
            {
                string query = string.Format("SELECT Number FROM Ticket WHERE ShiftGuid='{0}' AND Type = '{1}' AND {2} ORDER BY Number DESC LIMIT 1", shiftGuid, ticketType, StateCondition);
                // With no matching ticket the scalar is 0, so the first ticket gets 1. If the
                // query throws, the increment is skipped and 0 is returned; a new ticket left at 0
                // is numbered again in HandleNewTicket.
                result = await AsyncConnection.ExecuteScalarAsync<int>(query);
                result += 1;
            }
            catch (Exception ex)
            {

            }
            return result;
        }

        /// <summary>
        /// Gets the number of the opened tickets
        /// </summary>
        /// <param name="includeNewState">Indicates if we don't want to include the tickets wich have new state then we just get tickets that have opened state</param>
        /// <returns></returns>
        public async Task<int> GetOpenedTicketsCount(bool includeNewState = false)
        {
            // Counts only tickets of the current shift. With includeNewState false, only Opened
            // tickets are counted.
            Guid shiftGuid = PosSmartDevices.Data.InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            string sqlCmd = string.Format("SELECT COUNT(*) FROM Ticket WHERE ShiftGuid='{0}' AND ", shiftGuid);
            if (includeNewState)
                sqlCmd += string.Format("(State ={0} || State ={1})", (int)TicketState.Opened, (int)TicketState.New);
            else
                sqlCmd += string.Format("(State ={0})", (int)TicketState.Opened);
            int result = await AsyncConnection.ExecuteScalarAsync<int>(sqlCmd);
            return result;
        }

        /// <summary>
        /// Cancels every Opened ticket of the current shift and stamps PaymentDate with the cancel
        /// time. The whole Ticket table is read and then filtered in memory. Only Ticket rows
        /// change here; their payment rows stay. Returns true when nothing was Opened or when every
        /// row was updated.
        /// </summary>
        public async Task<bool> CancelAllOpenedTicket()
        {
            Guid shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;

            var ticketsTable = await AsyncConnection.Table<TicketModel>().ToListAsync();
            var tickets = ticketsTable.Where(ticket => ticket.ShiftGUID == shiftGuid && ticket.State == (int)TicketState.Opened).ToList();

            if (tickets == null || !tickets.Any())
                return true;

            foreach (var ticket in tickets)
            {
                ticket.State = (int)TicketState.Canceled;
                ticket.PaymentDate = DateTime.Now;
            }

            return await AsyncConnection.UpdateAllAsync(tickets) == tickets.Count();
        }

        /// <summary>
        /// Creates or rewrites the coupon record behind a return-coupon entry, using the first
        /// entry of the requested kind. ticket.ReturnCouponPaymentMethods must therefore hold such
        /// an entry with a ReturnCouponGUID value, and the matching card or coupon settings must be
        /// loaded in InMemoryDataRepository. The record takes the entry's ReturnCouponGUID, type
        /// and amount, the ticket's Code and customer, and the settings' GUID and ExpiryDays. The
        /// GUID is returned so the caller can store it on the entry.
        /// </summary>
        private Guid InsertReturnCoupon(TicketModel ticket, bool isCard)
        {
            POSSDTicketReturnCoupon TicketReturnCoupon = ticket.ReturnCouponPaymentMethods.FirstOrDefault(c => (isCard ? c.Type == (int)CouponType.Card : c.Type == (int)CouponType.Coupon));
            StationReturnCouponSetting stationCoponSetting = isCard ? InMemoryDataRepository.GetInMemoryDataRepository().ReturnCardSettings :
                InMemoryDataRepository.GetInMemoryDataRepository().ReturnCouponSettings;
            POSSDReturnCoupon couponModel = new POSSDReturnCoupon();
            couponModel.GUID = TicketReturnCoupon.ReturnCouponGUID.Value;
            couponModel.CustomerGUID = ticket.CustomerGUID;
            couponModel.TransactionDate = DateTime.Now;
            couponModel.Code = ticket.Code;
            couponModel.Type = TicketReturnCoupon.Type;
            couponModel.Amount = TicketReturnCoupon.Amount;
            couponModel.ReturnSettingsGUID = stationCoponSetting.GUID;
            couponModel.ExpiryDays = stationCoponSetting.ExpiryDays;
            // InsertOrReplace overwrites an existing row with the same primary key instead of
            // failing, so saving a paid ticket again rewrites the record.
            int result = Connection.InsertOrReplace(couponModel);

            return couponModel.GUID;
        }

        /// <summary>
        /// Add or update the values of the ticket if it exists, and if not add all the object graph 
        /// with the value such as ticket items ..
        /// </summary>
        /// <param name="ticket">The ticket Object</param>
        /// <returns></returns>
        private async Task<bool> AddOrUpdateTicket(TicketModel ticket)
        {
            // A ticket whose Guid is not stored yet goes to HandleNewTicket. Otherwise the stored
            // row is updated in place and the children are reconciled.
            var t = Connection.Table<TicketModel>().FirstOrDefault(tic => tic.Guid == ticket.Guid);
            if (t == null)
            {
                return await HandleNewTicket(ticket);
            }

            // PaymentDate is restamped on every save, and the reopened flag is cleared here, which
            // is why SaveTicket captures it beforehand.
            ticket.PaymentDate = DateTime.Now;
            ticket.IsCameFromOpenTickets = false;
            // Anything other than exactly one updated row stops the save before any child rows are
            // touched.
            if (Connection.Update(ticket) != 1)
                return false;
            try
            {

                // Reconciliation first removes stored items whose Guid is not in
                // ticket.TicketItems and then upserts the current items below, so TicketItems must
                // not be null. Example: stored A, B, C and in-memory A, C, D leave A, C, D.
                var savedTicketItems = Connection.Table<TicketItemModel>().Where(ti => ti.TicketGUID == ticket.Guid);
                List<TicketItemModel> tempList = ticket.TicketItems.ToList();
                foreach (var item in savedTicketItems)
                {
                    if (tempList.Find(i => i.Guid == item.Guid) == null)
                        Connection.Delete<TicketItemModel>(item.Guid);
                }

                // Each payment kind is reconciled only when its collection is non-null. A null
                // collection leaves that kind's stored rows unchanged, while an empty one deletes
                // them all.
                if (ticket.CurrencyPaymentMethods != null)
                {
                    var savedPaymentMethods = Connection.Table<CurrencyPaymentMethodModel>().Where(ti => ti.TicketGUID == ticket.Guid);

                    foreach (var paymentMethod in savedPaymentMethods)
                    {
                        if (!ticket.CurrencyPaymentMethods.Any(i => i.GUID == paymentMethod.GUID))
                        {
                            Connection.Delete(paymentMethod);
                        }
                    }
                }
                if (ticket.BankCardPaymentMethods != null)
                {
                    var savedPaymentMethods = Connection.Table<BankCardPaymentMethodModel>().Where(ti => ti.TicketGUID == ticket.Guid);

                    foreach (var paymentMethod in savedPaymentMethods)
                    {
                        if (!ticket.BankCardPaymentMethods.Any(i => i.GUID == paymentMethod.GUID))
                        {
                            Connection.Delete(paymentMethod);
                        }
                    }
                }
                if (ticket.ReturnCouponPaymentMethods != null)
                {
                    var savedPaymentMethods = Connection.Table<POSSDTicketReturnCoupon>().Where(ti => ti.TicketGUID == ticket.Guid);

                    foreach (var paymentMethod in savedPaymentMethods)
                    {
                        if (!ticket.ReturnCouponPaymentMethods.Any(i => i.GUID == paymentMethod.GUID))
                        {
                            Connection.Delete(paymentMethod);
                        }
                    }
                }

                // Having no customer, or a 0% discount, removes the stored discount row. A
                // customer with a discount above 0% is upserted. A customer whose CustomerDiscount
                // is null matches neither branch, so the stored row is kept.
                if (ticket.CustomerGUID.IsNullOrEmpty() ||
                    (ticket.CustomerDiscount != null && ticket.CustomerDiscount.DiscPercentage == 0))
                {
                    TicketCustomerDiscount ticketCustomerDiscounts = Connection.Table<TicketCustomerDiscount>().FirstOrDefault(ti => ti.TicketGUID == ticket.Guid);
                    if (ticketCustomerDiscounts != null)
                        Connection.Delete(ticketCustomerDiscounts);
                }
                else if (!ticket.CustomerGUID.IsNullOrEmpty() && ticket.CustomerDiscount != null && ticket.CustomerDiscount.DiscPercentage > 0)
                {
                    Connection.InsertOrReplace(ticket.CustomerDiscount);
                }

                foreach (var ticketItem in ticket.TicketItems)
                {
                    // Only items not yet in the database take their TaxRatio from the material.
                    // Stored items keep the ratio already on the item.
                    if (Connection.Find<TicketItemModel>(ticketItem.Guid) == null)
                    {
                        if (ticketItem.Guid == default(Guid))
                            ticketItem.Guid = Guid.NewGuid();
                        ticketItem.TaxRatio = ticketItem.Material.TaxRatio;
                    }

                    // Every item, new or stored, is linked to this ticket before the upsert.
                    ticketItem.TicketGUID = ticket.Guid;

                    Connection.InsertOrReplace(ticketItem);

                    // Serial numbers are upserted only for serial-tracked materials, and those
                    // items must have a non-null SerialNumbers list.
                    if (ticketItem.Material.SNFlag == true)
                    {
                        foreach (var sn in ticketItem.SerialNumbers)
                        {
                            Connection.InsertOrReplace(sn);
                        }
                    }
                }

                // Payments are written only for tickets that are not Canceled. A canceled ticket
                // instead has all its payment and return-coupon rows removed, and that removal's
                // result is returned.
                if (ticket.State != (int)TicketState.Canceled)
                {
                    if (ticket.CurrencyPaymentMethods != null)
                    {
                        foreach (var paymentMethod in ticket.CurrencyPaymentMethods)
                        {
                            // A new payment row gets a Guid if it lacks one. Each row is then
                            // linked to the ticket and upserted.
                            if (Connection.Find<CurrencyPaymentMethodModel>(paymentMethod.GUID) == null)
                            {
                                if (paymentMethod.GUID == default(Guid))
                                    paymentMethod.GUID = Guid.NewGuid();
                            }

                            paymentMethod.TicketGUID = ticket.Guid;
                            Connection.InsertOrReplace(paymentMethod);
                        }
                    }
                    if (ticket.BankCardPaymentMethods != null)
                    {
                        foreach (var paymentMethod in ticket.BankCardPaymentMethods)
                        {
                            if (Connection.Find<BankCardPaymentMethodModel>(paymentMethod.GUID) == null)
                            {
                                if (paymentMethod.GUID == default(Guid))
                                    paymentMethod.GUID = Guid.NewGuid();
                            }

                            paymentMethod.TicketGUID = ticket.Guid;
                            Connection.InsertOrReplace(paymentMethod);
                        }
                    }
                    if (ticket.ReturnCouponPaymentMethods != null)
                    {
                        foreach (var ticketTicketReturnCoupon in ticket.ReturnCouponPaymentMethods)
                        {
                            // A non-receipt entry on a Paid ticket creates or rewrites its coupon
                            // record through InsertReturnCoupon and stores the returned GUID.
                            // Receipt entries, and entries on tickets not yet paid, are saved
                            // without a coupon record.
                            if (ticket.State == (int)TicketState.Paid && !ticketTicketReturnCoupon.IsReceipt)
                            {
                                bool isReturnCard = ticketTicketReturnCoupon.Type == (int)CouponType.Card;
                                ticketTicketReturnCoupon.ReturnCouponGUID = this.InsertReturnCoupon(ticket, isReturnCard);

                            }
                            if (ticketTicketReturnCoupon.GUID == default(Guid))
                                ticketTicketReturnCoupon.GUID = Guid.NewGuid();

                            ticketTicketReturnCoupon.TicketGUID = ticket.Guid;
                            Connection.InsertOrReplace(ticketTicketReturnCoupon);
                        }
                    }

                }
                else if (ticket.State == (int)TicketState.Canceled)
                {
                    // DeleteRelatedPaymentMethods returns true on both of its paths, so a canceled
                    // ticket reports success unless an exception occurs.
                    return DeleteRelatedPaymentMethods(ticket.Guid);
                }
            }
            catch (Exception ex)
            {
                // No transaction wraps these writes, so an exception returns false but the rows
                // written before it stay.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Insert all the values of the ticket new any of the objects graph without checking for updates
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        private async Task<bool> HandleNewTicket(TicketModel ticket)
        {
            // A new ticket gets a fresh Guid when it has none and a number when it is still 0,
            // which also covers a failed numbering attempt in SaveTicket.
            if (ticket.Guid == default(Guid))
                ticket.Guid = Guid.NewGuid();
            if (ticket.Number == 0)
            {
                var number = await this.GetNextNewTicketNumber(ticket.Type);
                ticket.Number = number;
            }

            ticket.PaymentDate = DateTime.Now;
            // Add is the inherited insert. If it fails, nothing else is written.
            if (!await Add(ticket))
                return false;

            // Each item gets a Guid if needed, the ticket link and the material's current
            // TaxRatio. Serial-tracked items have their serial numbers inserted before the items
            // themselves.
            foreach (var item in ticket.TicketItems)
            {
                if (item.Guid == default(Guid))
                    item.Guid = Guid.NewGuid();
                item.TicketGUID = ticket.Guid;
                item.TaxRatio = item.Material.TaxRatio;
                if (item.Material.SNFlag == true)
                    Connection.InsertAll(item.SerialNumbers, false);
            }
            // All items go in through one InsertAll, and any shortfall in the inserted count fails
            // the save.
            var result = Connection.InsertAll(ticket.TicketItems, false);

            if (result != ticket.TicketItems.Count())
                return false;


            // A discount row is written only when there is a customer and a positive percentage;
            // otherwise no discount row is written.
            if (!ticket.customerGUID.IsNullOrEmpty()
                && ticket.CustomerDiscount != null && ticket.CustomerDiscount.DiscPercentage > 0)
                Connection.InsertOrReplace(ticket.CustomerDiscount);

            // A canceled new ticket gets no payment or return-coupon rows at all.
            if (ticket.State != (int)TicketState.Canceled)
            {
                if (ticket.CurrencyPaymentMethods != null)
                {
                    // Each payment list is stamped with Guids and the ticket link, then inserted
                    // with one InsertAll whose count must match the list.
                    foreach (var paymentMethod in ticket.CurrencyPaymentMethods)
                    {
                        if (paymentMethod.GUID == default(Guid))
                            paymentMethod.GUID = Guid.NewGuid();
                        paymentMethod.TicketGUID = ticket.Guid;
                    }
                    result = Connection.InsertAll(ticket.CurrencyPaymentMethods, false);
                    if (result != ticket.CurrencyPaymentMethods.Count())
                        return false;
                }
                if (ticket.BankCardPaymentMethods != null)
                {
                    foreach (var paymentMethod in ticket.BankCardPaymentMethods)
                    {
                        if (paymentMethod.GUID == default(Guid))
                            paymentMethod.GUID = Guid.NewGuid();
                        paymentMethod.TicketGUID = ticket.Guid;
                    }
                    result = Connection.InsertAll(ticket.BankCardPaymentMethods, false);

                    if (result != ticket.BankCardPaymentMethods.Count())
                        return false;
                }

                if (ticket.ReturnCouponPaymentMethods != null)
                {
                    // Return-coupon entries are inserted one at a time. Only non-receipt entries
                    // on Paid tickets create coupon records through InsertReturnCoupon; receipt
                    // entries are inserted as they are.
                    foreach (var TicketReturnCoupon in ticket.ReturnCouponPaymentMethods)
                    {
                        if (TicketReturnCoupon.GUID == default(Guid))
                            TicketReturnCoupon.GUID = Guid.NewGuid();
                        TicketReturnCoupon.TicketGUID = ticket.Guid;

                        if (!TicketReturnCoupon.IsReceipt)
                        {
                            if (ticket.State == (int)TicketState.Paid)
                            {
                                bool isReturnCard = TicketReturnCoupon.Type == (int)CouponType.Card;
                                TicketReturnCoupon.ReturnCouponGUID = this.InsertReturnCoupon(ticket, isReturnCard);
                            }

                            if (ticket.State != (int)TicketState.Canceled)
                                Connection.Insert(TicketReturnCoupon);
                        }
                        else if (ticket.State != (int)TicketState.Canceled)
                            Connection.Insert(TicketReturnCoupon);
                    }
                }
            }

            if (result != 1)
                return false;

            return true;
        }

        /// <summary>
        /// Removes all currency, bank-card and return-coupon rows of a ticket. The Any checks let
        /// it return true without issuing deletes when no rows exist. Both paths return true, so
        /// failures surface only as exceptions. The POSSDReturnCoupon records the entries point to
        /// are not removed here.
        /// </summary>
        public bool DeleteRelatedPaymentMethods(Guid ticketId)
        {

            var paymentMethodRows = Connection.Table<CurrencyPaymentMethodModel>().Where(p => p.TicketGUID == ticketId);
            var bankCardPaymentMethodRows = Connection.Table<BankCardPaymentMethodModel>().Where(p => p.TicketGUID == ticketId);
            var ReturnCouponRows = Connection.Table<POSSDTicketReturnCoupon>().Where(p => p.TicketGUID == ticketId);
            if (!paymentMethodRows.Any() && !bankCardPaymentMethodRows.Any() && !ReturnCouponRows.Any())
                return true;
            Connection.Table<CurrencyPaymentMethodModel>().Delete(p => p.TicketGUID == ticketId);
            Connection.Table<BankCardPaymentMethodModel>().Delete(p => p.TicketGUID == ticketId);
            Connection.Table<POSSDTicketReturnCoupon>().Delete(p => p.TicketGUID == ticketId);

            return true;
        }

        /// <summary>
        /// Saves the ticket to the database using memory calls
        /// </summary>
        /// <param name="ticket"></param>
        public async void SaveMemroyTicket(TicketModel ticket)
        {
            // This and the other SaveMemroy methods are async void, so callers cannot await them
            // or learn whether the write succeeded, and the catch swallows exceptions. A null
            // ticket is ignored.
            if (ticket == null)
                return;

            try
            {
                // Only the Ticket row is upserted. Items, payments and other children are written
                // by the dedicated methods below.
                int rowsAffected = await AsyncConnection.InsertOrReplaceAsync(ticket);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Delete the ticket items from the database using memory calls
        /// </summary>
        /// <param name="ticket"></param>
        public async void DeleteMemroyTicketItems(TicketModel ticket)
        {
            if (ticket == null)
                return;

            try
            {
                // Removes every item row of the ticket in one statement. Serial-number rows are
                // not touched.
                string deleteCommand = string.Format("DELETE FROM TicketItem WHERE TicketGUID = '{0}'", ticket.Guid);
                int rowsAffected = await AsyncConnection.ExecuteAsync(deleteCommand);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Save the ticket item locally using the provided action
        /// </summary>
        /// <param name="itemModl">ticket item to be saved</param>
        /// <param name="action">save action</param>
        public async void SaveMemroyTicketItem(TicketItemModel itemModl, ChangeAction action)
        {
            // A Reset action or a null item is ignored; every other action maps to one write path
            // below.
            if (itemModl == null || action == ChangeAction.Reset)
                return;

            int rowsAffected = 0;
            try
            {
                switch (action)
                {
                    // On Add, serial numbers are written first and the item's Guid is taken from
                    // the first serial number's TicketItemGUID, so the item row is saved under the
                    // key its serial numbers already point to. An item without serial numbers
                    // keeps its own Guid.
                    case ChangeAction.Add:
                        //Check if the item has SNMatFlag then save SN properties otherwise, there is no need to check SN properties
                        if (itemModl.SerialNumbers != null && itemModl.SerialNumbers.Count > 0)
                        {
                            rowsAffected = await AsyncConnection.InsertOrReplaceAllAsync(itemModl.SerialNumbers, true);
                            itemModl.Guid = itemModl.SerialNumbers[0].TicketItemGUID;
                        }
                        var ItemGuidBeforeSave = "ItemGuidBeforeSave" + itemModl.Guid;
                        rowsAffected = await AsyncConnection.InsertOrReplaceAsync(itemModl);


                        var tempList = await AsyncConnection.QueryAsync<TicketItemModel>(string.Format("SELECT * FROM TicketItem WHERE TicketGuid ='{0}' ORDER BY Number", itemModl.TicketGUID));
                        foreach (var model in tempList)
                        {
                            var obj = model.Guid;
                        }

                        break;

                    // Modified rewrites only the item row. Serial-number changes go through
                    // SaveMemroyTicketItemSerialNumber.
                    case ChangeAction.Modified:
                        rowsAffected = await AsyncConnection.InsertOrReplaceAsync(itemModl);

                        var tempList1 = await AsyncConnection.QueryAsync<TicketItemModel>(string.Format("SELECT * FROM TicketItem WHERE TicketGuid ='{0}' ORDER BY Number", itemModl.TicketGUID));
                        foreach (var model in tempList1)
                        {
                            var obj = model.Guid;
                        }

                        break;

                    case ChangeAction.Remove:

                        // Remove deletes the serial numbers of a serial-tracked item before
                        // deleting the item row. For items without the SN flag, serial-number rows
                        // are not touched.
                        if (itemModl.Material != null && itemModl.Material.SNFlag == true && itemModl.SerialNumbers != null && itemModl.SerialNumbers.Count > 0)
                        {
                            foreach (SerialNumberModel snModel in itemModl.SerialNumbers)
                            {
                                rowsAffected = await AsyncConnection.DeleteAsync(snModel);
                            }
                        }
                        rowsAffected = await AsyncConnection.DeleteAsync(itemModl);

                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Saves the selected payment method into the back layer using asynchronous call
        /// </summary>
        /// <param name="itemModl"></param>
        /// <param name="action"></param>
        public async void SaveMemroyModel(dynamic itemModl, ChangeAction action)
        {
            // The model is dynamic so one method can handle several row types. Add and Modified
            // both upsert into the table mapped to the object's runtime type.
            if (itemModl == null)
                return;

            int rowsAffected = 0;
            try
            {
                switch (action)
                {
                    case ChangeAction.Add:

                        if (itemModl is CurrencyPaymentMethodModel)
                        {
                            CurrencyPaymentMethodModel model = (CurrencyPaymentMethodModel)itemModl;
                            model = null;
                        }
                        rowsAffected = await AsyncConnection.InsertOrReplaceAsync(itemModl);
                        break;

                    case ChangeAction.Modified:
                        rowsAffected = await AsyncConnection.InsertOrReplaceAsync(itemModl);
                        break;

                    case ChangeAction.Remove:
                        // Removing a non-receipt return-coupon entry also deletes the
                        // POSSDReturnCoupon record with the entry's ReturnCouponGUID; a receipt
                        // entry's record is kept. The entry row itself is deleted in every case.
                        if (itemModl is POSSDTicketReturnCoupon)
                        {
                            var ticketTicketReturnCoupon = (POSSDTicketReturnCoupon)itemModl;
                            if (!ticketTicketReturnCoupon.IsReceipt)
                            {
                                POSSDReturnCoupon returnCoupon = await AsyncConnection.Table<POSSDReturnCoupon>()
                                    .FirstOrDefaultAsync(model => model.GUID == ticketTicketReturnCoupon.ReturnCouponGUID);
                                if (returnCoupon != null)
                                    rowsAffected = await AsyncConnection.DeleteAsync(returnCoupon);
                            }
                        }
                        rowsAffected = await AsyncConnection.DeleteAsync(itemModl);
                        break;

                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Save the locally ticket serialNumber locally using the provided action
        /// </summary>
        /// <param name="newList">serial numbers to be saved</param>
        /// <param name="oldList">previously saved serial numbers</param>
        /// <param name="action">save action</param>
        public async void SaveMemroyTicketItemSerialNumber(List<SerialNumberModel> newList, List<SerialNumberModel> oldList, ChangeAction action)
        {
            // Applies a serial-number change for one item. Add upserts newList, and Modified
            // replaces oldList with newList.
            int rowsAffected = 0;
            try
            {
                switch (action)
                {
                    case ChangeAction.Add:
                        if (newList != null && newList.Count > 0)
                        {
                            rowsAffected = await AsyncConnection.InsertOrReplaceAllAsync(newList, true);
                        }
                        break;

                    case ChangeAction.Modified:

                        // Old rows are deleted before the new list is upserted. In the reverse
                        // order, rows with a key present in both lists would be deleted right
                        // after being written.
                        if (oldList != null && oldList.Count > 0)
                        {
                            foreach (SerialNumberModel snModel in oldList)
                            {
                                rowsAffected = await AsyncConnection.DeleteAsync(snModel);
                            }
                        }
                        if (newList != null && newList.Count > 0)
                        {
                            rowsAffected = await AsyncConnection.InsertOrReplaceAllAsync(newList, true);
                        }

                        break;

                    case ChangeAction.Remove:
                        if (newList != null && newList.Count > 0)
                        {
                            foreach (SerialNumberModel snModel in oldList)
                            {
                                rowsAffected = await AsyncConnection.DeleteAsync(snModel);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Save the locally ticket orderInfo locally using the provided action
        /// </summary>
        /// <param name="newValue">ticket orderInfo to be saved</param>
        /// <param name="oldValue">previously saved ticket orderInfo</param>
        /// <param name="action">save action</param>
        public async void SaveMemroyTicketOrderInfoAsync(POSSDTicketOrderInfo newValue, POSSDTicketOrderInfo oldValue, ChangeAction action)
        {
            // Applies an order-info change. Add upserts newValue, Modified deletes oldValue and
            // then upserts newValue, and Remove deletes newValue. Each step is skipped when its
            // value is null.
            int rowsAffected = 0;
            try
            {
                switch (action)
                {
                    case ChangeAction.Add:
                        if (newValue != null)
                        {
                            rowsAffected = await AsyncConnection.InsertOrReplaceAsync(newValue);
                        }
                        break;

                    case ChangeAction.Modified:
                        // Deleting before inserting matters when both values share a key, because
                        // the reverse order would remove the row just written.
                        if (oldValue != null)
                        {
                            rowsAffected = await AsyncConnection.DeleteAsync(oldValue);
                        }
                        if (newValue != null)
                        {
                            rowsAffected = await AsyncConnection.InsertOrReplaceAsync(newValue);
                        }
                        break;

                    case ChangeAction.Remove:
                        if (newValue != null)
                        {
                            rowsAffected = await AsyncConnection.DeleteAsync(newValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Insert the locally changes for customer discounteither all discount or a percentage
        /// in the ticket level
        /// </summary>
        /// <param name="model">the model to be saved to local database</param>
        public async void SaveTicketCustomerDiscountLocally(TicketCustomerDiscount model)
        {
            // Replaces the ticket's customer discount. Every existing row for model.TicketGUID is
            // deleted, and a row is written back only when both DiscPercentage and DiscValue are
            // above zero. Example: 10% with value 5 replaces the discount, while 0% or a zero
            // value only clears it. A null model changes nothing.
            int rowsAffected = 0;
            try
            {
                if (model != null)
                {
                    //Delete the the previous discount if we need to discount all on an ticket or given percentage
                    string deleteCommand = string.Format("DELETE FROM TicketCustomerDiscount WHERE TicketGUID = '{0}'", model.TicketGUID);
                    rowsAffected = await AsyncConnection.ExecuteAsync(deleteCommand);

                    if (model.DiscPercentage > 0 && model.DiscValue > 0)
                    {
                        rowsAffected = await AsyncConnection.InsertOrReplaceAsync(model);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public IList<Material> getMaterials(Guid? materialGuid)
        {
            return MaterialsService.GetMaterialsWihSubItem();
        }

        public IList<Material> getMaterials(List<Guid?> materialsGuid)
        {
            // Resolves the materials for a list of GUIDs in one call. GetShiftTickets and
            // GetNewTickets match the result back to items by GUID.
            return MaterialsService.GetMaterialsByGuid(materialsGuid);
        }

        public bool UpdateTicketTransfareState(Guid ticketGuid, TransferTicketState transferTicketState)
        {
            // Sets the transfer state of one ticket and returns false when no row has that Guid.
            int result = Connection.Execute(string.Format("UPDATE Ticket SET TransferState = '{0}' WHERE Guid ='{1}'", (int)transferTicketState, ticketGuid));
            if (result == 0)
                return false;
            return true;
        }

        public async Task SetAllTicketsUnTransfaredExcept(params TicketState[] ticketStateList)
        {
            // Resets TransferState to NotTransferred for the current shift's tickets with
            // OrderType None, except those in the given states. The filter matches
            // GetAllUnTransfaredTicketsExcept, so after calling both with the same states, the
            // next read returns those tickets again, including ones UpdateTransfaredTicketState
            // had marked Transferred.
            var shiftGuid = InMemoryDataRepository.GetInMemoryDataRepository().CurrentShift.GUID;
            var tickets = await AsyncConnection.QueryAsync<TicketModel>("UPDATE Ticket "+ 
                string.Format("SET TransferState = '{0}' ",(int)TransferTicketState.NotTransferred) +
                string.Format("WHERE ShiftGuid = '{0}' ",shiftGuid)+
                string.Format("AND OrderType = {0} ", (int)OrderType.None) +
                ConvertTicketStateConditionToSQLString(ticketStateList));
        }
    }
}
