/*
 * Represents a shop attached to an order, with a display name that marks the default shop.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;
using SQLite;
using System;

namespace PosSmartDevices.Models.ShopModels
{
    /// <summary>
    /// Shop Model which associated with order
    /// when user select order type as Delivery or PickUp
    /// </summary>
    public class OrderAssociatedShop
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string LatinName { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Always joins with a space, so a non-default shop with LatinName Main in a left-to-right
        /// layout yields Main followed by a trailing space.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string LocalizedName => ToString() + " " + Default;

        [JsonIgnore]
        [Ignore]
        public string Default => IsDefault ? AppResources.DefaultAddressText : "";

        public override string ToString()
        {
            return (Configuration.IsRtl()) ? Name : (string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName);
        }

        /// <summary>
        /// Starts with empty strings and Guid.Empty so a new instance displays as empty text.
        /// </summary>
        public OrderAssociatedShop() {
            Guid = Guid.Empty;
            Name = string.Empty;
            LatinName = string.Empty;
        }
    }
}
