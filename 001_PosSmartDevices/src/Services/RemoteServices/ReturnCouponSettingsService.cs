/*
 * Fetches the return-coupon settings that apply to one station in a single GET and hands back the
 * list. The assembly attribute registers the class with Xamarin.Forms DependencyService so callers
 * can resolve it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using RestClient.Client;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ReturnCouponSettingsService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ReturnCouponSettingsService : DataService<StationReturnCouponSetting>
    {
        public async Task<List<StationReturnCouponSetting>> GetRelatedReturnCouponSettings(Guid stationGuid)
        {
            // There is no try/catch here, so a failed request reaches the caller as an exception.
            var x = await RestClient.GetAllAsync($"api/StationReturnCouponSettings/GetRelatedReturnCouponSettings?stationGuid={stationGuid}", true, false);
            return x;
        }
    }
}
