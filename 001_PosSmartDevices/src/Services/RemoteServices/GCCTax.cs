/*
 * Fetches the tax codes and tax locations of a station from two POSShifts endpoints. Each method
 * builds a GET URL from posGuid with a new ApiClient and returns the deserialized list. Exceptions
 * are caught and thrown again, so failures reach the caller.
 */
using RestClient.Client;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PosSmartDevices.Common;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.GCCTax))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class GCCTax : DataService<GCCTaxLocation>
    {
        /// <summary>
        /// The whole list is deserialized as one value through GetAsync, not GetAllAsync.
        /// </summary>
        public async Task<List<GCCTaxCode>> GetGCCTaxCodeList(Guid posGuid)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<GCCTaxCode>>();
                string uri = $"api/POSShifts/GetGCCTaxCode/?posGuid={posGuid}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<List<GCCTaxLocation>> GetGCCLocationList(Guid posGuid)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<GCCTaxLocation>>();
                string uri = $"api/POSShifts/GetGCCLocation/?posGuid={posGuid}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
