/*
 * Refreshes station data. SyncStationInfo asks the shared in-memory repository to fetch the POS
 * card for this device, server and port. Only on success does it initialize both
 * external-operation services and reload data from SQLite.
 */
using PosSmartDevices.Data;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using System;
using System.Threading.Tasks;

namespace PosSmartDevices.Common
{
    public static class Synchronizer
    {
        static Acr.UserDialogs.IUserDialogs Dialogs = Acr.UserDialogs.UserDialogs.Instance;

        static InMemoryDataRepository inMemoryDataRepository;

        /// <summary>
        /// Caches the repository singleton once, so both methods work on the same instance.
        /// </summary>
        static Synchronizer()
        {
            inMemoryDataRepository = InMemoryDataRepository.GetInMemoryDataRepository();
        }

        public static async Task<bool> SyncStationInfo(SynchronizationOptions syncOptions)
        {
            try
            {

                bool isSuccess = false;

                isSuccess = await inMemoryDataRepository.FetchPosCardInfo(Configuration.DeviceId, Configuration.ServerName, Configuration.Port, syncOptions);
                if (isSuccess)
                    SetDataInInMemoryDataRepository();

                return isSuccess;
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user as an alert and reported as false instead of
                // propagating.
                await AlertManager.DisplayAlert(AppResources.Error, ex.Message, string.Empty, AppResources.Ok);
                return false;
            }
        }

        static void SetDataInInMemoryDataRepository()
        {
            // Both external-operation services are initialized before FetchDataFromSqlLite runs.
            DataRepository.ExternalOperationService.Initialize();
            SqlLiteDataRepository.ExternalOperationService.Initialize();
            inMemoryDataRepository.FetchDataFromSqlLite();
        }
    }
}
