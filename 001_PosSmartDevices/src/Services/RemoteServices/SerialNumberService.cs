/*
 * Checks whether a serial number of a material was returned, and lists the serial numbers used
 * during a shift. The check builds its own bool ApiClient. The shift lookup uses the RestClient
 * inherited from a base class typed on a list of SNTempInserted.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.SerialNumberService))]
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
    using Xamarin.Forms;

    #endregion

    public class SerialNumberService : DataService<List<SNTempInserted>>
    {
        public async Task<bool> CheckReturnedSerialNumberAsync(Guid MaterialGuid, string sn)
        {
            var restClient = new ApiClient<bool, bool>();
            return await restClient.GetAsync("api/Tickets/CheckReturnedSerialNumber/?MaterialGuid=" + MaterialGuid + "&sn=" + sn 
         , true, true);
        }

        public async Task<List<SNTempInserted>> GetUsedSerialNumbersInShift(Guid shiftGuid)
        {
            return await RestClient.GetAsync("api/Materials/GetUsedSerialNumbersInShift/?shiftGuid=" + shiftGuid, true, false);
        }
    }
}
