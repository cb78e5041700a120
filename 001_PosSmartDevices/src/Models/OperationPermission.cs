/*
 * Record pairing a PermissionName and optional OperationType with record, employee and supervisor
 * Guids and an optional creation time.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class OperationPermission
    {
        public Guid GUID { get; set; }
        public Guid? RecordGUID { get; set; }
        public Guid? EmployeeGUID { get; set; }
        public Guid? SupervisorGUID { get; set; }
        public string PermissionName { get; set; }
        public int? OperationType { get; set; }
        public DateTime? CreatedOnDateTime { get; set; }
    }
}
