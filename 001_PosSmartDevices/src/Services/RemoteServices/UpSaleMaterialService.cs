/*
 * Fetches the up-sale materials for one POS from the server's materials API; the POS GUID goes
 * into the query string and the list is returned as the client delivers it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Models;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.UpSaleMaterialService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class UpSaleMaterialService : DataService<UpSaleMaterial>
    {
        public async Task<List<UpSaleMaterial>> GetUpSaleMaterialsAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync(string.Format("api/Materials/GetUpSaleMaterials/?posGuid={0}", posGuid), true, false);
        }
    }
}
