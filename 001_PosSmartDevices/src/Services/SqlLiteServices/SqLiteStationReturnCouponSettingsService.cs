/*
 * Reads every stored station return coupon setting from SQLite as a list, and registers the
 * service with Xamarin.Forms DependencyService through the assembly attribute.
 */
using System.Collections.Generic;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqLiteStationReturnCouponSettingsService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqLiteStationReturnCouponSettingsService : SqlLiteDataService<StationReturnCouponSetting>
    {
        public  List<StationReturnCouponSetting> GetReturnCouponSettings()
        {
            return Connection.Table<StationReturnCouponSetting>().ToList();
        }
    }
}
