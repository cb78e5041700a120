/*
 * Links an offer group to a related item, flagging whether that item is a group.
 */
using System;

namespace PosSmartDevices.Models.SpecialOffers
{
    public  class SpecialOfferRelatedItem
    {
        public Guid OfferGroupGuid { get; set; }
        public Guid RelatedItemGuid { get; set; }
        public bool IsGroup { get; set; }
    }
}
