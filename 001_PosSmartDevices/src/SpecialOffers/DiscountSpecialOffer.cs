/*
 * Plain discount offer with no grant items. CheckConstraints decides how much of the item's
 * quantity gets the discount, limited by the offer's MaxQty across the ticket. For offers with a
 * positive ExpireQty it is also limited by remaining stock, through GetAvailableQty. The base
 * apply flow then uses the resulting SpecialOfferQty for the discount value, and the item is
 * tagged Discount.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class DiscountSpecialOffer : BaseSpecialOffer
    {
        public override async Task<bool> ApplySpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem, Guid offerGuid)
        {
            if (!await base.ApplySpecialOffer(ticket, ticketItem, offerGuid))
                return false;
            ticketItem.SpecialOfferType = SpecialOfferType.Discount;
            return true;
        }

        public override async Task<bool> CheckConstraints(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            if (ticket == null || Offer == null)
                return false;
            PageModels.TicketSpecialOffer ticketOffer = ticket.TicketSpecialOffer.FirstOrDefault(t => t.TicketItemGuid == ticketItem.GUID);

            List<PageModels.TicketItemViewModel> allItemsAppliedOffer = new List<PageModels.TicketItemViewModel>();
            List<PageModels.TicketSpecialOffer> itemsSatisfyOffer = ticket.TicketSpecialOffer.Where(s => s.SpecialOfferGuid == Offer.GUID).ToList();
            // This is the quantity already granted under this offer across the ticket's entries.
            double offerQtyInTicket = itemsSatisfyOffer.Sum(f => f.SpecialOfferQty);
            // The check uses the whole item quantity, not only the part that may end up
            // discounted.
            if (!CheckDiscountValueConstraints(ticketItem.PriceWithoutTax * ticketItem.Qty, Offer.Discount * ticketItem.Qty, Offer.IsDiscountPercentage))
            {
                ticketOffer.IsOfferApplied = false;
                return false;
            }
            double offerMaxQty = Offer.MaxQty.HasValue ? Offer.MaxQty.Value : 0;
            double offerExpireQty = Offer.ExpireQty.HasValue ? Offer.ExpireQty.Value : 0;
            float qtyToApplyOffer = ticketItem.Qty;
            if (offerMaxQty > 0)
            {
                // Once the ticket has reached MaxQty, no further item gets the offer.
                if (offerQtyInTicket < offerMaxQty)
                {
                    // For example, MaxQty 5 with 3 units already offered and item Qty 4 leaves 2
                    // units, so SpecialOfferQty becomes 2.
                    double qtyToCompare = offerMaxQty - offerQtyInTicket;
                    double availableQtyInTicket = qtyToCompare;
                    if (offerExpireQty > 0)
                    {
                        // Stock may shrink the remainder further. When stock is exhausted, the
                        // offer is cancelled on the item and 0 comes back.
                        qtyToCompare = await GetAvailableQty(ticketItem, Offer, offerQtyInTicket, availableQtyInTicket);
                    }

                    ticketItem.SpecialOfferQty = qtyToCompare >= ticketItem.Qty ? ticketItem.Qty : qtyToCompare;
                    if (ticketItem.SpecialOfferQty != 0)
                    {
                        ticketOffer.SpecialOfferQty = ticketItem.SpecialOfferQty;
                        ticketOffer.IsOfferApplied = true;
                        return true;
                    }
                    else
                        return false;

                }
                else
                    return false;
            }
            else
            {
                // Without MaxQty the whole item quantity is offered, limited only by stock.
                double qtyToAppliyOffer = ticketItem.Qty;
                if (offerExpireQty > 0)
                {
                    qtyToAppliyOffer = await GetAvailableQty(ticketItem, Offer, offerQtyInTicket, qtyToAppliyOffer);
                }
                if (qtyToAppliyOffer.IsNotEqual(0))
                {
                    ticketOffer.SpecialOfferQty = ticketItem.SpecialOfferQty = qtyToAppliyOffer;
                    ticketOffer.IsOfferApplied = true;
                    return true;
                }
                else
                    return false;
            }

        }


    }
}
