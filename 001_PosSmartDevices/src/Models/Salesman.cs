/*
 * Describes a salesman with contact details, a security level and a cost center. For both the
 * salesman's name and the cost center name, it picks between the main and Latin forms by layout
 * direction.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using System;

namespace PosSmartDevices.Models
{
    public class Salesman
    {
        public Guid GUID { get; set; }

        public int? Number { get; set; }

        public string Name { get; set; }

        public string LatinName { get; set; }

        public Guid? CostCenterGUID { get; set; }

        public bool? IsWorking { get; set; }

        public string Mobile { get; set; }

        public string Email { get; set; }

        public string Department { get; set; }

        public string Address { get; set; }

        public int? Security { get; set; }

        public string CostCenterName { get; set; }

        public string CostCenterLatinName { get; set; }

        [SQLite.Ignore, JsonIgnore]
        public string CostCenterNameText => !Configuration.IsRtl() && !string.IsNullOrEmpty(CostCenterLatinName) ? CostCenterLatinName : CostCenterName;

        /// <summary>
        /// Same rule for the salesman's own name, except that a whitespace-only LatinName also
        /// falls back to Name.
        /// </summary>
        public override string ToString()
        {
            return Configuration.IsRtl() ? Name : (string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName);
        }
    }
}
