/*
 * Grants an SGP offer to one ticket item. CheckConstraints first sums the Qty of the ticket lines
 * linked to the offer whose discount passes validation, and requires that sum to reach
 * Offer.GrantQty. It then grants the item whatever is left of GrantQty, provided the ticket's
 * spending meets OfferSpentAmount. ApplySpecialOffer runs the base application, clears the
 * discount on other lines that hold an unapplied SGP entry, and then tags the item as SGP. The
 * methods share state through ticket.TicketSpecialOffer, whose SpecialOfferQty and IsOfferApplied
 * they read and update.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PosSmartDevices.Data;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;

namespace PosSmartDevices.SpecialOffers
{
    //SGP => Spend Grant Product
    public class SGPSpecialOffer : BaseSpecialOffer
    {
        #region methods

        /// <summary>
        /// Returns false without touching any other line when the base application fails.
        /// </summary>
        public override async Task<bool> ApplySpecialOffer(TicketViewModel ticket, TicketItemViewModel ticketItem, Guid offerGuid)
        {
            var isOfferApplied = await base.ApplySpecialOffer(ticket, ticketItem, offerGuid);
            if (!isOfferApplied)
                return false;

            removeDiscountFromTicketItemsRelatedToSGPOffer(ticket, ticketItem);

            ticketItem.SpecialOfferType = SpecialOfferType.SGP;
            return true;
        }

        /// <summary>
        /// Resets the offer and discount fields to a zero percentage discount on every line except
        /// ticketItem whose TicketSpecialOffer entry is SGP and not yet applied. The grant stays
        /// only on applied lines and on ticketItem.
        /// </summary>
        private static void removeDiscountFromTicketItemsRelatedToSGPOffer(TicketViewModel ticket, TicketItemViewModel ticketItem)
        {
            // Nothing to reset when the ticket, its items or its special-offer entries are missing
            // or empty.
            if (!(ticket != null && ticket.TicketItems != null && ticket.TicketItems.Count >= 1 &&
             ticket.TicketSpecialOffer != null && ticket.TicketSpecialOffer.Count >= 1))
                return;
            foreach (var item in ticket.TicketItems)
            {
                if (item.GUID != ticketItem.GUID && ticket.TicketSpecialOffer.Any(o => o.SpecialOfferType == SpecialOfferType.SGP 
                            && !o.IsOfferApplied && o.TicketItemGuid == item.GUID))
                {
                    item.SpecialOfferGUID = Guid.Empty;
                    item.SpecialOfferType = SpecialOfferType.None;
                    item.DiscountType = DiscountType.Percentage;
                    item.DiscountValue = 0.0;
                    item.PresentQty = 0;
                    item.PresentValue = 0.0;
                }
            }
        }

        /// <summary>
        /// Succeeds only when the offer is reachable across the ticket and this item receives a
        /// non-zero quantity. On success NumberOfSpecialOfferApplied is set to 1.
        /// </summary>
        public override async Task<bool> CheckConstraints(TicketViewModel ticket, TicketItemViewModel ticketItem)
        {
            if (ticket != null && Offer != null && CheckIfOfferCanAppy(ticket))
            {
                // An applied offer of any other type blocks SGP unless the offer is compoundable
                // with other offers.
                var isThereAppliedOffersOnTicketItems = ticket.TicketSpecialOffer.Any(o => o.IsOfferApplied && !o.SpecialOfferType.Equals(SpecialOfferType.SGP));
                if (isThereAppliedOffersOnTicketItems && Offer.IsCompoundWithOffers.IsFalse())
                    return false;

                // Quantity this offer has already granted across the ticket. Once it reaches
                // GrantQty, no further line gets it: GrantQty 2 with 2 already granted returns
                // false.
                var itemsSatisfyOffer = ticket.TicketSpecialOffer.Where(s => s.SpecialOfferGuid == Offer.GUID).ToList();
                var offerQtyInTicket = itemsSatisfyOffer.Sum(f => f.SpecialOfferQty);

                if (offerQtyInTicket < Offer.GrantQty)
                {
                    // The item's own ticket-offer entry. If there is none,
                    // ApplySpecialOfferOnTicketItem returns false.
                    var ticketOffer = ticket.TicketSpecialOffer.FirstOrDefault(t => t.TicketItemGuid == ticketItem.GUID);
                    var isOfferApplied = await ApplySpecialOfferOnTicketItem(Offer, ticket, ticketItem, ticketOffer, offerQtyInTicket);
                    if (isOfferApplied)
                    {
                        ticketItem.NumberOfSpecialOfferApplied = 1;
                        return true;
                    }
                }
            }
            return false;
        }

        private async Task<bool> ApplySpecialOfferOnTicketItem(SpecialOffer offer, TicketViewModel ticket,
                                    TicketItemViewModel ticketItem, TicketSpecialOffer ticketOffer, double offerQtyInTicket)
        {
            if (offer != null && ticketItem != null && ticket != null && ticketOffer != null)
            {
                // Example: GrantQty 3 with 1 already granted leaves remaining 2, so an item of Qty
                // 5 gets minQtyToApplyOffer 2 and an item of Qty 1 gets 1.
                var remainingOfferQtyToUse = offer.GrantQty - offerQtyInTicket;
                var minQtyToApplyOffer = Math.Min(ticketItem.Qty, remainingOfferQtyToUse);

                // The grant needs a spend threshold that is set and that the ticket's SGP spending
                // amount meets or exceeds. A null threshold never qualifies.
                if (offer.OfferSpentAmount != null && (double?)offer.OfferSpentAmount <= ticket.SpendingAmountForSGPOffer)
                {
                    // Validation compares totals for the granted quantity: net price times
                    // quantity against the per-unit discount times quantity.
                    var isDiscountValueValid = CheckDiscountValueConstraints(ticketItem.PriceWithoutTax * minQtyToApplyOffer,
                                                                    offer.Discount * minQtyToApplyOffer, offer.IsDiscountPercentage);
                    if (!isDiscountValueValid)
                        return false;

                    var qtyToApplyOffer = minQtyToApplyOffer;
                    // When an expiry quantity is set, the repository's remaining count decides.
                    // Zero or less cancels the offer on the item and grants nothing.
                    if (offer.ExpireQty != null && offer.ExpireQty > 0)
                    {
                        var availableCountOfOffer = await DataRepository.SpecialOfferService.GetAvailableCountOfOfferToApplied(Offer.GUID);
                        if (availableCountOfOffer <= 0)
                        {
                            UpdateStateAndCancelOffer(ticketItem);
                            qtyToApplyOffer = 0;
                        }
                        else
                            qtyToApplyOffer = minQtyToApplyOffer;
                    }
                    if (qtyToApplyOffer.IsNotEqual(0))
                    {
                        // The quantity goes to both the item and its entry, and the entry is
                        // flagged applied. That entry later feeds offerQtyInTicket and the reset
                        // of other lines.
                        ticketItem.SpecialOfferQty = ticketOffer.SpecialOfferQty = qtyToApplyOffer;
                        ticketOffer.IsOfferApplied = true;
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when no entries are linked to the offer. Example: with GrantQty 3, linked
        /// lines of Qty 2 and 1 pass, while a single line of Qty 2 fails.
        /// </summary>
        private bool CheckIfOfferCanAppy(TicketViewModel ticket)
        {
            if (ticket != null)
            {
                var offerSatisfyItems = ticket.TicketSpecialOffer.Where(s => s.SpecialOfferGuid == Offer.GUID).ToList();
                if (offerSatisfyItems != null && offerSatisfyItems.Count >= 1)
                {
                    var totalQtyOfItemsOfOffer = (float)0.0;
                    foreach (var item in offerSatisfyItems)
                    {
                        var currentTicketItem = ticket.TicketItems.FirstOrDefault(t => t.GUID == item.TicketItemGuid);
                        var isDiscountValueValid = CheckDiscountValueConstraints(currentTicketItem.PriceWithoutTax * currentTicketItem.Qty,
                                                                         Offer.Discount * currentTicketItem.Qty, Offer.IsDiscountPercentage);
                        if (isDiscountValueValid)
                            totalQtyOfItemsOfOffer += currentTicketItem.Qty;
                    }

                    if (totalQtyOfItemsOfOffer >= Offer.GrantQty)
                        return true;
                    return false;
                }
            }
            return false;
        }

        #endregion methods
    }
}
