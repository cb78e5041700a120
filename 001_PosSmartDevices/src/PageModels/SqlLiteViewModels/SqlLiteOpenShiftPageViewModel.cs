/*
 * Opens a shift against a freshly cleared local store.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using System;




#pragma warning disable CS0108 // Member hides inherited member; missing ~new~ keyword
namespace PosSmartDevices.PageModels.SqlLiteViewModels
{
    public class SqlLiteOpenShiftPageViewModel : OpenShiftPageViewModel
    {
        /// <summary>
        /// Every local table (shifts, external operations, tickets, return coupons, operation
        /// permissions) is emptied before the new shift is added. Because this is async void, the
        /// caller cannot await completion.
        /// </summary>
        protected override async void SaveCurrentShift()
        {
            await SqlLiteDataRepository.ShiftService.DeleteAll();
            await SqlLiteDataRepository.ExternalOperationService.DeleteAllExternalOperations();
            await SqlLiteDataRepository.TicketsService.DeleteAllTickets();
            await SqlLiteDataRepository.ReturnCouponsService.DeleteAllReturnCoupons();
            await SqlLiteDataRepository.OperationPermissionsService.DeleteAll();

            await SqlLiteDataRepository.ShiftService.Add(CurrentShift);
        }

    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing ~new~ keyword
