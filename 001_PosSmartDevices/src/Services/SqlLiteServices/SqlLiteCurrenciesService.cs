/*
 * Reads currency rows from local SQLite straight from the table on every call, looking up the
 * default currency and one currency's value or code.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLiteCurrenciesService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    using Data;
    using Models;
    using System.Collections.Generic;
    using System.Linq;

    public class SqlLiteCurrenciesService : SqlLiteDataService<CurrencyItem>
    {
        private IList<CurrencyItem> _localCurrencyItemList;

        public override void Initialize() =>
            this._localCurrencyItemList = null;

        public IList<CurrencyItem> GetRelatedCurrencies() =>
            Connection.Table<CurrencyItem>().ToList();

        /// <summary>
        /// The default currency is the row whose CurrencyVal is exactly 1.0. The result is null if
        /// no row has that value.
        /// </summary>
        public CurrencyItem GetDefaultCurrency() =>
            Connection.Table<CurrencyItem>().FirstOrDefault(c => c.CurrencyVal == 1.0);

        /// <summary>
        /// An unknown GUID makes FirstOrDefault return null, so reading CurrencyVal throws
        /// NullReferenceException. GetCurrencyCode behaves the same way.
        /// </summary>
        public double GetCurrencyValue(System.Guid currencyGuid) =>
                Connection.Table<CurrencyItem>().FirstOrDefault(c => c.CurGUID == currencyGuid).CurrencyVal;

        public string GetCurrencyCode(System.Guid currencyGuid) =>
            Connection.Table<CurrencyItem>().FirstOrDefault(c => c.CurGUID == currencyGuid).Code;
    }
}
