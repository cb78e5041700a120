/*
 * Saves return coupons in a batch and looks coupons up by code and type under api/ReturnCoupon.
 * SaveReturnCoupons reports its outcome as a string instead of throwing, while the two lookups let
 * errors propagate.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Enum;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.ReturnCouponsService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class ReturnCouponsService : DataService<POSSDReturnCoupon>
    {
       /// <summary>
       /// Returns an empty string when the list is null or empty or the save succeeds, and returns
       /// the exception message when SaveAllAsync throws.
       /// </summary>
       public async Task<string> SaveReturnCoupons(List<POSSDReturnCoupon> returnCoupons)
       {
            string resultMessage = string.Empty;
            try
            {
                if (returnCoupons == null || !returnCoupons.Any())
                    return resultMessage;

                var restClient = new ApiClient<POSSDReturnCoupon, bool>();
                await restClient.SaveAllAsync(returnCoupons, "api/ReturnCoupon/SaveReturnCoupons", true);
            }
            catch (Exception ex)
            {
                resultMessage = ex.Message;
            }
            return resultMessage;
        }

        public async Task<ReturnCouponResult> GetCoupon(string couponCode, CouponType couponType)
        {
            var restClient = new ApiClient<string, ReturnCouponResult>();
            // couponType is formatted by its enum name, and couponCode is inserted as given.
            var uri = $"api/ReturnCoupon/GetCoupon?couponCode={couponCode}&couponType={couponType}";
            return await restClient.GetAsync(uri, true, true);
        }

        public async Task<List<POSSDReturnCoupon>> GetDuplicatedCoupon(string couponCode, CouponType couponType)
        {
            var restClient = new ApiClient<string, List<POSSDReturnCoupon>>();
            // Sends the same query shape as GetCoupon to the GetDuplicatedCoupon action and reads
            // the reply as a list of coupons.
            var uri = $"api/ReturnCoupon/GetDuplicatedCoupon?couponCode={couponCode}&couponType={couponType}";
            return await restClient.GetAsync(uri, true, true);
        }

    }
}
