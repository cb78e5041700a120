/*
 * Shared workflow for applying a special offer to one ticket item. ApplySpecialOffer loads the
 * offer from the station manager into the Offer property and may refresh its expiry state. It then
 * lets the subclass count how many times the offer fits the ticket, and lets the subclass's
 * CheckConstraints settle the item's offered quantity, usually through CheckGroupItemConstraints.
 * TicketSpecialOffer entries on the ticket carry that count, the quantity already used per key,
 * and whether each item got the offer. For offers with a positive ExpireQty, remaining stock is
 * checked against the data repository; when it is exhausted, the offer state is updated and the
 * offer is cancelled on the item.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Enum;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.Models.SpecialOffers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class BaseSpecialOffer : ISpecialOffer
    {
        /// <summary>
        /// This is resolved through GetStationSpecialOfferManager on every access rather than
        /// stored.
        /// </summary>
        protected StationSpecialOfferManager StationSpecialOfferManager => StationSpecialOfferManager.GetStationSpecialOfferManager();
        /// <summary>
        /// ApplySpecialOffer sets this, and CancelSpecialOffer overwrites it when it reloads a
        /// ticket-level offer. Later calls on the same instance therefore see whichever offer was
        /// loaded last.
        /// </summary>
        protected SpecialOffer Offer { get; set; }

        protected SpecialOffer GetOffer(Guid offerGuid)
        {
            return StationSpecialOfferManager.GetSpecialOfferWithGuid(offerGuid);
        }

        public virtual async Task<bool> ApplySpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem, Guid offerGuid)
        {
            if (ticket == null) return false;
            //INIT SPECIAL OFFER
            Offer = GetOffer(offerGuid);
            if (Offer == null) return false;
            //Update IsQtyExpired State For SpecialOffers 
            if (Offer.IsNotifyWhenclosetoOffer.Value && Offer.ExpireQty != default(double))
                await UpdateIsQtyExpiredState();


            //SET NumberOfSpecialOfferApplied
            CalcNumberOfAppliedSpecialOffer(ticket);//customized in each special offer
            if (!await CheckConstraints(ticket, ticketItem))//customized in each special offer
                return false;

            ticketItem.SpecialOfferGUID = Offer.GUID;
            ticketItem.DiscountType = (DiscountType)(Offer.IsDiscountPercentage ? 1 : 0);
            // A fixed discount is scaled by SpecialOfferQty, which CheckConstraints has just set.
            // For example, 1.5 off with 2 offered units gives 3.
            ticketItem.DiscountValue = Offer.IsDiscountPercentage ? Offer.Discount : Offer.Discount * ticketItem.SpecialOfferQty;
            ticketItem.PresentQty = 0;
            ticketItem.PresentValue = 0;
            return true;
        }

        /// <summary>
        /// The base version rejects every item; subclasses override it.
        /// </summary>
        public virtual async Task<bool> CheckConstraints(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            return false;
        }

        public async Task<bool> CheckGroupItemConstraints(Guid itemGuid, PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            // Two entries are used here. The offer-wide entry, found by offer GUID, holds the
            // count and AvailableQty, which records the quantity already granted per key.
            // ticketOffer is the entry for this item.
            PageModels.TicketSpecialOffer ticketspecialOffer = ticket.TicketSpecialOffer.FirstOrDefault(o => o.SpecialOfferGuid == Offer.GUID);
            if (ticketspecialOffer == null || ticketspecialOffer.CountOfSpecialOfferApplied <= 0)
                return false;
            //shortcut for count of offers we can apply
            int countOfSpecialOfferApplied = ticketspecialOffer.CountOfSpecialOfferApplied;

            PageModels.TicketSpecialOffer ticketOffer = ticket.TicketSpecialOffer.FirstOrDefault(t => t.TicketItemGuid == ticketItem.GUID);
            float usedQty = 0;
            var doesItemExistsInAvailableQtyList = ticketspecialOffer.AvailableQty.ContainsKey(itemGuid);
            if (doesItemExistsInAvailableQtyList)
                usedQty = ticketspecialOffer.AvailableQty[itemGuid];

            double offerMaxQty = Offer.MaxQty.HasValue ? Offer.MaxQty.Value : 0;
            double offerExpireQty = Offer.ExpireQty.HasValue ? Offer.ExpireQty.Value : 0;
            double offerGrantQty = Offer.GetGrantQty(itemGuid);
            int maxCountOfOffersToBeApplied = countOfSpecialOfferApplied;
            if (offerMaxQty > 0)
            {
                maxCountOfOffersToBeApplied = Math.Min((int)offerMaxQty, countOfSpecialOfferApplied);
            }
            if (offerExpireQty > 0)
            {
                maxCountOfOffersToBeApplied = Math.Min(maxCountOfOffersToBeApplied, (int)offerExpireQty);
            }

            // For example, take grant qty 1 and a count of 3 capped by MaxQty 2, with 1 unit
            // already used and item Qty 4. Then |2 - 1| = 1, so only 1 unit gets the offer.
            double remainingQtyOfOffer = Math.Abs((offerGrantQty * maxCountOfOffersToBeApplied) - usedQty);
            double qtyToBeApplied = remainingQtyOfOffer >= ticketItem.Qty ? ticketItem.Qty : remainingQtyOfOffer;

            if (!CheckDiscountValueConstraints(ticketItem.PriceWithoutTax * qtyToBeApplied, Offer.Discount * qtyToBeApplied, Offer.IsDiscountPercentage))
            {
                ticketOffer.IsOfferApplied = false;
                return false;
            }

            // This returns 0 unless the offer has a positive ExpireQty, so without expiry the next
            // line falls back to qtyToBeApplied.
            double numberOfOfferstoBeApplied = await GetNumberOfOffersTobeAppliedWithExpireQty(ticketItem, usedQty, maxCountOfOffersToBeApplied, qtyToBeApplied, offerGrantQty);

            ticketItem.SpecialOfferQty = (offerExpireQty > 0 || numberOfOfferstoBeApplied > 0) ? numberOfOfferstoBeApplied : qtyToBeApplied;

            ticketItem.NumberOfSpecialOfferApplied = (int)(ticketItem.SpecialOfferQty / offerGrantQty);
            if (ticketItem.SpecialOfferQty != 0 && qtyToBeApplied != 0)
            {
                ticketOffer.SpecialOfferQty = ticketItem.SpecialOfferQty;
                ticketOffer.IsOfferApplied = true;
                float certainQty = (float)qtyToBeApplied;
                // Adding the applied quantity here makes the next item under the same key see it
                // as used.
                if (doesItemExistsInAvailableQtyList)
                    ticketspecialOffer.AvailableQty[itemGuid] += certainQty;
                else
                    ticketspecialOffer.AvailableQty.Add(itemGuid, certainQty);
                return true;
            }
            return false;
        }

        public async Task<double> GetNumberOfOffersTobeAppliedWithExpireQty(PageModels.TicketItemViewModel ticketItem, float usedQty, int maxCountOfOffersToBeApplied, double qtyToBeApplied, double offerGrantQty)
        {
            double numberOfOfferstoBeApplied = 0;

            // A null ExpireQty is not greater than 0, so such offers skip the stock lookup.
            if (Offer.ExpireQty > 0)
            {

                int availableCountOfOffer = await DataRepository.SpecialOfferService.GetAvailableCountOfOfferToApplied(Offer.GUID);
                if (availableCountOfOffer <= 0)
                {
                    UpdateStateAndCancelOffer(ticketItem);
                }
                else
                {

                    double remainingQtyOfOfferForAvailableQty = Math.Abs((offerGrantQty * availableCountOfOffer) - usedQty);
                    double qtyToBeAppliedForAvailableQty = remainingQtyOfOfferForAvailableQty >= ticketItem.Qty ? ticketItem.Qty : remainingQtyOfOfferForAvailableQty;
                    // Despite its name, the result is a quantity. If the stock still covers
                    // maxCountOfOffersToBeApplied, the already computed qtyToBeApplied is kept;
                    // otherwise the quantity is recomputed from the stock count.
                    numberOfOfferstoBeApplied = maxCountOfOffersToBeApplied <= availableCountOfOffer ? qtyToBeApplied : qtyToBeAppliedForAvailableQty;

                }

            }

            return numberOfOfferstoBeApplied;
        }


        /// <summary>
        /// Caps a quantity by what the offer's stock still allows after the quantity already on the
        /// ticket; at 0 or below the offer is expired and cancelled on this item.
        /// </summary>
        protected async Task<double> GetAvailableQty(PageModels.TicketItemViewModel ticketItem, SpecialOffer offer, double offerQtyInTicket, double availableQtyInTicket)
        {
            double qtyToCompare = 0;

            // For example, stock 10 with 7 already offered on the ticket leaves 3; with
            // availableQtyInTicket 5 the result is 3.
            double availableQtyInOffer = (await DataRepository.SpecialOfferService.GetAvailableOfferQty(offer.GUID)) - offerQtyInTicket;
            if (availableQtyInOffer <= 0)
            {

                SpecialOffersService.UpdateOfferState(offer.GUID);

                qtyToCompare = 0;
                // Passing a null ticket resets only this item's offer fields.
                CancelSpecialOffer(null, ticketItem);
            }
            else
                qtyToCompare = availableQtyInTicket >= availableQtyInOffer ? availableQtyInOffer : availableQtyInTicket;

            return qtyToCompare;
        }

        public void UpdateStateAndCancelOffer(PageModels.TicketItemViewModel ticketItem)
        {
            SpecialOffersService.UpdateOfferState(Offer.GUID);

            CancelSpecialOffer(null, ticketItem);
        }
        public virtual void CancelSpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            if (ticket == null && ticketItem == null)
                return;
            // Item fields are reset only when the item actually carries an offer.
            if (ticketItem != null && ticketItem.SpecialOfferGUID != Guid.Empty)
            {
                ticketItem.SpecialOfferGUID = Guid.Empty;
                ticketItem.SpecialOfferType = SpecialOfferType.None;
                ticketItem.DiscountType = DiscountType.Percentage;
                ticketItem.DiscountValue = 0;
                ticketItem.PresentQty = 0;
                ticketItem.PresentValue = 0;
            }
            if (ticket != null && !ticket.SpecialOfferGUID.IsNullOrEmpty())
            {
                // This reloads Offer from the ticket-level GUID and replaces whatever the instance
                // held.
                Offer = GetOffer(ticket.SpecialOfferGUID.Value);
                if (Offer == null)
                    return;

                if (ticket.TicketItems != null)
                {
                    //Check other items has the same offer like this
                    if (ticket.TicketItems.Any(item => item.SpecialOfferType == Offer.Type))
                        return;
                }
                // This is reached only when TicketItems is null or no item still carries this
                // offer type.
                ticket.SpecialOfferGUID = Guid.Empty;
                ticket.SpecialOfferType = SpecialOfferType.None;
                ticket.IsDiscountPercentage = true;
                ticket.DiscValue = 0;

                // Cancel the global used state and used offer for it`s constraints
                ticket.ApplySpecialOfferStateforTicket = ApplyOfferState.ThereIsNoOfferToApply;
                // Removing an SXGD offer also recalculates the customer discount.
                if (Offer.Type == SpecialOfferType.SXGD)
                    Common.CustomerDiscRatioHandler.HandelCustomerDisc(ticket);
            }
        }

        public virtual void CalcNumberOfAppliedSpecialOffer(PageModels.TicketViewModel ticket)
        {

        }

        public virtual bool CheckDiscountValueConstraints(double itemPrice, double offerDiscount, bool isDiscountPercentage)
        {
            // Percentage discounts always pass. A fixed discount fails when FindDifference of the
            // line price and the total discount is negative.
            if (!isDiscountPercentage && NumberFormatExtensions.FindDifference((double)itemPrice, offerDiscount) < 0)
                return false;
            return true;
        }

        private async Task UpdateIsQtyExpiredState()
        {
            int availableCountOfOffer = 0;
            // Slides offers read a quantity truncated to int, while other types read a count of
            // applications.
            if (Offer.Type == SpecialOfferType.Slides)//get available qty
                //offer NatureQty =2   ,  offer qty =1
                //1 ticket =2 times from offer
                availableCountOfOffer = (int)await DataRepository.SpecialOfferService.GetAvailableOfferQty(Offer.GUID);
            else
                availableCountOfOffer = await DataRepository.SpecialOfferService.GetAvailableCountOfOfferToApplied(Offer.GUID);


            // 0 or below marks the offer expired; the count itself is not cached.
            if (availableCountOfOffer <= 0)
                SpecialOffersService.UpdateOfferState(Offer.GUID);
        }
    }
}
