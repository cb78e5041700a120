/*
 * Links an additional copy print setting to a group, keyed by its own GUID, with an optional
 * number.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models.Printing
{
    public class AdditionalCopyPrintSettingDetail
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid? AdditionalCopyPSGUID { get; set; }
        public Guid? GroupGUID { get; set; }
        public int? Number { get; set; }
    }
}
