/*
 * Stores and queries OperationPermission rows in the local SQLite table. Each row is tied to a
 * record by RecordGUID and carries a permission name, operation type, employee and supervisor. For
 * a ticket, the rows of the order or ticket itself are gathered first, then those of each ticket
 * item. Other members check whether a matching grant exists, fetch grants by record or by
 * operation type, and delete grants singly, by record and name, by whole record, or as a set of
 * price-change permissions.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Services.SqlLiteServices.SqliteOperationPermissionService))]
namespace PosSmartDevices.Services.SqlLiteServices
{
    public class SqliteOperationPermissionService : SqlLiteDataService<OperationPermission> 
    {
        public List<OperationPermission> GetAllOperationPermissions()
        {
            return Connection.Table<OperationPermission>().ToList();
        }

        public async void Insert(OperationPermission operationPermission)
        {
            await AsyncConnection.InsertAsync(operationPermission);
        }

        public List<OperationPermission> GetTicketOperationPermissions(TicketViewModel ticket)
        {
            Guid recordGuid;
            List<OperationPermission> _permissionList = new List<OperationPermission>();

            if (ticket == null)
                return _permissionList;

            // An order ticket without OrderInfo has no record GUID to look up, so an empty list is
            // returned instead of dereferencing null.
            if (ticket.IsOrder && ticket.OrderInfo == null)
                return _permissionList;

            // Orders are looked up by OrderInfo.GUID and other tickets by their own Guid.
            recordGuid = ticket.IsOrder ? ticket.OrderInfo.GUID : ticket.Guid;

            var operationPermissions = Connection.Table<OperationPermission>().Where(op => op.RecordGUID == recordGuid).ToList();
            if (operationPermissions != null && operationPermissions.Count > 0)
                _permissionList.AddRange(operationPermissions);

            // Item grants are appended after the ticket's own grants. One query runs for each
            // ticket item, so a ticket with ten items costs ten queries after the ticket-level
            // one.
            _permissionList.AddRange(GetTicketItemsOperationPermissions(ticket));

            return _permissionList;
        }

        private List<OperationPermission> GetTicketItemsOperationPermissions(TicketViewModel ticket)
        {
            List<OperationPermission> _permissionList = new List<OperationPermission>();
            List<OperationPermission> permissionList;

            foreach (TicketItemViewModel item in ticket.TicketItems)
            {
                permissionList = Connection.Table<OperationPermission>().Where(op => op.RecordGUID == item.GUID)?.ToList();
                if (permissionList != null && permissionList.Count > 0)
                    _permissionList.AddRange(permissionList);
            }

            return _permissionList;
        }

        public void Delete(OperationPermission operationPermission)
        {
            // Only the row's own GUID is matched, so the other fields of the passed object do not
            // affect which row is removed.
            Connection.Table<OperationPermission>().Where(op => op.GUID == operationPermission.GUID).Delete();
        }

        public void Delete(Guid recordGuid, string permissionName)
        {
            // Removes every row for that record with this permission name, whatever its operation
            // type, employee or supervisor.
            Connection.Table<OperationPermission>().Where(o => o.RecordGUID == recordGuid && o.PermissionName == permissionName).Delete();
        }

        public bool IsExist(OperationPermission operationPermission)
        {
            // A grant counts as existing only when record, employee, supervisor, permission name
            // and operation type all match; a row that differs only in supervisor makes the grant
            // new.
            return Connection.Table<OperationPermission>().
                Where(o => o.RecordGUID == operationPermission.RecordGUID && o.EmployeeGUID == operationPermission.EmployeeGUID &&
                o.SupervisorGUID == operationPermission.SupervisorGUID && o.PermissionName == operationPermission.PermissionName &&
                o.OperationType == operationPermission.OperationType).FirstOrDefault() != null;
        }

        public bool IsExist(Guid recordGuid, int operationType, string permissionName)
        {
            // Unlike the overload above, this ignores employee and supervisor, so any grant on the
            // record with this name and type counts.
            return Connection.Table<OperationPermission>().
                Where(o => o.RecordGUID == recordGuid && o.PermissionName == permissionName && o.OperationType == operationType).
                FirstOrDefault() != null;
        }

        public List<OperationPermission> GetOperationPermissions(Guid recordGuid)
        {
            List<OperationPermission> _permissionList = new List<OperationPermission>();

            var operationPermissions =  Connection.Table<OperationPermission>().Where(op => op.RecordGUID == recordGuid).ToList();
            if (operationPermissions != null && operationPermissions.Count > 0)
                _permissionList.AddRange(operationPermissions);
            
            return _permissionList;
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, so the empty-params
        /// case here is reached only with an explicitly empty array.
        /// </summary>
        public List<OperationPermission> GetAllOperationPermissions(params OperationType[] operationTypes)
        {
            List<OperationPermission> _permissionList = new List<OperationPermission>();

            // With no types the condition is empty and every row is returned; otherwise the result
            // holds the rows whose OperationType equals any listed value.
            var operationPermissions = Connection.Query<OperationPermission>("SELECT * FROM OperationPermission " + ConvertOperationTypesConditionToSQLString(operationTypes));
            if (operationPermissions != null && operationPermissions.Count > 0)
                _permissionList = operationPermissions;

            return _permissionList;
        }

        private string ConvertOperationTypesConditionToSQLString(params OperationType[] operationTypes)
        {
            string strOperationTypesCondtion = string.Empty;
            if (operationTypes.Count() > 0)
            {
                // Types are compared by their integer codes and joined with OR; codes 1 and 3 give
                // WHERE OperationType = 1 OR OperationType = 3.
                strOperationTypesCondtion = string.Format(" WHERE OperationType = {0} ", (int)operationTypes[0]);

                for (int i = 1; i < operationTypes.Count(); i++)
                {
                    strOperationTypesCondtion += string.Format(" OR OperationType = {0} ", (int)operationTypes[i]);
                }
            }
            return strOperationTypesCondtion;
        }

        public bool DeleteRecordPermissions(Guid record)
        {
            bool isDeleted = false;
            const string deleteSql = "DELETE FROM OperationPermission where {0};";

            try
            {
                var whereCondition = string.Format("RecordGUID = '{0}'", record);

                var sql = string.Format(deleteSql, whereCondition);
                var deleted = Connection.Execute(sql);

                // The flag only reports that Execute returned; a record with no rows still gives
                // true.
                isDeleted = true;
            }
            catch (Exception)
            {

            }

            return isDeleted;
        }

        public void DeleteChangePricePermissions(Guid recordGuid)
        {
            string changeWholePricePermission = EmployeePermissionType.ChangeWholePrice.ToString();
            string changeVendorPricePermission = EmployeePermissionType.ChangeVendorPrice.ToString();
            string changeExportPricePermission = EmployeePermissionType.ChangeExportPrice.ToString();
            string changeEndUserPricePermission = EmployeePermissionType.ChangeEndUserPrice.ToString();
            string changeHalfPricePermission = EmployeePermissionType.ChangeHalfPrice.ToString();
            string changeRetailPricePermission = EmployeePermissionType.ChangeRetailPrice.ToString();
            string changeManualPricePermission = EmployeePermissionType.ChangeManualPrice.ToString();

            // Rows are matched by the enum member names of the seven price-change permissions, so
            // other permissions on the same record stay.
            Connection.Table<OperationPermission>().Where(o => o.RecordGUID == recordGuid && (o.PermissionName == changeWholePricePermission ||
            o.PermissionName == changeVendorPricePermission || o.PermissionName == changeExportPricePermission || o.PermissionName == changeEndUserPricePermission ||
            o.PermissionName == changeHalfPricePermission || o.PermissionName == changeRetailPricePermission || o.PermissionName == changeManualPricePermission)).Delete();
        }
    }
}
