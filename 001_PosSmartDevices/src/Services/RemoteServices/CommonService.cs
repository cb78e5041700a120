/*
 * Checks whether the server is reachable and talks to a device-authentication server to validate a
 * device, register it and list product plans. The availability check uses the configured server
 * root and timeout, while the three device calls take their base URL from
 * DeviceInfo.DeviceAuthenticationURL, so that server can differ from the main one. Validation and
 * registration let exceptions reach the caller, and the plan list turns them into null.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Utilities;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CommonService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CommonService
    {
        /// <summary>
        /// Returns true when the server answers, false on timeout or any other exception; a
        /// progress bar is shown only when requested.
        /// </summary>
        public async Task<bool> IsAvailable(bool showProgressBar = false)
        {
            HttpJsonClient httpClient = new HttpJsonClient();
            ProgressBarManger progressBarManager = null;
            try
            {
                if (showProgressBar)
                {
                    progressBarManager = new ProgressBarManger();
                    progressBarManager.ShowProgressBar("checking service....");                       
                }


                // The timeout is a number of seconds, for example 30 gives a 30-second limit; when
                // it expires the call throws and the catch returns false.
                httpClient.Timeout = new TimeSpan(0, 0, Configuration.TimeoutInSeconds);
                var response = await httpClient.GetAsync(Configuration.ServerRootUrl + "api/Common/IsAvailable");

                if (showProgressBar && progressBarManager != null)
                    progressBarManager.HideProgressBar();
                
                // A 426 Upgrade Required response also counts as available, since it shows the
                // server is up.
                return response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.UpgradeRequired;

            }
            catch (Exception ex)
            {
                // The progress bar is hidden on the failure path too, so it does not stay on
                // screen after an exception.
                if (showProgressBar && progressBarManager != null)
                    progressBarManager.HideProgressBar();
                return false;
            }
        }

        public async Task<DeviceAuthResponse> DeviceIsValid(DevicePOS device)
        {
            // The base URL must already end with a slash, because the path is appended directly.
            string url = device.DeviceInfo.DeviceAuthenticationURL +  "api/device/authenticate";

            var restClient = new ApiClient<DevicePOS, DeviceAuthResponse>();
            // Posts the device and returns the server's DeviceAuthResponse; there is no catch, so
            // callers handle failures.
            return await restClient.SaveAsync(device, url, false, false);
        }
        public async Task<RegisterDeviceResponse> DeviceRegister(DeviceInfo deviceInfo)
        {
            string url = deviceInfo.DeviceAuthenticationURL + "api/device/register";

            var restClient = new ApiClient<DeviceInfo, RegisterDeviceResponse>();
            // Posts the device info to the register route; it differs from DeviceIsValid only in
            // the route, the types and the third flag.
            return await restClient.SaveAsync(deviceInfo, url, false, true);
        }
        public async Task<List<ProductPlan>> GetProductPlan(DeviceInfo deviceInfo)
        {
            var restClient = new ApiClient<long, ProductPlanResponse>();
            List<ProductPlan> data = null;
            try
            {
                string url = deviceInfo.DeviceAuthenticationURL + "api/ProductPlan/MobileList";
                // The response is a ProductPlanResponse wrapper; only its Data list is returned.
                var response = await restClient.GetAsync(url, false, true);
                if (response.Data != null && response.Data != null)
                    data = response.Data;
            }
            catch (Exception ex)
            {

            }

            // Null when Data is null or when anything throws, including a null response.
            return data;
        }

    }
}
