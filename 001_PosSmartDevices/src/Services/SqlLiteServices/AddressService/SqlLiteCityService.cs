/*
 * Reads cities from the local CityModel table, either one city by its GUID or every row, through
 * the inherited connection.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.AddressModels;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteCityService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteCityService : SqlLiteDataService<CityModel>
    {
        public CityModel GetCity(Guid cityGuid)
        {
            // Returns null when the GUID is not stored; only the first match is taken.
            return Connection.Table<CityModel>().Where(c => c.Guid == cityGuid).FirstOrDefault();
        }
        public List<CityModel> GetCities()
        {
            // Returns the whole table as a list, in no set order.
            return Connection.Table<CityModel>().ToList();
        }
    }
}
