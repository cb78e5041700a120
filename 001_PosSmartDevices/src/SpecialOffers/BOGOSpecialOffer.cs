/*
 * Buy-one-get-one offer. The base apply flow first stores how many full sets the ticket holds,
 * then CheckConstraints passes the item to the shared group check, keyed by the offer's own GUID.
 * The item is tagged BOGO on success.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.SpecialOffers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class BOGOSpecialOffer : BaseSpecialOffer
    {
        public override async Task<bool> ApplySpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem, Guid offerGuid)
        {
            if (!await base.ApplySpecialOffer(ticket, ticketItem, offerGuid))
                return false;
            ticketItem.SpecialOfferType = SpecialOfferType.BOGO;
            return true;
        }

        public override async Task<bool> CheckConstraints(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            if (ticket == null || Offer == null)
                return false;
            // The true flag goes to the offer's condition check; BOGSE passes false to the same
            // call.
            if (!Offer.DoesItemSatisfiesSpecialOfferConditions(ticketItem, true))
                return false;

            // With the offer GUID as the key, every qualifying item draws from one shared
            // used-quantity pool in AvailableQty.
            Guid usedQtyItemGuid = Offer.GUID;

            return await CheckGroupItemConstraints(usedQtyItemGuid, ticket, ticketItem);
        }

        public override void CalcNumberOfAppliedSpecialOffer(PageModels.TicketViewModel currentTicket)
        {
            if (Offer == null)
                return;
            // A set is the bought and granted units together. For example, OfferQty 2 and GrantQty
            // 1 give 3, so 7 qualifying units yield floor(7/3) = 2.
            double totalNeeded = Offer.GrantQty + Offer.OfferQty;
            // Zero returns early and leaves any previously stored count untouched.
            if (totalNeeded == 0)
                return;

            var offerGuid = Offer.GUID;
            PageModels.TicketSpecialOffer ticketOffer = currentTicket.TicketSpecialOffer.Where(o => o.SpecialOfferGuid == offerGuid).FirstOrDefault();
            if (ticketOffer == null)
                return;

            double qtyHaveSameOffer = 0;
            foreach (var item in currentTicket.TicketItems)
            {
                if (Offer.DoesItemSatisfiesOfferConditions(item))
                    qtyHaveSameOffer += item.Qty;
            }
            if (qtyHaveSameOffer == 0)
            {
                ticketOffer.CountOfSpecialOfferApplied = 0;
                return;
            }
            ticketOffer.CountOfSpecialOfferApplied = (int)Math.Floor(qtyHaveSameOffer / totalNeeded);
        }
    }
}
