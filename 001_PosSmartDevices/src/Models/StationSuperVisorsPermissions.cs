/*
 * A list of supervisor permissions together with a count of synced supervisor permissions.
 */
using System.Collections.Generic;

namespace PosSmartDevices.Models
{
    public class StationSuperVisorsPermissions
    {
        public List<EmployeePermission> SuperVisorsPermissions { get; set; }

        public int SyncedSuperVisorsPermissionsCount { get; set; }
    }
}
