/*
 * Adds an offline rule to connection-settings validation. The device id, server or port may not
 * change while the local shift is open and still holds tickets or external operations. Blank
 * stored settings, or no current shift in memory, skip the rule.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteConnectionSettingsPageModel : ConnectionSettingsPageModel
    {
        protected override async Task<bool> IsValid()
        {
            // Base validation has to pass first.
            if (!await base.IsValid()) return false;

            // These stored values are compared in CanSync with the page's DeviceId, ServerIP and
            // Port.
            var deviceId = InMemoryDataRepository.Properties.DeviceId;
            var serverIp = InMemoryDataRepository.Properties.Server;
            var port = InMemoryDataRepository.Properties.Port;

            // If any stored setting is blank, there is nothing to compare against, so the settings
            // are accepted.
            if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(serverIp) || string.IsNullOrWhiteSpace(port))
                return true;
            if (InMemoryDataRepository.CurrentShift == null) return true;
            if (!await CanSync(deviceId, serverIp, port))
            {
                // A failed sync check shows OfflineInvalidSyncInfo, because the message passed is
                // null.
                ShowInvalidSyncMsg(null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if there is any local ticket or any local external operation.
        /// </summary>
        protected async Task<bool> AnyLocalData()
        {
            if (await SqlLiteDataRepository.TicketsService.AnyTicket()) return true;
            var localExternalOperations = await SqlLiteDataRepository.ExternalOperationService.GetAllExternalOperations();
            if (localExternalOperations.Count != 0) return true;
            return false;
        }
        /// <summary>
        /// A change is rejected only when the local shift is open and has local data. For example,
        /// an open shift with one local ticket and a port that differs from the stored one gives
        /// false. The same change with no local data gives true.
        /// </summary>
        protected virtual async Task<bool> CanSync(string deviceId, string serverIp, string port)
        {
            Shift currentShift = await SqlLiteDataRepository.ShiftService.GetLocalShift();
            bool isThereOpenShift = currentShift != null && currentShift.IsOpenedShift;

            if (isThereOpenShift)
                isThereOpenShift = await AnyLocalData();

            if (isThereOpenShift && (deviceId != DeviceId || ServerIP != serverIp || Port != port))
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// A null or empty message shows OfflineInvalidSyncInfo; any other text is shown as given.
        /// </summary>
        protected override void ShowInvalidSyncMsg(string errorMessage = null)
        {
            if (string.IsNullOrEmpty(errorMessage))
                ErrorMessageRequest(AppResources.OfflineInvalidSyncInfo);
            else
                ErrorMessageRequest(errorMessage);
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
