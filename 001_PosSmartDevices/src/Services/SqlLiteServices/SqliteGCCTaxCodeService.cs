/*
 * Returns the first GCC tax code row in the local SQLite table whose TaxCode equals the given
 * number, or null when no row matches.
 */
using PosSmartDevices.Models;
using PosSmartDevices.Data;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteGCCTaxCodeService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteGCCTaxCodeService : SqlLiteDataService<GCCTaxCode>
    {
        public GCCTaxCode GetGCCTaxCode(int TaxCode)
        {
           return Connection.Table<GCCTaxCode>().FirstOrDefault(m => m.TaxCode == TaxCode);
        }
    }
}
