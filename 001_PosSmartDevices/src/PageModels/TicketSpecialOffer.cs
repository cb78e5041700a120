/*
 * Carries data linking one ticket item to one special offer: the offer's quantity, whether and how
 * often it was applied, and a notify flag.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Enum;

namespace PosSmartDevices.PageModels
{
    public class TicketSpecialOffer
    {
        public Guid TicketItemGuid { get; set; }
        public SpecialOfferType SpecialOfferType { get; set; }
        public Guid SpecialOfferGuid { get; set; }
        public double SpecialOfferQty { get; set; }
        public bool IsOfferApplied { get; set; }
        public bool IsNotifyWhenSpecialOfferCloseToApplied { get; set; }
        public int CountOfSpecialOfferApplied { get; set; }
        /// <summary>
        /// Quantities here are float, unlike the double SpecialOfferQty; nothing initializes this
        /// map, so it is null until assigned.
        /// </summary>
        public Dictionary<Guid, float> AvailableQty { get; set; }
    }
}
