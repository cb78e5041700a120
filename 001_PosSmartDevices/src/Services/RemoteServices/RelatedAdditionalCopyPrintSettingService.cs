/*
 * Reads a station's additional-copy print settings and writes back their print state. The read
 * uses the inherited RestClient with the station Guid as id, and the update posts the whole list
 * in one SaveAllAsync call.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.Printing;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.RelatedAdditionalCopyPrintSettingService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class RelatedAdditionalCopyPrintSettingService : DataService<RelatedAdditionalCopyPrintSetting>
    {
        public async Task<List<RelatedAdditionalCopyPrintSetting>> GetRelatedRelatedAdditionalCopyPrintSettingsAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync("api/RelatedAdditionalCopyPrintSettings/GetRelatedAdditionalCopyPrintSettings/?id=" + posGuid, true, false);
        }
        public async Task UpdateAdditionalCopyPrintState(List<RelatedAdditionalCopyPrintSetting> additionalCopies)
        {
            // Null or empty input sends no request at all, whereas OperationPermissionService
            // still posts an empty list.
            if (additionalCopies != null && additionalCopies.Count > 0)
            {
                var restClient = new ApiClient<RelatedAdditionalCopyPrintSetting, RelatedAdditionalCopyPrintSetting>();
                await restClient.SaveAllAsync(additionalCopies, "api/RelatedAdditionalCopyPrintSettings/UpdateAdditionalCopyPrintState", true);
            }
        }
    }
}
