/*
 * Ties a station to an additional copy print setting, with a flag for use by the POS printer and
 * the related headers.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace PosSmartDevices.Models.Printing
{
    public class RelatedAdditionalCopyPrintSetting
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid? StationGUID { get; set; }
        public Guid? AdditionalCopyPSGUID { get; set; }
        public bool? UsedByPOSPrinter { get; set; } 
        public List<AdditionalCopyPrintSettingHeader> AdditionalCopyPrintSettingHeaders;
        /// <summary>
        /// Starts the header list empty so callers can add to it without a null check.
        /// </summary>
        public RelatedAdditionalCopyPrintSetting()
        {
            AdditionalCopyPrintSettingHeaders = new List<AdditionalCopyPrintSettingHeader>();
        }
    }
}
