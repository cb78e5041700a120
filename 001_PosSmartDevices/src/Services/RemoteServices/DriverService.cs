/*
 * Reads the drivers of a station and checks one driver's account flag. GetDriversAsync uses the
 * RestClient inherited from DataService<Driver>, while the other two methods create an ApiClient
 * per call.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Models.Orders;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.DriverService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class DriverService : DataService<Driver>
    {
        public async Task<System.Collections.Generic.List<Driver>> GetDriversAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync($"api/Driver/GetDrivers/?posGuid={posGuid}", true, false);
        }
        /// <summary>
        /// ApiClient is typed with Driver as its response item, so GetAllAsync yields a list of
        /// Driver, fetched from a different endpoint than GetDriversAsync.
        /// </summary>
        public async Task<System.Collections.Generic.List<Driver>> GetAvailableDrivers(Guid posGuid)
        {
            var _apiClient = new ApiClient<Guid, Driver>();
            return await _apiClient.GetAllAsync($"api/Driver/GetAvailableDrivers/?posGuid={posGuid}");
        }
        /// <summary>
        /// Any exception is caught and false, the same value as the default, is returned, so a
        /// failed request reads as a false flag.
        /// </summary>
        public async Task<bool> CheckMinusAccountBalance(Guid driverGuid)
        {
            var _apiClient = new ApiClient<Guid, bool>();
            bool result = false;
            try
            {
                string uri = $"api/Driver/CheckMinusAccountBalance/?driverGuid={driverGuid}";
                result = await _apiClient.GetAsync(uri);
            }
            catch (Exception ex)
            {
                return result;
            }
            return result;
        }
    }
}
