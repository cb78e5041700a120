/*
 * Connection settings page for mixed mode, using the mixed-mode service switch handler. CanSync
 * refuses a sync when the device id, server IP or port differ from the stored values and local
 * data still exists. In every other case it runs ShiftService.DeleteAll and returns that result.
 */
using System;
using System.Threading.Tasks;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.PageModels.SqlLiteViewModels;

namespace PosSmartDevices.PageModels.MixedModeViewModels
{
    public class MixModeConnectionSettingsPageModel : SqlLiteConnectionSettingsPageModel
    {
        public MixModeConnectionSettingsPageModel()
        {
            ServiceHandler = new Utilities.MixModeServiceSwitchHandler();
        }

        protected override async Task< bool> CanSync(string deviceId, string serverIp,string port)
        {
            bool result = false;
            if (deviceId != DeviceId
                || serverIp != ServerIP
                || port != Port
                )
            {
                // A changed connection with local data returns false before anything is deleted.
                // An unchanged connection skips the check and still clears shifts.
                if (await AnyLocalData())
                    return result;
            }
            result = await ShiftService.DeleteAll();
            return result;
        }
        protected override void ShowInvalidSyncMsg(string errorMessage = null)
        {
            // A null or empty message falls back to the mixed-mode invalid-sync resource text.
            if (string.IsNullOrEmpty(errorMessage))
                ErrorMessageRequest(Resources.AppResources.MixModeInvalidSyncInfo);
            else
                ErrorMessageRequest(errorMessage);
        }

    }
}
