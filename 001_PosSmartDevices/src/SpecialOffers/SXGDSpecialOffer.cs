/*
 * Applies an SXGD special offer to a whole ticket. ApplySpecialOffer loads the offer into the
 * Offer property before calling CheckConstraints, which reads it. CheckConstraints accepts the
 * offer when the ticket spends at least OfferSpentAmount, is not a pay ticket and passes the base
 * discount check, and it then flags the ticket as applied. Only after that does ApplySpecialOffer
 * record the offer on the ticket and set the discount, either once or once per reached spending
 * step.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.PageModels;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace PosSmartDevices.SpecialOffers
{
    public class SXGDSpecialOffer : BaseSpecialOffer
    {
        public override async Task<bool> ApplySpecialOffer(TicketViewModel ticket, TicketItemViewModel ticketItem,
            Guid offerGuid)
        {
            if (ticket == null) return false;
            Offer = GetOffer(offerGuid);
            if (Offer == null) return false;
            if (!await CheckConstraints(ticket, ticketItem)) return false;
            ticket.SpecialOfferGUID = Offer.GUID;
            ticket.SpecialOfferType = SpecialOfferType.SXGD;
            ticket.IsDiscountPercentage = Offer.IsDiscountPercentage == true;
            CustomerDiscRatioHandler.HandelCustomerDisc(ticket);

            if (Offer.IsAppliedOnValueMultiplies != null && Offer.IsAppliedOnValueMultiplies.Value)
            {
                // With multiples on, the discount repeats for each whole spending step. Spending
                // 250 against a 100 threshold with a discount of 10 gives 2 × 10 = 20. The cast
                // truncates toward zero, and a null threshold gives 0.
                int ValueMultipliesCount = Offer.OfferSpentAmount != null ? (int)(ticket.SpendingAmount / Offer.OfferSpentAmount.Value) : 0;

                ticket.DiscValue = ValueMultipliesCount * Offer.Discount;
            }
            else
                ticket.SetDiscountValue(Offer.Discount);
           
            return true;
        }

        public override async Task<bool> CheckConstraints(TicketViewModel ticket, TicketItemViewModel ticketItem)
        {
            var isThereAppliedOffersOnticketItems = ticket.TicketSpecialOffer.Any(o => o.IsOfferApplied);
            var isCompoundWithOffers = Offer.IsCompoundWithOffers != null && Offer.IsCompoundWithOffers.Value;
            // The offer is accepted when no ticket item has an applied offer, or when items do but
            // this offer may compound with others.
            if (!isThereAppliedOffersOnticketItems || (isThereAppliedOffersOnticketItems & isCompoundWithOffers))
            {
                if (ApplySpecialOfferOnTicket(Offer, ticket))
                {
                    ticket.IsOfferApplied = true;
                    return true;
                }

                return false;
            }

            return false;
        }

        private bool ApplySpecialOfferOnTicket(Models.SpecialOffers.SpecialOffer offer, TicketViewModel ticket)
        {
            var offerSpentAmount = ((offer.OfferSpentAmount * 50) / 100);
            
            if (offerSpentAmount <= ticket.SpendingAmount &&
                offer.OfferSpentAmount <= ticket.SpendingAmount &&
                !ticket.IsPayTicket)
            {
                if (CheckDiscountValueConstraints(ticket.SpendingAmount, offer.Discount, offer.IsDiscountPercentage))
                    return true;
            }

            return false;
        }
    }
}
