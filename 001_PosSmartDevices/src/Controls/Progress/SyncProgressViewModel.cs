/*
 * Holds the list of sync steps shown in the progress popup and counts how many ended in success or
 * failure. Each StartSync first settles the previous step and then appends a new in-progress step.
 * ErrorSync marks the latest step failed, and Completed settles it and enables the done button. A
 * step that has failed stays failed, so settling it later keeps its error text. The failure count
 * drives the error message and the height of its grid row.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace PosSmartDevices.Controls.Progress
{
    public class SyncProgressViewModel : ViewModelBase
    {
        #region Properties
        ObservableCollection<SynchronizationOptionDetails> _synchronizationOptionCollection = new ObservableCollection<SynchronizationOptionDetails>();
        public ObservableCollection<SynchronizationOptionDetails> SynchronizationOptionCollection
        {
            get => _synchronizationOptionCollection;
            set => SetProperty(ref _synchronizationOptionCollection, value);
        }

        bool _isDoneButtonEnable = false;
        public bool IsDoneButtonEnable
        {
            get => _isDoneButtonEnable;
            set => SetProperty(ref _isDoneButtonEnable, value);
        }

        int _totalSucssesSyncCount = 0;
        public int TotalSucssesSyncCount
        {
            get => _totalSucssesSyncCount;
            set => SetProperty(ref _totalSucssesSyncCount, value);
        }

        int _totalFailedSyncCount = 0;
        public int TotalFailedSyncCount
        {
            get => _totalFailedSyncCount;
            set
            {
                SetProperty(ref _totalFailedSyncCount, value);
                // SyncErrorMsg and ErrorMsgRowHeight are computed from this count, so their change
                // is raised here for bindings to re-read them.
                OnPropertyChanged(nameof(SyncErrorMsg));
                OnPropertyChanged(nameof(ErrorMsgRowHeight));
            }
        }

        public GridLength ErrorMsgRowHeight
        {
            // With no failures the row is a zero-height absolute row, which hides the message; any
            // failure gives the row 0.13 of the star space.
            get => TotalFailedSyncCount != 0 ? new GridLength(0.13, GridUnitType.Star) : 0;
        }
        public string SyncErrorMsg
        {
            get => TotalFailedSyncCount != 0 ? AppResources.SyncErrorMsg : string.Empty;
        }
        #endregion

        #region Public access method
        public void ErrorSync(string errorMsg = "")
        {
            UpdateLastSyncState(SyncOptionStatus.Failed, errorMsg);
        }
        public async Task Completed(bool closeSyncProgressOnSyncComplete)
        {
            UpdateLastSyncState();
            IsDoneButtonEnable = true;
            // The popup closes itself only when the caller asks for it and no step failed;
            // otherwise the user closes it with the done button.
            if (closeSyncProgressOnSyncComplete && TotalFailedSyncCount == 0)
                await PopupNavigation.Instance.PopAsync(true);
        }
        public SynchronizationOptionDetails StartSync(SynchronizationOptionType syncOptionType)
        {
            UpdateLastSyncState();
            SynchronizationOptionCollection.Add(CreateSynchronizationOptionInfo(syncOptionType, AppResources.SyncProgress, SyncOptionStatus.InProgress, 0));
            // Returns the step just appended, which the page then scrolls into view.
            return SynchronizationOptionCollection.LastOrDefault();
        }
        #endregion

        #region Helper method 
        void UpdateLastSyncState(SyncOptionStatus state = SyncOptionStatus.Success, string description = "")
        {
            var previouSynchronization = SynchronizationOptionCollection.LastOrDefault();
            if (previouSynchronization != null)
            {
                // Example: ErrorSync("timeout") on an in-progress step sets it to Failed with the
                // text Error plus " timeout" and adds one failure. A later StartSync settles it
                // with Success, but the status stays Failed, the text is kept, and neither count
                // changes.
                var errorMsg = description == string.Empty ? previouSynchronization.Description : AppResources.Error + " " + description;
                previouSynchronization.Status = previouSynchronization.Status == SyncOptionStatus.Failed ? SyncOptionStatus.Failed : state;
                previouSynchronization.Description = previouSynchronization.Status == SyncOptionStatus.Failed ? errorMsg : AppResources.Finished + " ";
                if (previouSynchronization.Status == SyncOptionStatus.Success)
                    TotalSucssesSyncCount++;
                else if (state == SyncOptionStatus.Failed)
                    TotalFailedSyncCount++;
            }
        }
        SynchronizationOptionDetails CreateSynchronizationOptionInfo(SynchronizationOptionType type, string description = "", SyncOptionStatus status = SyncOptionStatus.NotStarted, int progress = 0)
        {
            var syncOptionInfo = new SynchronizationOptionDetails() { Type = type, Description = description, Status = status, ProgressValue = 0 };
            return syncOptionInfo;
        }
        #endregion
    }
}
