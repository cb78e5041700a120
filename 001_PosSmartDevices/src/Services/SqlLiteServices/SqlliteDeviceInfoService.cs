/*
 * Reads DeviceInfo rows from SQLite, either by GUID or as the first row. Null is returned when the
 * table is empty, nothing matches, or anything throws.
 */
using System;
using System.Linq;
using PosSmartDevices.Common;
using PosSmartDevices.Data;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqlliteDeviceInfoService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
	public class SqlliteDeviceInfoService : SqlLiteDataService<DeviceInfo>
    {
        /// <summary>
        /// The table is counted before the GUID search. Exceptions are swallowed, so a caller
        /// cannot tell a failure from a missing row.
        /// </summary>
        public DeviceInfo Get(Guid deviceGuid)
        {
            DeviceInfo device = null;
            try
            {
                if (Connection.Table<DeviceInfo>() != null && Connection.Table<DeviceInfo>().Count() > 0)
                    device = Connection.Table<DeviceInfo>().FirstOrDefault(info => info.GUID == deviceGuid);

            }
            catch (Exception)
            { }

            return device;
        }

        /// <summary>
        /// There is no ordering, so the row returned is whichever one SQLite yields first.
        /// </summary>
        public DeviceInfo Get()
        {
            DeviceInfo device = null;
            try
            {
                if (Connection.Table<DeviceInfo>() != null && Connection.Table<DeviceInfo>().Count() > 0)
                    device = Connection.Table<DeviceInfo>().FirstOrDefault();

            }
            catch (Exception)
            { }

            return device;
        }
    }
}
