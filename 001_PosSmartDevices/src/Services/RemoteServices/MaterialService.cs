/*
 * Loads a station's materials from the server page by page and reports material sync progress back
 * to it. GetMaterialsAsync sends a GET with the paging values in the query string through the
 * inherited RestClient. The other paged loads and the sync update instead post a RequestParameter
 * body via SaveAsync. Those body-based methods fill the generic fields of RequestParameter by
 * position, and they attach the current device identifier when the in-memory repository knows the
 * device. CheckMatPrices is a separate GET that returns a flag.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.MaterialService))]
namespace PosSmartDevices.Services.RemoteServices
{
    #region                                   --- USING ---

    using Acr.UserDialogs;
    using Common;
    using Data;
    using Models;
    using RestClient.Client;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    #endregion
    public class MaterialService : DataService<Material>
    {
        /// <summary>
        /// PageSize and PageIndex go straight into the query string. GetMaterialsOld and
        /// GetMaterials post to this same path.
        /// </summary>
        public async Task<List<Material>> GetMaterialsAsync(Guid posGuid, int PageSize, int PageIndex)
        {
            return await RestClient.GetAllAsync(
                $"api/Materials/GetAllMaterials/?id={posGuid}&PageSize={PageSize}&PageIndex={PageIndex}", true, true);
        }

        public async Task<List<Material>> GetMaterialsOld(Guid posGuid, int PageSize, int PageIndex)
        {
            var parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            // intFld1 carries the page size and intFld2 the page index. GetMaterials and
            // GetMaterialNewList use the same positions.
            parameter.intFld1 = PageSize;
            parameter.intFld2 = PageIndex;
            var restClient = new ApiClient<RequestParameter, List<Material>>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            // When no current device is known, DeviceId keeps the default that RequestParameter
            // gives it, and the request is still sent.
            DeviceInfo currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/Materials/GetAllMaterials", true, false);
            return result;
        }

        /// <summary>
        /// Posts the same body to the same endpoint as GetMaterialsOld, but deserializes the reply
        /// as StationMaterials instead of a bare list.
        /// </summary>
        public async Task<StationMaterials> GetMaterials(Guid posGuid, int PageSize, int PageIndex)
        {
            var parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.intFld1 = PageSize;
            parameter.intFld2 = PageIndex;
            var restClient = new ApiClient<RequestParameter, StationMaterials>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            DeviceInfo currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/Materials/GetAllMaterials", true, false);
            return result;
        }

        public async Task<bool> CheckMatPrices(Guid posGuid)
        {
            var rstclient = new ApiClient<Material, bool>();
            return await rstclient.GetAsync("api/Materials/CheckMatPrices/?id=" + posGuid.ToString(), true, false);
        }

        public async Task<List<Material>> GetMaterialNewList(Guid posGuid, int PageSize, int PageIndex,string dataAction)
        {
            var parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.intFld1 = PageSize;
            parameter.intFld2 = PageIndex;
            // strFld1 carries the dataAction text alongside the paging fields.
            parameter.strFld1 = dataAction;
            var restClient = new ApiClient<RequestParameter, List<Material>>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            DeviceInfo currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/Materials/GetMaterialNewList", true, false);
            return result;
        }

        /// <summary>
        /// Uses strFld1 for dataAction and bFld1 for the completion flag, and sets no paging
        /// fields.
        /// </summary>
        public async Task<bool> UpdateMaterialSyncStatus(Guid posGuid, string dataAction,bool isSyncCompleted)
        {
            var parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.strFld1 = dataAction;
            parameter.bFld1 =isSyncCompleted;
            var restClient = new ApiClient<RequestParameter, bool>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            DeviceInfo currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/Materials/UpdateMaterialSyncStatus", true, false);
            return result;
        }
    }
}
