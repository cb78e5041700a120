/*
 * Loads bill types from the server's api/BillTypes endpoints. A single bill type is read with the
 * inherited DataService<BillType> client, and the list for a POS is read with a separate client
 * that deserialises a List<BillType>.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.BillTypeService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class BillTypeService : DataService<BillType>
    {
        public async Task<BillType> GetBillType(Guid billTypeGuid)
        {
            // Unlike the list call below, this read passes true as its third flag and has no try
            // block, so failures reach the caller directly.
            return await this.RestClient.GetAsync($@"api/BillTypes/GetBillTypes/?billTypeGuid={billTypeGuid}", true, true);
        }

        public async Task<List<BillType>> GetBillTypeList(Guid posGuid)
        {
            try
            {
                var restClient = new ApiClient<Guid, List<BillType>>();
                string uri = $"api/BillTypes/GetByPOS/?posGuid={posGuid}";
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                // Rethrows, so the caller receives any failure of the list request.
                throw ex;
            }
        }
    }
}
