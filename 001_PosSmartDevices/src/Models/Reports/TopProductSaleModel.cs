/*
 * Holds a top-selling product row for a view cell, with a material name chosen by layout
 * direction.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Controls;
using System;

namespace PosSmartDevices.Models.Reports
{
    public class TopProductSaleModel : ViewCellViewModel
    {
        public Guid ItemGuid { get; set; }
        public string MatName { get; set; }
        public string MatLatinName { get; set; }
        public string MatCode { get; set; }
        public float TopSale { get; set; }

        /// <summary>
        /// A plain settable property, not derived from TopSale, so whoever builds the row must fill
        /// it.
        /// </summary>
        [JsonIgnore]
        public string TopSaleText
        {
            get; set;
            
        }
        [JsonIgnore]
        public string MatNameLocale => Configuration.IsRtl() ? MatName : (string.IsNullOrWhiteSpace(MatLatinName) ? MatName : MatLatinName);
    }
}
