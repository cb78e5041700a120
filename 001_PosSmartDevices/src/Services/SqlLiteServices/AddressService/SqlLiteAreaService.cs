/*
 * Reads areas from the local AreaModel table, either one area by its GUID or the whole table,
 * using the connection from SqlLiteDataService.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.AddressModels;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteAreaService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteAreaService : SqlLiteDataService<AreaModel>
    {
        public AreaModel GetArea(Guid areaGuid)
        {
            // Returns null when no area has that GUID; if several match, the first row is
            // returned.
            return Connection.Table<AreaModel>().Where(a => a.Guid == areaGuid).FirstOrDefault();
        }
        public List<AreaModel> GetAreas()
        {
            // Loads every row into memory without filtering or ordering.
            return Connection.Table<AreaModel>().ToList();
        }
    }
}
