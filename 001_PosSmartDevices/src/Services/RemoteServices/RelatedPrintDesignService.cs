/*
 * Loads the print designs linked to a station and the list of print design types. The first call
 * goes through the inherited RestClient with the station Guid as id. The second call takes no
 * station and uses its own ApiClient.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models.PrintDesigns;
using RestClient.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.RelatedPrintDesignService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class RelatedPrintDesignService : DataService<RelatedPrintDesign>
    {
        public async Task<List<RelatedPrintDesign>> GetRelatedPrintDesignsAsync(Guid posGuid)
        {
            return await RestClient.GetAllAsync("api/RelatedPrintDesigns/GetRelatedPrintDesigns/?id=" + posGuid, true, false);
        }
        public async Task<List<PrintDesignsType>> GetPrintDesignsTypeAsync()
        {
            string url= "api/RelatedPrintDesigns/GetAllPrintDesignsType";
            var restClient = new ApiClient<bool, List<PrintDesignsType>>();
            return await restClient.GetAsync(url, true, false);
        }
    }
}
