/*
 * Reads countries from the local CountryModel table, either one by GUID or all of them, through
 * the inherited connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosSmartDevices.Data;
using PosSmartDevices.Models.AddressModels;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.AddressService.SqlLiteCountryService))]
namespace PosSmartDevices.Services.SqlLiteServices.AddressService
{
    public class SqlLiteCountryService : SqlLiteDataService<CountryModel>
    {
        public CountryModel GetCountry(Guid countryGuid)
        {
            // Null when absent; the filter on Guid runs against the table and FirstOrDefault picks
            // one row.
            return Connection.Table<CountryModel>().Where(c => c.Guid == countryGuid).FirstOrDefault();
        }
        public List<CountryModel> GetCountries()
        {
            // Returns every stored country as a list.
            return Connection.Table<CountryModel>().ToList();
        }
    }
}
