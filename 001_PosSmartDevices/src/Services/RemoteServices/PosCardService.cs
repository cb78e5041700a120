/*
 * Registers a PosCard data service with DependencyService. It adds no members and relies entirely
 * on what it inherits from DataService.
 */
[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.RemoteServices.PosCardService))]
namespace PosSmartDevices.Services.RemoteServices
{
    #region                                   --- USING ---

    using Acr.UserDialogs;
    using Common;
    using Data;
    using Models;
    using RestClient.Client;
    using Xamarin.Forms;

    #endregion

    public class PosCardService : DataService<PosCard>
    {
    }
}
