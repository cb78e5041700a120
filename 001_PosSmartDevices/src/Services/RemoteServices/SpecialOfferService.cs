/*
 * Talks to the special-offer endpoints: loads the offers related to a station, reads how much of
 * an offer remains and how many times it has been applied, and reports which offers a POS has
 * synchronised. None of these methods catch errors, so a failed request reaches the caller as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using RestClient.Client;
using PosSmartDevices.Models.SpecialOffers;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.SpecialOfferService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class SpecialOfferService : DataService<SpecialOffer>
    {
        public async Task<List<SpecialOffer>> GetRelatedSpecialOffer(Guid stationGuid)
        {
            var x = await RestClient.GetAllAsync($"api/SpecialOffer/GetRelatedSpecialOffers?stationGuid={stationGuid}", true, false);
            return x;
        }

        public async Task<float> GetAvailableOfferQty(Guid offerGuid)
        {
            var restClient = new ApiClient<Guid,float>();
            var x = await restClient.GetAsync($"api/SpecialOffer/GetAvailableOfferQty?offerGuid={offerGuid}", true, true);
            return x;
        }
        /// <summary>
        /// The method name differs from the endpoint it calls, which is GetCountOfOfferApplied.
        /// </summary>
        public async Task<int> GetAvailableCountOfOfferToApplied(Guid offerGuid)
        {
            var restClient = new ApiClient<Guid, int>();
            var x = await restClient.GetAsync($"api/SpecialOffer/GetCountOfOfferApplied?offerGuid={offerGuid}", true, true);
            return x;
        }

        /// <summary>
        /// Builds one SpecialOfferParameters per offer, pairing the offer's GUID with posGuid, and
        /// sends them together in one SaveAllAsync; three offers give one request carrying three
        /// entries.
        /// </summary>
        public async Task UpdateOfferSyncState(List<SpecialOffer> specialOffers,Guid posGuid)
        {
            var specialOfferParams = new List<SpecialOfferParameters>();
            // A null list sends nothing, and an empty list builds no parameters, so the count
            // check below skips the request too.
            if (specialOffers != null)
            {
                foreach(var specialOffer in specialOffers)
                {
                    var specialOfferParam = new SpecialOfferParameters(specialOffer.GUID, posGuid);
                    specialOfferParams.Add(specialOfferParam);
                }
                if (specialOfferParams != null && specialOfferParams.Count> 0)
                {
                    var restClient = new ApiClient<SpecialOfferParameters, SpecialOfferParameters>();
                    await restClient.SaveAllAsync(specialOfferParams, "api/SpecialOffer/UpdateOfferSyncState", false);
                }
            }
        }
    }
}
