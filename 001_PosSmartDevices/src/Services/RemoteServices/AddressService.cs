/*
 * Reads address reference data (areas, cities, countries) and customer and supplier addresses from
 * the server's api/Address endpoints, checks an address name for duplicates and saves customer
 * addresses. Each method builds its own ApiClient typed to the expected result. Failures are
 * handled in three different ways: the reference-data calls rethrow, the address list calls return
 * null, and the duplicate check and the save turn a failure into a fixed answer.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.AddressModels;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.AddressService))]
namespace PosSmartDevices.Services.RemoteServices
{
    /// <summary>
    /// Unlike most sibling services, this class does not derive from DataService, so it has no
    /// inherited client and creates one per call.
    /// </summary>
    public class AddressService
    {
        public async Task<List<AreaModel>> GetAreas(Guid stationGUID)
        {
            try
            {
                // The response type is a List, so one GetAsync call deserialises the whole array
                // rather than using GetAllAsync.
                var restClient = new ApiClient<Guid, List<AreaModel>>();
                string uri = $"api/Address/GetArea?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                // Rethrowing passes any network or parse failure on to the caller; GetCities and
                // GetCountries do the same.
                throw ex;
            }
        }

        public async Task<List<CityModel>> GetCities(Guid stationGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<CityModel>>();
                string uri = $"api/Address/GetCity?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<CountryModel>> GetCountries(Guid stationGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<CountryModel>>();
                string uri = $"api/Address/GetCountry?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<CustomerAddressModel>> GetCustomerAddresses(Guid stationGUID)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<CustomerAddressModel>>();
                string uri = $"api/Address/GetCustomerAddresses?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                // Returns null on failure, so callers must check for null before iterating.
                return null;
            }
        }
        public async Task<List<CustomerAddressModel>> GetSupplierAddresses(Guid stationGUID)
        {
            try
            {
                // Suppliers use the same CustomerAddressModel shape as customers; only the
                // endpoint differs.
                var restClient = new ApiClient<Guid, List<CustomerAddressModel>>();
                string uri = $"api/Address/GetSupplierAddresses?stationGUID={stationGUID}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public async Task<CustomerAddressCheckSaveResult> CheckDuplicateAddressName(Guid customerAddressGuid, Guid customerGuid, string name, string latinName)
        {
            var restClient = new ApiClient<CustomerAddressCheckSaveResult, CustomerAddressCheckSaveResult>();
            try
            {
                // All four values, including the free-text name and latinName, are placed into the
                // query string as they stand.
                string uri = $"api/Address/CheckDuplicateAddressName/?customerAddressGuid={customerAddressGuid}&customerGuid={customerGuid}&name={name}&latinName={latinName}";
                // The third flag is true here and in the save below, while the plain reads pass
                // false.
                return await restClient.GetAsync(uri, true, true);
            }
            catch (Exception ex)
            {
                // A failed check is reported as Ok, so an unreachable server does not block saving
                // on this check.
                return CustomerAddressCheckSaveResult.Ok;
            }
        }
        public async Task<bool> SaveCustomerAddresses(List<CustomerAddressModel> customerAddresses)
        {
            bool result = false;
            try
            {
                var restClient = new ApiClient<List<CustomerAddressModel>, bool>();
                // The server's bool is the result; it stays false if the save throws.
                result = await restClient.SaveAsync(customerAddresses, $@"api/Address/SaveCustomerAddresses", true, true);
            }
            catch (Exception ex)
            {
                return result;
            }
            return result;
        }
    }
}
