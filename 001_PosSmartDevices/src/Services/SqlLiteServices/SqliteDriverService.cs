/*
 * Looks up drivers in the local SQLite table by GUID and turns one into display text, giving an
 * empty string when the GUID is null or empty or when no driver matches.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.Orders;
using System;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteDriverService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteDriverService : SqlLiteDataService<Driver>
    {
        public Driver GetDriver(Guid? driverGuid)
        {
            return Connection.Table<Driver>().FirstOrDefault(c => c.GUID == driverGuid);
        }

        public string GetDriverName(Guid? driverGuid)
        {
            if (driverGuid.IsNullOrEmpty())
                return string.Empty;

            Driver driver = GetDriver(driverGuid);
            // The display text is whatever the driver's ToString call returns.
            return (driver == null) ? string.Empty : driver.ToString();
        }

    }
}
