/*
 * Fetches the coding information for one station from api/CodingInfo as a single CodingInfoModel
 * and passes any failure on to the caller.
 */
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CodingInfoService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CodingInfoService
    {
        public async Task<CodingInfoModel> GetCodingInfo(Guid stationGuid)
        {
            try
            {
                var restClient = new ApiClient<Guid, CodingInfoModel>();
                string uri = $@"api/CodingInfo/GetCodingInfo/?stationGuid={stationGuid}";
                // The result is one object, not a list; the station GUID is its only input.
                return await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
