/*
 * A list of employee permissions together with a count of synced employee permissions.
 */
using System.Collections.Generic;

namespace PosSmartDevices.Models
{
    public class StationEmployeesPermissions
    {
        public List<EmployeePermission> EmployeesPermissions { get; set; }

        public int SyncedEmployeesPermissionsCount { get; set; }

    }
}
