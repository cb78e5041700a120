/*
 * Plain data holder recording whether one employee, by Guid, has a named permission.
 */
using System;
namespace PosSmartDevices.Models
{
    public class EmployeePermission
    {
        #region Properties
        public Guid GUID { get; set; }
        public Guid EmployeeGUID { get; set; }
        public string Name { get; set; }
        public bool HasPermission { get; set; }
        #endregion
        #region Construction
        public EmployeePermission()
        {
        }
        #endregion
    }
}
