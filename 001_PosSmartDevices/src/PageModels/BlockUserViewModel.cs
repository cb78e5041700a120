/*
 * Decides whether a blocking view covers a section for the current user, and which message it
 * shows. Setting PermissionType recomputes visibility: the view shows only when the user lacks
 * that permission, and the message and supervisor option depend on whether the station has
 * supervisors.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Resources;

namespace PosSmartDevices.PageModels
{
    public class BlockUserViewModel : ViewModelBase
    {
        bool _blockUserViewIsVisible;

        public BlockUserViewModel()
        {
        }

        #region Properties

        public bool BlockUserViewIsVisible
        {
            get => _blockUserViewIsVisible;
            set
            {
                SetProperty(ref _blockUserViewIsVisible, value);
            }
        }
        EmployeePermissionType _permissionType;
        public EmployeePermissionType PermissionType
        {
            get => _permissionType;
            set
            {
                SetProperty(ref _permissionType, value);
                // Visibility depends on PermissionType, so it is recomputed every time this
                // property is set.
                SetVisiblity();
            }
        }

        public bool IsSupervisorApprovalEnable => Supervisor.IsStationContainsSupervisors();

        public string BlockMsg => Supervisor.IsStationContainsSupervisors() ? AppResources.SectionPermission : AppResources.SectionPermissionNoSupervisor;

        #endregion Properties
        void SetVisiblity()
        {
            bool hideView = CurrentUser.IsHasPermission(PermissionType);
            BlockUserViewIsVisible = !hideView;
            OnPropertyChanged(nameof(BlockUserViewIsVisible));
        }
    }
}
