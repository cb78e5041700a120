/*
 * Fetches the cross-sale materials configured for a POS through the inherited
 * DataService<CrossSaleMaterial> client.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.CrossSaleMaterialService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class CrossSaleMaterialService : DataService<CrossSaleMaterial>
    {
        public async Task<List<CrossSaleMaterial>> GetCrossSaleMaterialsAsync(Guid posGuid)
        {
            // Returns the server's list as it comes; exceptions are not caught here.
            return await this.RestClient.GetAllAsync($@"api/Materials/GetCrossSaleMaterials/?posGuid={posGuid}", true, false);
        }
    }
}
