/*
 * Employee record with credentials, contact details, currency and price-change rights and optional
 * discount and addition limits. ToString gives the localized name. IsHasPermission checks the
 * Permissions list, which is neither stored nor serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using PosSmartDevices.Enum;

namespace PosSmartDevices.Models
{
    public class PosEmployee
    {
        public int? Number { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public string Password { get; set; }
        public Guid? ExtraAccountGUID { get; set; }
        public Guid? MinusAccountGUID { get; set; }
        public bool CanChangeTicketPrice { get; set; }

        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Department { get; set; }
        public int? Security { get; set; }
        public bool IsReturnByForeignCurrency { get; set; }
        public bool CanChangeForeignCurrencyVal { get; set; }
        public bool UseCurrenciesInExternalOperations { get; set; }
        public bool IsSuperVisor { get; set; }
        public double? MaxTicketItemDiscount { get; set; }
        public double? MaxTicketItemAddition { get; set; }
        public double? MaxTicketDiscount { get; set; }
        public double? MaxTicketAddition { get; set; }
        public override string ToString()
        {
            return Common.Configuration.IsRtl() ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
        }
        /// <summary>
        /// Not loaded from SQLite or JSON, so it stays null until code assigns it.
        /// </summary>
        [JsonIgnore, Ignore]
        public List<EmployeePermissionType> Permissions { get; set; }

        /// <summary>
        /// A null Permissions list makes Contains throw, and the catch turns that into false, so an
        /// employee with no loaded permissions has none.
        /// </summary>
        public bool IsHasPermission(EmployeePermissionType permissionType)
        {
            try
            {
                var flag = Permissions.Contains(permissionType);
                return flag;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
