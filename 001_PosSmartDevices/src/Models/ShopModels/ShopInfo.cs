/*
 * Holds a shop's identity, names and store link, with LocalizedName reusing ToString to pick Name
 * or LatinName by layout direction.
 */
using PosSmartDevices.Common;
using System;

namespace PosSmartDevices.Models.ShopModels
{
    public class ShopInfo
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string LatinName { get; set; }

        public Guid StoreGUID { get; set; }

        public string LocalizedName => ToString();

        public override string ToString()
        {
            return (Configuration.IsRtl()) ? Name : (string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName);
        }

        /// <summary>
        /// Starts with empty strings and empty GUIDs instead of null.
        /// </summary>
        public ShopInfo() {
            Guid = Guid.Empty;
            Name = string.Empty;
            LatinName = string.Empty;
            StoreGUID = Guid.Empty;
        }
    }
}
