using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteReturnedSalesOptionsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    /// <summary>
    /// SqliteReturnedSalesOptionsService service
    /// </summary>
    public class SqliteReturnedSalesOptionsService : SqlLiteDataService<ReturenedSalesOptions>
    {
        /// <summary>
        ///  Get ReturnedSales Options
        ////  post : Sqlite: return ReturnedSales Options
        /// </summary>
        /// <returns>ReturnedSales Options </returns>
        public ReturenedSalesOptions GetReturnedSalesOptions()
        {
            // Only one options row is expected; with an empty table this returns null.
            return Connection.Table<ReturenedSalesOptions>().FirstOrDefault();
        }
    }
}
