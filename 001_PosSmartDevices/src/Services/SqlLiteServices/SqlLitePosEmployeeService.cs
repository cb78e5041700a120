/*
 * Splits stored PosEmployee rows by the IsSuperVisor flag: one query lists non-supervisors and
 * another lists supervisors. A third call only checks whether any supervisor exists. Each call
 * runs synchronously on the shared connection.
 */
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlLitePosEmployeeService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqlLitePosEmployeeService : SqlLiteDataService<PosEmployee>
    {
        public IList<PosEmployee> GetPosUsers()
        {
            return Connection.Table<PosEmployee>().Where(e => !e.IsSuperVisor).ToList();
        }

        public IList<PosEmployee> GetPosSuperVisors()
        {
            return Connection.Table<PosEmployee>().Where(e => e.IsSuperVisor).ToList();
        }

        public bool AnySupervisorExist()
        {
            // Stops at the first supervisor row instead of loading the whole list.
            return Connection.Table<PosEmployee>().FirstOrDefault(e => e.IsSuperVisor) != null;
        }
    }
}
