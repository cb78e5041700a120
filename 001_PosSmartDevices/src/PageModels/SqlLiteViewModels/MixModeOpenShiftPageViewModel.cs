/*
 * Opening a shift in mixed mode replaces all stored shifts with the current one, then clears
 * stored operation permissions and calls MixModeService.Delete. The method is async void, so
 * callers do not wait for these steps.
 */
using System;
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class MixModeOpenShiftPageViewModel : OpenShiftPageViewModel
    {
        protected override async void SaveCurrentShift()
        {
            

            await ShiftService.DeleteAll();
            await ShiftService.Add(CurrentShift);
            
            await OperationPermissionsService.DeleteAll();
            MixModeService.Delete();
        }

        public MixModeOpenShiftPageViewModel()
        {
        }
    }
}
