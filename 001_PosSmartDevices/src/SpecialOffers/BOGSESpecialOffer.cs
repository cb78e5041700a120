/*
 * Buy-one-get-something-else offer. Bought items and granted items are counted separately, and the
 * offer fits as many times as the smaller of the two set counts allows. The base apply flow calls
 * CalcNumberOfAppliedSpecialOffer before CheckConstraints, which passes the item to the shared
 * group check keyed by the offer GUID. The item is tagged BOGSE on success.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.SpecialOffers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class BOGSESpecialOffer : BaseSpecialOffer
    {
        public override async Task<bool> ApplySpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem, Guid offerGuid)
        {
            if (!await base.ApplySpecialOffer(ticket, ticketItem, offerGuid))
                return false;
            ticketItem.SpecialOfferType = SpecialOfferType.BOGSE;
            return true;
        }

        public override async Task<bool> CheckConstraints(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            if (ticket == null || Offer == null)
                return false;

            // This passes false, while BOGO passes true to the same condition check.
            if (!Offer.DoesItemSatisfiesSpecialOfferConditions(ticketItem, false))
                return false;

            System.Guid usedQtyItemGuid = Offer.GUID;

            return await CheckGroupItemConstraints(usedQtyItemGuid, ticket, ticketItem);
        }

        public override void CalcNumberOfAppliedSpecialOffer(PageModels.TicketViewModel currentTicket)
        {
            if (Offer == null)
                return;
            double grantQty = Offer.GrantQty;
            double offerQty = Offer.OfferQty;

            // If either size is zero the method returns early and leaves the stored count as it
            // was.
            if (grantQty == 0 || offerQty == 0)
                return;

            var offerGuid = Offer.GUID;
            var ticketOffer = currentTicket.TicketSpecialOffer.Where(o => o.SpecialOfferGuid == offerGuid).FirstOrDefault();
            if (ticketOffer == null)
                return;
            double qtyHaveSameOffer = 0;
            double qtyHaveSameGrant = 0;
            foreach (var item in currentTicket.TicketItems)
            {
                // Because of the else-if, an item that matches the offer conditions is never also
                // counted as a grant item.
                if (Offer.DoesItemSatisfiesOfferConditions(item))
                {
                    qtyHaveSameOffer = qtyHaveSameOffer + item.Qty;
                }
                else if (Offer.DoesItemSatisfiesGrantConditions(item))
                {
                    qtyHaveSameGrant = qtyHaveSameGrant + item.Qty;
                }
            }
            if (qtyHaveSameOffer == 0 || qtyHaveSameGrant == 0)
            {
                ticketOffer.CountOfSpecialOfferApplied = 0;
                return;
            }
            // For example, OfferQty 2, GrantQty 1, 5 bought units and 1 granted unit give min(2,
            // 1) = 1 application.
            int count1 = (int)Math.Floor((qtyHaveSameOffer) / offerQty);
            int count2 = (int)Math.Floor((qtyHaveSameGrant) / grantQty);
            ticketOffer.CountOfSpecialOfferApplied = (Math.Min(count1, count2));
        }

    }
}
