/*
 * Loads a POS's collective groups and their items from api/POSRelatedGroups. Group details come
 * through the inherited DataService<CollectiveGroup> client, and items come through a separate
 * client that returns null when the request fails.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CollectiveGroupService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CollectiveGroupService : DataService<CollectiveGroup>
    {
        public async Task<List<CollectiveGroup>> GetCollectiveGroupsAsync(Guid posGuid)
        {
            return await this.RestClient.GetAllAsync($@"api/POSRelatedGroups/GetCollectiveGroupsDetails/?posGuid={posGuid}", true, false);
        }
        public async Task<List<CollectiveGroupItemModel>> GetCollectiveGroupItem(Guid posGuid)
        {
            List<CollectiveGroupItemModel> data = null;

            try
            {
                var restClient = new ApiClient<Guid, List<CollectiveGroupItemModel>>();
                // The POS GUID is sent under the query name id, not posGuid.
                string uri = $@"api/POSRelatedGroups/GetCollectiveGroupItem/?id={posGuid}";
                data = await restClient.GetAsync(uri, true, false);
            }
            catch (Exception ex)
            {

            }
            // Stays null if the request throws, so null means failure or no data and callers must
            // guard for it.
            return data;
        }
    }
}
