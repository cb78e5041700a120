/*
 * Reads product groups for a station, either in one call or page by page, and reports to the
 * server whether a group sync has finished. GetGroupsAsync uses the inherited RestClient and sends
 * the station GUID as id. The paged call and the status call both pack their arguments into a
 * RequestParameter, add the current device ID when one is known, and post it with SaveAsync.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.GroupService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class GroupService : DataService<Group>
    {
        public async Task<System.Collections.Generic.List<Group>> GetGroupsAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync($"api/POSRelatedGroups/GetAllGroups/?id={posGuid}", true, false);
        }



        /// <summary>
        /// Paging values travel in generic fields: intFld1 holds PageSize, intFld2 holds PageIndex
        /// and strFld1 holds dataAction. For example, PageSize 50 and PageIndex 3 are sent as
        /// intFld1 50 and intFld2 3, and the server decides how the index is counted.
        /// </summary>
        public async Task<System.Collections.Generic.List<Group>> GetGroupNewList(Guid posGuid, int PageSize, int PageIndex, string dataAction)
        {
            RequestParameter parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.intFld1 = PageSize;
            parameter.intFld2 = PageIndex;
            parameter.strFld1 = dataAction;

            ApiClient<RequestParameter, System.Collections.Generic.List<Group>> restClient = new ApiClient<RequestParameter, System.Collections.Generic.List<Group>>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            // Without a current device, DeviceId is left unset and the request is still sent.
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/POSRelatedGroups/GetGroupNewList", true, false);

            return result;
        }
        /// <summary>
        /// Reuses strFld1 for dataAction, as GetGroupNewList does, and carries the completion flag
        /// in bFld1.
        /// </summary>
        public async Task<bool> UpdateGroupSyncStatus(Guid posGuid, string dataAction, bool isSyncCompleted)
        {
            RequestParameter parameter = new RequestParameter();
            parameter.PosGuid = posGuid;
            parameter.strFld1 = dataAction;
            parameter.bFld1 = isSyncCompleted;

            ApiClient<RequestParameter, bool> restClient = new ApiClient<RequestParameter, bool>();
            InMemoryDataRepository inmemoryData = InMemoryDataRepository.GetInMemoryDataRepository();

            var currentDevice = inmemoryData.GetCurrentDeviceInfo();
            if (currentDevice != null)
                parameter.DeviceId = currentDevice.DeviceIdentifier;

            var result = await restClient.SaveAsync(parameter, "api/POSRelatedGroups/UpdateGroupSyncStatus", true, false);
            return result;
        }
    }
}
