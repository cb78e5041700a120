/*
 * Overlay that stays shown until a supervisor grants one permission, then hides itself; the tap
 * handler requests only that permission and the callback sets IsVisible false on approval.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using PosSmartDevices.PageModels;
using PosSmartDevices.Enum;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockUserView : ContentView
    {
        public EmployeePermissionType Permission { get; set; }

        public BlockUserViewModel ViewModel { get; set; }

        public BlockUserView()
        {
			InitializeComponent();

            BindingContext = ViewModel = new BlockUserViewModel();
        }

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();

            // Permission is assigned after construction, so it reaches the view model here, on
            // each child measure invalidation, rather than in the constructor.
            ViewModel.PermissionType = Permission;
        }

        void GetSupervisorPermission_Tapped(object arg1, EventArgs arg2)
        {
            Common.Supervisor.GetPermission(Guid.Empty, 0, OnSupervisorApprovalDone, new EmployeePermissionType[] { Permission });
        }

        void OnSupervisorApprovalDone(Dictionary<EmployeePermissionType , bool> supervisorHasPermissions)
        {
            // A null or empty result, or a false entry for Permission, leaves the view visible.
            if (supervisorHasPermissions == null || supervisorHasPermissions.Count == 0 || !supervisorHasPermissions[Permission])
                return;

            IsVisible = false;
        }
    }
}
