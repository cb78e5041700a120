/*
 * Plain data holder for an account record: a required GUID, an optional parent GUID, and nullable
 * Number and NSons values next to the name and code strings.
 */
using SQLite;

namespace PosSmartDevices.Models
{
    public class Account
    {
        public int? Number { get; set; } 
        public string Name { get; set; }
        public string Code { get; set; }
        public string LatinName { get; set; }
        public System.Guid GUID { get; set; }
        public System.Guid? ParentGUID { get; set; }
        public int? NSons { get; set; }
    }
}
