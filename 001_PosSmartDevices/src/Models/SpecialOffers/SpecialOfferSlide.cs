/*
 * Holds one quantity band of a special offer with its discount; all three values may be null.
 */
using SQLite;
using System;

namespace PosSmartDevices.Models.SpecialOffers
{
    public class SpecialOfferSlide
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid SpecialOfferGUID { get; set; }
        public double? FromQty { get; set; }
        public double? ToQty { get; set; }
        public double? DiscountValue { get; set; }
    }
}
