/*
 * Runs the offline login. It rejects a blank password, re-syncs station info after a failed sync
 * patch, checks the user's password, and branches on the local shift status. The current shift
 * comes from the server only when a connection is available, and otherwise from the local user
 * shift. Resuming a shift on the same device loads the used serial numbers and starts regular
 * exchange-rate sync. Inserting shift details is a no-op that reports success.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteLaunchPageViewModel : LaunchPageViewModel
    {
        protected override async Task Login()
        {
            // A blank or whitespace password stops the login before any sync or lookup.
            if (string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessageRequest(AppResources.EnterPassword);
                return;
            }

            var syncPatchStartus = SqlLiteDataRepository.SyncPatchService.IsThereFailedSyncPatch();

            // When a failed sync patch is recorded, station info must sync successfully before
            // credentials are checked.
            if (syncPatchStartus)
            {
                if (!await SyncStationInfo())
                    return;
            }

            if (!IsValidUserPassword())
            {
                ErrorMessageRequest(AppResources.LoginFailedMsg);
                return;
            }

            var result = await GetCurrentUserLocalShiftStatus();

            // Any status other than these four cases does nothing.
            switch (result)
            {
                case OpenShiftStatus.NoShift:

                    await LoginWithInternetConnection();

                    break;

                case OpenShiftStatus.ShiftWithSameUserSameDevice:

                    await LoginWithOutCheckInternetConnection();

                    break;

                case OpenShiftStatus.ShiftWithSameUserAnotherDevice:

                    ErrorMessageRequest(AppResources.ThereOpenedShiftWithSameUserAnotherPOS);

                    break;

                case OpenShiftStatus.ShiftWithAnotherUserSameDevice:

                    ErrorMessageRequest(AppResources.ThereOpenedShiftForAnotherUser);

                    break;
            }
        }
        protected override async Task<Shift> GetCurrentShift()
        {
            // The connection is checked without a progress bar or alert. A shift fetched from the
            // server is not recorded locally here.
            var isConnected = await IsConnectionAvailable(false, false);
            Shift currentShift;

            if (isConnected)
            {
                currentShift = await base.GetCurrentShift();
            }
            else
                currentShift = await SqlLiteDataRepository.ShiftService.GetCurrentUserShift();
            return currentShift;
        }
        protected override async Task RegisterNewShift(OpenShiftStatus result)
        {
            // Any open shift reported for this POS stops registration with an error.
            bool isThereOpenedShiftForAnotherUser = await IsThereOpenedShiftForPosAsync();

            if (isThereOpenedShiftForAnotherUser)
            {
                ErrorMessageRequest(AppResources.ThereOpenedShiftForAnotherUser);
                return;
            }

            await SetDeviceIsActive();

            NavigateToRootPage();
        }

        protected override async Task LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus result)
        {
            // The steps run in order: load the used serial numbers, start regular exchange-rate
            // sync on the shared in-memory repository, mark the device active, then navigate.
            await GetUsedSerialNumbers();
            InMemoryDataRepository.GetInMemoryDataRepository().StartSyncExchangeRateRegular();
            await SetDeviceIsActive();

            NavigateToRootPage();
        }

        protected override void HandelShiftWithSameUserAnotherDevice()
        {
            // Shows AnotherOpenedShiftOffline for a shift held by the same user on another device.
            ErrorMessageRequest(AppResources.AnotherOpenedShiftOffline);
        }

        protected override Task<bool> InsertShiftDetails(string deviceId)
        {
            // Returns a completed true without any work.
            return Task.FromResult(true);
        }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
