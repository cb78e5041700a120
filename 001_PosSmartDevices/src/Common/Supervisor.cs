/*
 * Asks a supervisor to approve employee permissions through one popup page. The page is created
 * once and reused for every request. GetPermission resets the page's view model for the record,
 * value and commands, then checks that the station has supervisors. Only then does it subscribe
 * the caller's callback and push the popup.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Interfaces;
using PosSmartDevices.Models;
using PosSmartDevices.Pages;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using PosSmartDevices.Data;
using Xamarin.Forms;

namespace PosSmartDevices.Common
{
    public static class Supervisor
    {
        static Supervisor()
        {
            _supervisorPage = new SuperVisorApprovalPage();
        }
        private static SuperVisorApprovalPage _supervisorPage;

        /// <summary>
        /// Read from the in-memory repository on each access, so the result follows changes to the
        /// station's supervisor list.
        /// </summary>
        private static List<PosEmployee> _currentSuperVisors =>
            InMemoryDataRepository.GetInMemoryDataRepository().SuperVisors;


        public static void GetPermission(Guid recordGuid, double value, Action<Dictionary<EmployeePermissionType, bool>> onSupervisorApprovalDone, params EmployeePermissionType[] commandIdList)
        {
            // The view model is reset before the supervisor check runs, so it is reset even when
            // no popup is shown.
            Reinitialize(recordGuid, value, commandIdList);

            if (!CheckIfExistSupervisors())
                return;

            AssignOnDoneEvent(onSupervisorApprovalDone);
            OpenSupervisorPage();
        }

        public static bool IsStationContainsSupervisors()
        {
            return _currentSuperVisors != null && _currentSuperVisors.Count > 0;
        }

        private static void Reinitialize(Guid recordGuid, double value, params EmployeePermissionType[] commandIdList)
        {
            _supervisorPage.ViewModel.Reinitialize(recordGuid, value, commandIdList);
        }

        private static void AssignOnDoneEvent(Action<Dictionary<EmployeePermissionType, bool>> onSupervisorApprovalDone)
        {
            if (_supervisorPage.ViewModel == null)
                return;
            // The handler is added with += on each call. Removing handlers from earlier calls is
            // left to the view model.
            _supervisorPage.ViewModel.OnSupervisorApprovalDone += onSupervisorApprovalDone;
        }

        /// <summary>
        /// async void: the push is started but not awaited by GetPermission, which returns at once.
        /// </summary>
        private static async void OpenSupervisorPage()
        {
            await PopupNavigation.Instance.PushAsync(_supervisorPage);
        }

        private static bool CheckIfExistSupervisors()
        {
            if (_currentSuperVisors == null || _currentSuperVisors.Count == 0)
            {
                // With no supervisors, the employee is told that nobody can approve, and no
                // callback is ever raised.
                AlertManager.DisplayAlert(AppResources.Error, AppResources.EmployeeHasNotTheAuthoritryAndThereIsNoSupervisor, AppResources.Ok);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the stored permission for this record and name through the SQLite operation
        /// permissions service.
        /// </summary>
        public static void DeletePermissions(Guid recordGuid, string permissionName)
        {
            SqlLiteDataRepository.OperationPermissionsService.Delete(recordGuid, permissionName);
        }
    }
}
