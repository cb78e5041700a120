/*
 * Wraps a single SyncProgress popup so callers can drive it in order: Start shows it, StartSync
 * adds a step for each sync task, ErrorSync marks the current step failed, and EndSync settles the
 * run. Each call forwards to the same page instance.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.MarkupExtensions;
using PosSmartDevices.Utilities;
using System.Threading.Tasks;
namespace PosSmartDevices.Controls.Progress
{
    public class Progress
    {
        SyncProgress _syncProgress;
        public Progress()
        {
            _syncProgress = new SyncProgress();
        }

        public async Task Start()
        {
            await _syncProgress.ShowPopupPageAsync(_syncProgress);
        }

        public async Task StartSync(SynchronizationOptionType syncOptionType)
        {
            await _syncProgress.StartSync(syncOptionType);
        }
        public void ErrorSync(string errorMsg)
        {
            _syncProgress.ErrorSync(errorMsg);
        }
        public async Task EndSync(bool closeSyncProgressOnSyncComplete)
        {
            await _syncProgress.Completed(closeSyncProgressOnSyncComplete);
        }
    }

}
