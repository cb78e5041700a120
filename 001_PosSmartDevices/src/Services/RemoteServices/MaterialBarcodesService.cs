/*
 * Fetches the barcodes of the materials related to a station in one GET through the RestClient
 * inherited from DataService<MatExBarcode>, and returns the list without caching it.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.MaterialBarcodesService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class MaterialBarcodesService : DataService<MatExBarcode>
    {
        public async Task<System.Collections.Generic.List<MatExBarcode>> GetMaterialsBarcodesAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync($"api/Materials/GetRelatedMaterialsBarcodes/?posGuid={posGuid}", true, false);
        }
    }
}
