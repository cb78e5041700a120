/*
 * Reads employee permission rows from the local SQLite store and turns them into
 * EmployeePermissionType values, either for the signed-in user held in the in-memory repository or
 * for a given supervisor. Permission names are parsed case-insensitively, and names that match no
 * enum member are dropped. The two count methods join every permission row against the user or
 * supervisor list from the users service and count the matched pairs.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteEmployeePermissionService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteEmployeePermissionService : SqlLiteDataService<EmployeePermission>
    {
        public List<EmployeePermissionType> GetEmployeePermissions()
        {
            var currentPosUser = InMemoryDataRepository.GetInMemoryDataRepository().CurrentUser;
            // With no current user the filter uses Guid.Empty, so only rows saved with an empty
            // employee GUID match.
            var employeeGuid = currentPosUser == null ? Guid.Empty : currentPosUser.Guid;

            List<EmployeePermissionType> employeeEnumPermissionTypes = new List<EmployeePermissionType>();

            List<EmployeePermission> employeePermissions =
                Connection.Table<EmployeePermission>().Where(u => u.EmployeeGUID == employeeGuid).ToList();
            foreach (EmployeePermission employeePermission in employeePermissions)
            {
                EmployeePermissionType employeePermissionEnum;
                // With ignoreCase set to true, "changemanualprice" parses as ChangeManualPrice; a
                // name that fits no member makes TryParse return false, and the row is skipped
                // rather than throwing.
                bool isParsEnum = System.Enum.TryParse(employeePermission.Name, true, out employeePermissionEnum);
                if (isParsEnum)
                    employeeEnumPermissionTypes.Add(employeePermissionEnum);
            }

            return employeeEnumPermissionTypes;
        }

        public List<EmployeePermissionType> GetSuperVisorPermissions(PosEmployee superVisor)
        {
            // The whole table is loaded first and then filtered in memory. A null superVisor
            // throws as soon as any row is checked.
            var allEmployeePermissions = Connection.Table<EmployeePermission>().ToList().Where(e => e.EmployeeGUID == superVisor.Guid).ToList();
            List<EmployeePermissionType> employeeEnumPermissionTypes = new List<EmployeePermissionType>();

            foreach (EmployeePermission employeePermission in allEmployeePermissions)
            {
                // Case-insensitive parse that skips an unknown name, like
                // GetEmployeePermissions.
                EmployeePermissionType superVisorPermissionEnum;
                if (System.Enum.TryParse(employeePermission.Name, true, out superVisorPermissionEnum))
                    employeeEnumPermissionTypes.Add(superVisorPermissionEnum);
            }

            return employeeEnumPermissionTypes;
        }

        public int GetEmployeePermissionCount()
        {
            IList<PosEmployee> posUsers = SqlLiteDataRepository.UsersService.GetPosUsers();
            // The join yields one item for each matching pair, so a permission row counts once for
            // each listed user with its GUID. A user listed twice would make their rows count
            // twice.
            int usersEmployeePermission = Connection.Table<EmployeePermission>().ToList().
                Join(posUsers, p => p.EmployeeGUID, e => e.Guid, (p, e) => p).
                ToList().Count;
            return usersEmployeePermission;
        }

        public int GetSuperVisorPermissionCount()
        {
            IList<PosEmployee> posSuperVisors = SqlLiteDataRepository.UsersService.GetPosSuperVisors();
            int superVisorsEmployeePermission = Connection.Table<EmployeePermission>().ToList().
                Join(posSuperVisors, p => p.EmployeeGUID, e => e.Guid, (p, e) => p).ToList().Count;
            return superVisorsEmployeePermission;
        }

    }
}
