/*
 * Wraps the customer endpoints of the remote API. Each method builds a query URL from its GUID
 * arguments, sends one request and returns the deserialized result. List calls go through the
 * RestClient inherited from DataService<Models.Customer>. Single-value calls create a fresh
 * ApiClient typed to the expected response. No state is kept between calls, so they can be made in
 * any order.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PosSmartDevices.Common;
using PosSmartDevices.PageModels.Customers;
using Newtonsoft.Json;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using RestClient.Client;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CustomerService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CustomerService : DataService<Models.Customer>
    {
        public async Task<List<Models.Customer>> GetCustomersAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync($"api/Customers/GetAllCustomers/?posGuid={posGuid}", true, false);
        }

        public async Task<List<Models.Customer>> GetSuppliersAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync($"api/Customers/GetAllSuppliers/?posGuid={posGuid}", true, false);
        }

        /// <summary>
        /// A null customerGuid is interpolated as an empty string, so the request goes out as
        /// customerGuid= with no value.
        /// </summary>
        public async Task<float> GetCustomerBalanceAsync(Guid? customerGuid)
        {
            ApiClient<Guid, float> _apiClient = new ApiClient<Guid, float>();
            return await _apiClient.GetAsync($"api/Customers/GetCustomerBalance/?customerGuid={customerGuid}", true, false);
        }

        public async Task<Models.Customer> GetCustomer(Guid customerGuid)
        {
            ApiClient<Guid, Models.Customer> _apiClient = new ApiClient<Guid, Models.Customer>();
            return await _apiClient.GetAsync($"api/Customers/GetCustomer/?customerGuid={customerGuid}");
        }

        /// <summary>
        /// Posts the parameters to one endpoint that both inserts and updates, and passes the
        /// returned AddCustomerResult back unchanged.
        /// </summary>
        public async Task<AddCustomerResult> AddOrUpdateCustomerAsync(AddCustomerParameters customer)
        {
            ApiClient<AddCustomerParameters, AddCustomerResult> _apiClient = new ApiClient<AddCustomerParameters, AddCustomerResult>();
            AddCustomerResult result = await _apiClient.SaveAsync(customer, "api/Customers/AddOrUpdateCustomer");
            return result;
        }

        /// <summary>
        /// Returns the string the server sends for this customer's blacklist lookup without
        /// interpreting it.
        /// </summary>
        public async Task<string> IsThereReasonExistInBlacklist(Guid customerGuid)
        {
            ApiClient<Guid, string> _apiClient = new ApiClient<Guid, string>();
            return await _apiClient.GetAsync($"api/Customers/IsThereReasonExistInBlacklist/?customerGuid={customerGuid}");
        }

        /// <summary>
        /// Sends a bare GET with no query string and returns the server's flag as is.
        /// </summary>
        public async Task<bool> AllowManyCustForAcc()
        {
            ApiClient<bool, bool> _apiClient = new ApiClient<bool, bool>();
            return await _apiClient.GetAsync($"api/Customers/AllowManyCustForAcc");
        }

        public async Task<bool> IsMainAccount(Guid accountGuid)
        {
            ApiClient<Guid, bool> _apiClient = new ApiClient<Guid, bool>();
            return await _apiClient.GetAsync($"api/Customers/IsMainAccount/?accountGuid={accountGuid}");
        }
    }
}
