/*
 * Holds a condition quantity, keyed by GUID, with an offer group flag.
 */
using System;

namespace PosSmartDevices.Models.SpecialOffers
{
    public  class SpecialOfferQtyCondition
    {
        public Guid GUID { get; set; }
        public double ConditionQty { get; set; }
        public bool IsOfferGroup { get; set; }
    }
}
