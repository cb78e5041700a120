/*
 * Applies a quantity-tiered discount. The total quantity of ticket items meeting Offer's
 * conditions selects the slide with the highest FromQty not above that total. That slide's
 * DiscountValue then overwrites Offer.Discount. CheckConstraints runs this edit first, so every
 * later discount check in it uses the chosen slide's value. ApplySpecialOffer runs the base
 * application and tags the item as Slides.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.SpecialOffers;
using PosSmartDevices.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class SlidesSpecialOffer : BaseSpecialOffer
    {
        #region Public functions

        public override async Task<bool> ApplySpecialOffer(TicketViewModel ticket, TicketItemViewModel ticketItem, Guid offerGuid)
        {
            var isOfferApplied = await base.ApplySpecialOffer(ticket, ticketItem, offerGuid);
            if (!isOfferApplied)
                return false;

            ticketItem.SpecialOfferType = SpecialOfferType.Slides;
            return true;
        }

        /// <summary>
        /// Mutates the shared offer object and records the chosen slide on the item. Returns false
        /// when no slide fits.
        /// </summary>
        public bool EditOfferBeforeApplying(TicketViewModel ticket, TicketItemViewModel ticketItem, SpecialOffer offer)
        {
            var finalSlide = GetSlide(ticket, offer);
            if (finalSlide == null) return false;
            offer.Discount = finalSlide.DiscountValue.Value;
            ticketItem.SpecialOfferSlideGUID = finalSlide.GUID;

            return true;
        }

        public override async Task<bool> CheckConstraints(TicketViewModel ticket, TicketItemViewModel ticketItem)
        {
            var isOfferEditted = EditOfferBeforeApplying(ticket, ticketItem, Offer);
            if (!isOfferEditted) return false;
            var ticketOffer = ticket.TicketSpecialOffer.FirstOrDefault(t => t.TicketItemGuid == ticketItem.GUID);

            if (ticket == null || Offer == null)
                return false;

            var allItemsAppliedOffer = new List<TicketItemViewModel>();

            var itemsSatisfyOffer = ticket.TicketSpecialOffer.Where(s => s.SpecialOfferGuid == Offer.GUID).ToList();
            var offerQtyInTicket = itemsSatisfyOffer.Sum(f => f.SpecialOfferQty);
            // Validation uses the full item quantity, and a failure marks the item's ticket-offer
            // entry as not applied.
            var isDiscountValueValid = CheckDiscountValueConstraints(ticketItem.PriceWithoutTax * ticketItem.Qty,
                                                            Offer.Discount * ticketItem.Qty, Offer.IsDiscountPercentage);
            if (!isDiscountValueValid)
            {
                ticketOffer.IsOfferApplied = false;
                return false;
            }

            // Without an expiry quantity, the whole item quantity is granted.
            var qtyToAppliyOffer = ticketItem.Qty;
            if (Offer.ExpireQty != null && Offer.ExpireQty > 0)
            {
                // Stock left is the repository's available quantity minus what this ticket already
                // granted. Example: 10 available and 7 granted leaves 3, so an item of Qty 5 gets
                // 3.
                var availableQty = await DataRepository.SpecialOfferService.GetAvailableOfferQty(Offer.GUID)
                                        - (float)offerQtyInTicket;
                // Zero or a negative remainder leaves nothing to apply.
                if (availableQty <= 0)
                {
                    // An exhausted offer has its stored state updated and is cancelled on this
                    // item.
                    SpecialOffersService.UpdateOfferState(Offer.GUID);
                    qtyToAppliyOffer = 0;

                    CancelSpecialOffer(null, ticketItem);
                }
                else
                    qtyToAppliyOffer = ticketItem.Qty >= availableQty ? availableQty : ticketItem.Qty;
            }
            if (qtyToAppliyOffer.IsNotEqual(0))
            {
                ticketItem.SpecialOfferQty = ticketOffer.SpecialOfferQty = qtyToAppliyOffer;
                ticketOffer.IsOfferApplied = true;
                // ticketItem.SpecialOfferSlideGUID is set once in EditOfferBeforeApplying

                return true;
            }
            return false;
        }

        #endregion Public functions

        #region Private functions

        /// <summary>
        /// Picks the slide with the largest FromQty not above the ticket total. With FromQty 2, 5
        /// and 10, a total of 7 returns the slide at 5, a total of 12 returns the last slide, and a
        /// total of 1 returns null at the first step. A total of 0 or no slides also returns null.
        /// </summary>
        private SpecialOfferSlide GetSlide(TicketViewModel currentTicket, SpecialOffer offer)
        {
            if (offer.SpecialOfferSlides == null) return null;
            double specialOfferQty = calculateSpecialOfferQty(currentTicket, offer.GUID);
            if (specialOfferQty == 0)
                return null;

            var sortedSpecialOfferSlides = offer.SpecialOfferSlides.OrderBy(so => so.FromQty).ToList();
            for (int i = 0; i < sortedSpecialOfferSlides.Count(); i++)
            {
                if (i == 0 && specialOfferQty < sortedSpecialOfferSlides[i].FromQty)
                {
                    return null;
                }

                if (i == sortedSpecialOfferSlides.Count() - 1 && sortedSpecialOfferSlides[i].FromQty <= specialOfferQty)
                {
                    return sortedSpecialOfferSlides[i];
                }

                if (sortedSpecialOfferSlides[i].FromQty > specialOfferQty)
                {
                    if (i > 0)
                        return sortedSpecialOfferSlides[i - 1];
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the Qty of every ticket item meeting Offer's conditions. Only the current Offer is
        /// consulted.
        /// </summary>
        private double calculateSpecialOfferQty(TicketViewModel currentTicket, Guid offerGuid, bool isOfferGroup = true)
        {
            double totalQty = 0;

            foreach (var item in currentTicket.TicketItems)
            {
                if (Offer.DoesItemSatisfiesOfferConditions(item))
                    totalQty += item.Qty;
            }

            return totalQty;
        }

        #endregion Private functions
    }
}
