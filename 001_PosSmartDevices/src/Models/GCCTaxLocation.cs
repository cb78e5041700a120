/*
 * SQLite row for a tax location. NameLocale is kept out of storage and JSON; it gives Name under
 * right-to-left layouts, and otherwise LatinName unless that is null or whitespace.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using SQLite;
using System;
namespace PosSmartDevices.Models
{
    public class GCCTaxLocation
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }

        [Ignore]
        [JsonIgnore]
        public string NameLocale => Configuration.IsRtl() ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName;
        public GCCTaxLocation()
        {
        }
    }
}
