/*
 * Fetches the salesmen assigned to a station with one GET through the inherited RestClient,
 * passing the station Guid as StationGUID. No state is kept between calls.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.SalesmanService))]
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

    public class SalesmanService : DataService<Salesman>
    {
        public async Task<List<Salesman>> GetPosSalesmen(Guid stationGUID)
        {
            return await RestClient.GetAllAsync("api/Salesman/GetPOSSalesmen/?StationGUID=" + stationGUID, true, false);
        }

    }
}
