/*
 * Reads the PosCard table on the synchronous connection and returns its first row, or null when
 * the table is empty.
 */
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLitePosCardService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlLitePosCardService : SqlLiteDataService<PosCard>
    {
        public PosCard GetPOSCard()
        {
            return Connection.Table<PosCard>().FirstOrDefault();
        }
    }
}
