/*
 * Fetches the delivery areas of a station, and for one area whether it is defined for that station
 * and what delivery fee it carries. Each call builds a URL from posGuid and, where needed,
 * areaGuid joined by &, and no state is held between calls.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.DeliveryAreaService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class DeliveryAreaService : DataService<DeliveryArea>
    {
        public async Task<System.Collections.Generic.List<DeliveryArea>> GetDeliveryAreasAsync(Guid posGuid)
        {
            var res = await RestClient.GetAllAsync($"api/DeliveryAreas/GetDeliveryAreas/?posGuid={posGuid}", true, false);
            return res;
        }
        public async Task<bool> IsAreaDefined(Guid posGuid, Guid areaGuid)
        {
            ApiClient<Guid, bool> _apiClient = new ApiClient<Guid, bool>();
            return await _apiClient.GetAsync($"api/DeliveryAreas/IsAreaDefined/?posGuid={posGuid}&areaGuid={areaGuid}");
        }
        /// <summary>
        /// The fee is returned as the double the server sends, with no rounding or default applied.
        /// </summary>
        public async Task<double> GetDeliveryFee(Guid posGuid, Guid areaGuid)
        {
            ApiClient<Guid, double> _apiClient = new ApiClient<Guid, double>();
            return await _apiClient.GetAsync($"api/DeliveryAreas/GetDeliveryFee/?posGuid={posGuid}&areaGuid={areaGuid}");
        }
    }
}
