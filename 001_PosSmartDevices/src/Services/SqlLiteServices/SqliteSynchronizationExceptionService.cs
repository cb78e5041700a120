/*
 * Reports whether SQLite holds any synchronization exception row, reading at most the first row of
 * its table.
 */
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteSynchronizationExceptionService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteSynchronizationExceptionService : SqlLiteDataService<SynchronizationException>
    {
        public bool IsThereException()
        {
            return Connection.Table<SynchronizationException>().FirstOrDefault() != null;
        }
    }
}
