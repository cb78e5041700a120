/*
 * Reads a station's material inventory, its inventory stores and the number of those stores from
 * api/MaterialsInventory. Each method builds its own ApiClient and hands back the GetAsync task
 * without awaiting it. The catch blocks therefore only see exceptions thrown while creating the
 * client, formatting the URL or starting the call. Errors carried by the returned task reach
 * whoever awaits it, and if the synchronous part throws, the method returns null instead of a
 * task.
 */
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PosSmartDevices.Models.Reports;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.MaterialsInventoryService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class MaterialsInventoryService
    {
        public Task<List<MaterialsInventoryModel>> GetInventory(Guid stationGUID, bool waitingState,bool inDeliveryState)
        {
            try
            {
                var service = new ApiClient<Guid, List<MaterialsInventoryModel>>();
                // The two bool flags appear as True or False in the query string.
                var url = $"api/MaterialsInventory/GetInventory?stationGUID={stationGUID}&waitingState={waitingState}&inDeliveryState={inDeliveryState}";
                return service.GetAsync(url, true, true);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public Task<List<MaterialsInventoryStoreModel>> GetInventoryStores(Guid stationGUID)
        {
            try
            {
                var service = new ApiClient<Guid, List<MaterialsInventoryStoreModel>>();
                var url = $"api/MaterialsInventory/GetStores?stationGUID={stationGUID}";
                return service.GetAsync(url, true, true);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public Task<int> GetNumberStationStores(Guid stationGUID)
        {
            try
            {
                var service = new ApiClient<Guid, int>();
                var url = $"api/MaterialsInventory/GetNumberStationStores?stationGUID={stationGUID}";
                return service.GetAsync(url, true, true);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
