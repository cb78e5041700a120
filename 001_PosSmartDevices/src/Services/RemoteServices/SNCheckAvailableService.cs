/*
 * Asks the server whether a serial number can be used for a given point of sale, material and
 * ticket type, and turns any failure into a refusal.
 */
using PosSmartDevices.Enum;
using RestClient.Client;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.SNCheckAvailableService))]
namespace PosSmartDevices.Services.RemoteServices
{
    public class SNCheckAvailableService
    {
        public async Task<SNAvailableStatus> CheckAvailable(Guid posGuid, Guid matGuid, int ticketType, string sn)
        {
            var restClient = new ApiClient<SNAvailableStatus, SNAvailableStatus>();
            // Because the result starts as NotAvailable, a request that throws skips the
            // assignment and the catch returns NotAvailable, so a lost connection never reports
            // the serial as usable.
            SNAvailableStatus result = SNAvailableStatus.NotAvailable;
            try
            {
                // The GUIDs go into the query in their default hyphenated form, and the serial is
                // placed as given.
                var controller = $"api/Materials/SNCheckAvailable/?posGuid={posGuid}&matGuid={matGuid}&ticketType={ticketType}&sn={sn}";
                result = await restClient.GetAsync(controller, true, true);

                return result;
            }
            catch (Exception ex)
            {
                return result; ;
            }
        }
    }
}
