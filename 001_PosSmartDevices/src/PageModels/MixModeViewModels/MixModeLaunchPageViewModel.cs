/*
 * Runs the mix-mode login. It rejects a blank password, re-syncs station info when a failed sync
 * patch exists, checks the user's password, and then branches on the local shift status. The
 * current shift comes from the server when online, and its GUID is then recorded locally; offline
 * it comes from the local user shift. When online, opening a new shift is blocked if the POS
 * already has another user's open shift. Offline, that check passes and inserting shift details
 * reports success without doing anything. The no-internet and service-unavailable alerts are
 * suppressed.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.MixModeViewModels
{
    public class MixModeLaunchPageViewModel : LaunchPageViewModel
    {
        public MixModeLaunchPageViewModel()
        {
            ServiceHandler = new MixModeServiceSwitchHandler();
        }
        #region [------ Functions -------]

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
            // credentials are checked. A false result ends the login here.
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

        #endregion

        protected override async Task<Shift> GetCurrentShift()
        {
            var isConnected = await IsInternetConnected();
            Shift currentShift;

            if (isConnected)
            {
                currentShift = await base.GetCurrentShift();
                // A shift returned by the server has its GUID recorded through the local mix-mode
                // service. A null shift skips this step.
                if (currentShift != null) await SqlLiteDataRepository.MixModeService.AddCurrentShiftInfo(currentShift.GUID);
            }
            else
                currentShift = await SqlLiteDataRepository.ShiftService.GetCurrentUserShift();
            return currentShift;
        }

        /// <summary>
        /// Resuming a local shift needs no server checks. The device is only marked active before
        /// navigating.
        /// </summary>
        protected override async Task LoginToLocalShiftWithSameUserSameDevice(OpenShiftStatus result)
        {
            await SetDeviceIsActive();

            NavigateToRootPage();
        }

        protected override async Task RegisterNewShift(OpenShiftStatus result)
        {
            // Offline this returns false, so being offline never blocks a new shift.
            bool isThereOpenedShiftForAnotherUser = await IsThereOpenedShiftForPosAsync();

            if (isThereOpenedShiftForAnotherUser)
            {
                ErrorMessageRequest(AppResources.ThereOpenedShiftForAnotherUser);
                return;
            }

            await SetDeviceIsActive();

            NavigateToRootPage();
        }

        protected override void HandelShiftWithSameUserAnotherDevice()
        {
            ErrorMessageRequest(AppResources.AnotherOpenedShiftMixMode);
        }

        protected override async Task<bool> IsThereOpenedShiftForPosAsync()
        {
            // Awaiting Task.FromResult(false) simply yields false.
            return await IsInternetConnected() ? await base.IsThereOpenedShiftForPosAsync() : await Task.FromResult(false);
        }

        protected override async Task<bool> InsertShiftDetails(string deviceId)
        {

            // Offline this reports true, so the login continues as if the shift details had been
            // inserted.
            return await IsInternetConnected() ? await base.InsertShiftDetails(deviceId) : await Task.FromResult(true);
        }

        protected override void ShowNoInternetConnectionAlert()
        {
        }
        protected override void ShowServiceUnavailableAlert()
        {
        }
    }
}
