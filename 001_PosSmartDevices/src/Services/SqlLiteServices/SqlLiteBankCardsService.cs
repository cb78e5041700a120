/*
 * Reads bank cards and the payment rows stored for a ticket from local SQLite tables.
 * GetRelatedBankCards caches the whole card table in _localBankCardsList on its first call.
 * Initialize clears that cache, so the next call reads the table again. The two per-ticket queries
 * bind the ticket GUID as a string and return null, not an empty list, for an empty GUID.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteBankCardsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Data;
    using Extenstions;
    using Models;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class SqlLiteBankCardsService : SqlLiteDataService<BankCard>
    {
        /// <summary>
        /// Null means the cards have not been loaded yet, or that Initialize has reset them.
        /// </summary>
        private IList<BankCard> _localBankCardsList;

        public override void Initialize() =>
            this._localBankCardsList = null;

        /// <summary>
        /// The first call loads and stores the list. Later calls return that same stored list until
        /// Initialize runs.
        /// </summary>
        public IList<BankCard> GetRelatedBankCards() =>
            this._localBankCardsList ?? (this._localBankCardsList = Connection.Table<BankCard>().ToList());

        /// <summary>
        /// Returns null when no card has the given GUID.
        /// </summary>
        public string GetCardName(Guid cardGuid) =>
            Connection.Table<BankCard>().Where(c => c.GUID == cardGuid).Select(x => x.LocalizedName).FirstOrDefault();

        /// <summary>
        /// Unlike the other lookups, this one goes through AsyncConnection.
        /// </summary>
        public async Task<BankCard> GetCardInfo(Guid cardGuid) =>
            await AsyncConnection.Table<BankCard>().Where(c => c.GUID == cardGuid).FirstOrDefaultAsync();

        public List<CurrencyPaymentMethodModel> GetCurrencyPaymentMethodListByTicket(Guid ticketGuid)
        {
            // Callers must handle null here as well as an empty list.
            if (ticketGuid.IsNullOrEmpty())
                return null;

            List<CurrencyPaymentMethodModel> paymentMethodList = null;
            string query;
            string cond = string.Empty;

            try
            {
                cond = " pm.TicketGUID= ? ";

                query = string.Format("select pm.* from  CurrencyPaymentMethod as  pm where {0}  ", cond);
                paymentMethodList = Connection.Query<CurrencyPaymentMethodModel>(query, ticketGuid.ToString()).ToList();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return (paymentMethodList);
        }
        public List<BankCardPaymentMethodModel> GetBankPaymentMethodListByTicket(Guid ticketGuid)
        {
            if (ticketGuid.IsNullOrEmpty())
                return null;

            List<BankCardPaymentMethodModel> paymentMethodList = null;
            string query;
            string cond = string.Empty;

            try
            {
                cond = " pm.TicketGUID= ? ";

                query = string.Format("select pm.* from  BankCardPaymentMethod as  pm where {0}  ", cond);
                paymentMethodList = Connection.Query<BankCardPaymentMethodModel>(query, ticketGuid.ToString()).ToList();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return (paymentMethodList);
        }
    }
}
