/*
 * Reads the locally stored coding information for a station from the CodingInfoModel table.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteCodingInfoService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteCodingInfoService : SqlLiteDataService<CodingInfoModel>
    {
        public CodingInfoModel GetCodingInfo(Guid stationGuid)
        {
            // Returns the first row for the station, or null when the station has none stored.
            return Connection.Table<CodingInfoModel>().FirstOrDefault(e => e.StationGuid == stationGuid);
        }
    }
}
