/*
 * Talks to the device endpoints that link a handheld to a point-of-sale station. They list
 * stations for a device, register it, mark it active, and read or store the connection ID of the
 * active device. Most calls pack their arguments into a RequestParameter and post it with
 * SaveAsync, even when they only read data. Except for DeviceRegister, each method catches any
 * exception and returns its starting value (null, false or an empty string). So such a result can
 * also mean the request threw. Unlike the other services here, it has no base class and creates a
 * new ApiClient per call.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PosSmartDevices.Models;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using Newtonsoft.Json;
using RestClient.Client;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.DeviceInfoService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class DeviceInfoService
    {
        /// <summary>
        /// Posts the whole DeviceInfo to the getpos endpoint; data stays null if the call throws.
        /// </summary>
        public async Task<List<PosCard>> GetPOSList(DeviceInfo deviceInfo)
        {
            List<PosCard> data = null;
            try
            {
                ApiClient<DeviceInfo, List<PosCard>> _apiClient = new ApiClient<DeviceInfo, List<PosCard>>();
                string uri = "api/device/getpos";
                data = await _apiClient.SaveAsync(deviceInfo, uri);
            }
            catch (Exception ex)
            {
            }
            return data;
        }

        /// <summary>
        /// There is no try/catch here, so network or server errors reach the caller.
        /// </summary>
        public async Task<RegisterDevicePOSStationResponse> DeviceRegister(DeviceInfo deviceInfo)
        {
            string url = "api/device/register";
            ApiClient<DeviceInfo, RegisterDevicePOSStationResponse> _apiClient = new ApiClient<DeviceInfo, RegisterDevicePOSStationResponse>();
            return await _apiClient.SaveAsync(deviceInfo, url);
        }

        public async Task<bool> SetDeviceIsActive(string deviceId, Guid stationGuid)
        {
            bool result = false;
            try
            {
                // Only DeviceId and PosGuid are set; the other RequestParameter fields keep their
                // defaults.
                RequestParameter deviceInfo = new RequestParameter();
                deviceInfo.DeviceId = deviceId;
                deviceInfo.PosGuid = stationGuid;

                ApiClient<RequestParameter, bool> _apiClient = new ApiClient<RequestParameter, bool>();
                string url = "api/device/SetDeviceIsActive";
                result = await _apiClient.SaveAsync(deviceInfo, url);

            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Sends only the station GUID and returns an empty string when the call throws.
        /// </summary>
        public async Task<string> GetActiveDeviceConnectionID(Guid stationGuid)
        {
            string result = string.Empty;
            try
            {
                RequestParameter deviceInfo = new RequestParameter();
                deviceInfo.PosGuid = stationGuid;

                ApiClient<RequestParameter, string> _apiClient = new ApiClient<RequestParameter, string>();
                string url = "api/device/GetActiveDeviceConnectionID";
                result = await _apiClient.SaveAsync(deviceInfo, url);

            }
            catch (Exception ex)
            {
            }
            return result;
        }

        public async Task<bool> SetDeviceConnectionID(string deviceId, string deviceConnectionId, Guid stationGuid)
        {
            bool result = false;
            try
            {
                RequestParameter deviceInfo = new RequestParameter();
                deviceInfo.DeviceId = deviceId;
                // The connection ID travels in the strFld1 field of RequestParameter, the same
                // slot ManageSwitchDevices uses for it.
                deviceInfo.strFld1 = deviceConnectionId;
                deviceInfo.PosGuid = stationGuid;

                ApiClient<RequestParameter, bool> _apiClient = new ApiClient<RequestParameter, bool>();
                string url = "api/device/SetDeviceConnectionID";
                result = await _apiClient.SaveAsync(deviceInfo, url);

            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Unlike the other lookups here, this one is a GET with the station GUID in the query
        /// string.
        /// </summary>
        public async Task<string> GetActiveDeviceID(Guid stationGUID)
        {
            string result = string.Empty;
            try
            {
                ApiClient<Guid, string> _apiClient = new ApiClient<Guid, string>();
                string uri = $"api/device/GetActiveDeviceID?stationGUID={stationGUID}";
                result = await _apiClient.GetAsync(uri);
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Sends device ID, connection ID, station and shift together in one post and returns false
        /// on any exception.
        /// </summary>
        public async Task<bool> ManageSwitchDevices(string deviceId, string deviceConnectionId, Guid stationGuid, Guid shiftGuid)
        {
            bool result = false;
            try
            {
                RequestParameter deviceInfo = new RequestParameter();
                deviceInfo.DeviceId = deviceId;
                deviceInfo.strFld1 = deviceConnectionId;
                deviceInfo.PosGuid = stationGuid;
                deviceInfo.ShiftGuid = shiftGuid;

                ApiClient<RequestParameter, bool> _apiClient = new ApiClient<RequestParameter, bool>();
                string url = "api/device/ManageSwitchDevices";
                result = await _apiClient.SaveAsync(deviceInfo, url);

            }
            catch (Exception ex)
            {
            }
            return result;
        }
    }
}
