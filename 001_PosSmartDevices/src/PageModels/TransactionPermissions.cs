/*
 * Transaction permission flags for paying, receiving and needing a supervisor, plus an employee
 * permission type.
 */
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    public struct TransactionPermissions
    {
        public bool IsHasPayPermission;
        public bool IsHasRecievePermission;
        public bool IsNeedSupervisorPermission;
        public EmployeePermissionType PermissionType;
    }
}
