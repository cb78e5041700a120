/*
 * Fetches a station's POS users and its supervisors through the inherited RestClient. Each is one
 * GET that appends the station Guid as the id parameter.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.PosEmployeeService))]
namespace PosSmartDevices.Services.RemoteServices
{
    #region                                   --- USING ---

    using Acr.UserDialogs;
    using Common;
    using Data;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    #endregion

    public class PosEmployeeService : DataService<PosEmployee>
    {
        public async Task<List<PosEmployee>> GetPosUsersAsync(Guid posGuid)
        {
           
            return await RestClient.GetAllAsync("api/POSEmployees/GetAllPOSUsers/?id=" + posGuid, true, false);
        }

        /// <summary>
        /// Uses the same endpoint shape as GetPosUsersAsync, and only the action name differs.
        /// </summary>
        public async Task<List<PosEmployee>> GetSuperVisors(Guid stationGuid)
        {

            return await RestClient.GetAllAsync("api/POSEmployees/GetAllSuperVisors/?id=" + stationGuid, true, false);
        }
    }
}
