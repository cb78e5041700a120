/*
 * Bundle offer spread over several item groups. Each bought or granted item is mapped to its group
 * key, quantities are summed per group, and the offer fits as many times as the scarcest group
 * allows. The base apply flow stores that count first. CheckConstraints then passes the item to
 * the shared group check keyed by the item's group, so each group tracks its own used quantity.
 * Successful items are tagged Bundle.
 */
using PosSmartDevices.Enum;
using PosSmartDevices.Models.SpecialOffers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PosSmartDevices.SpecialOffers
{
    public class BundleSpecialOffer : BaseSpecialOffer
    {
        public override async Task<bool> ApplySpecialOffer(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem, Guid offerGuid)
        {
            if (!await base.ApplySpecialOffer(ticket, ticketItem, offerGuid))
                return false;
            ticketItem.SpecialOfferType = SpecialOfferType.Bundle;
            return true;
        }

        public override async Task<bool> CheckConstraints(PageModels.TicketViewModel ticket, PageModels.TicketItemViewModel ticketItem)
        {
            if (ticket == null || Offer == null)
                return false;

            // An item with no matching group yields Guid.Empty and is rejected.
            Guid itemGuid = Offer.GetItemGroupGuid(ticketItem, false);
            if (itemGuid == Guid.Empty)
                return false;
            // The group GUID, not the offer GUID, becomes the AvailableQty key here.
            return await CheckGroupItemConstraints(itemGuid, ticket, ticketItem);
        }

        public override void CalcNumberOfAppliedSpecialOffer(PageModels.TicketViewModel currentTicket)
        {
            if (currentTicket == null)
                return;

            var offerGuid = Offer.GUID;
            PageModels.TicketSpecialOffer ticketOffer = currentTicket.TicketSpecialOffer.Where(o => o.SpecialOfferGuid == offerGuid).FirstOrDefault();
            if (ticketOffer == null)
                return;

            Dictionary<Guid, double> offerQtyInTicket = new Dictionary<Guid, double>();
            Dictionary<Guid, double> grantQtyInTicket = new Dictionary<Guid, double>();
            // Items that match the offer conditions go to offerQtyInTicket; only the rest are
            // tested as grant items.
            calculateOfferAndGrantQtyInTicket(currentTicket, offerQtyInTicket, grantQtyInTicket);
            List<int> countOfSpecialOffersApplied = new List<int>();
            // Each group adds one count, taken from the offer or grant totals according to its
            // IsOfferGroup flag.
            foreach (SpecialOfferGroup item in Offer.SpecialOfferGroups)
            {
                if (item.IsOfferGroup)
                {
                    calculateActualCountOfOffersInTicket(offerQtyInTicket, countOfSpecialOffersApplied, item);
                }
                else
                {
                    calculateActualCountOfOffersInTicket(grantQtyInTicket, countOfSpecialOffersApplied, item);
                }
            }
            // For example, a group needing 2 with 5 units and one needing 1 with 3 units give
            // floor(5/2) = 2 and 3, so the result is 2 applications.
            ticketOffer.CountOfSpecialOfferApplied = countOfSpecialOffersApplied.Min();
        }

        private void calculateOfferAndGrantQtyInTicket(PageModels.TicketViewModel currentTicket, Dictionary<Guid, double> offerQtyInTicket, Dictionary<Guid, double> grantQtyInTicket)
        {
            foreach (PageModels.TicketItemViewModel item in currentTicket.TicketItems)
            {
                if (Offer.DoesItemSatisfiesOfferConditions(item))
                {
                    updateOfferQtyList(offerQtyInTicket, item, true);
                }
                else if (Offer.DoesItemSatisfiesGrantConditions(item))
                {
                    updateOfferQtyList(grantQtyInTicket, item, false);
                }
            }
        }

        private void updateOfferQtyList(Dictionary<Guid, double> qtyInTicket, PageModels.TicketItemViewModel item, bool isOfferGroup)
        {
            // Items of the same group share one key, so their quantities add up.
            Guid itemGuid = Offer.GetItemGroupGuid(item, isOfferGroup);
            if (qtyInTicket.ContainsKey(itemGuid))
            {
                qtyInTicket[itemGuid] += item.Qty;
            }
            else
            {
                qtyInTicket.Add(itemGuid, item.Qty);
            }
        }

        private static void calculateActualCountOfOffersInTicket(Dictionary<Guid, double> offerQtyInTicket, List<int> countOfSpecialOffersApplied, SpecialOfferGroup item)
        {
            // A group with no units in the ticket contributes 0, which makes the minimum 0.
            if (!offerQtyInTicket.ContainsKey(item.SpecialOfferGroupItemGuid))
            {
                countOfSpecialOffersApplied.Add(0);
                return;
            }
            double qtyHaveSameOffer = offerQtyInTicket[item.SpecialOfferGroupItemGuid];
            double totalNeeded = (double)item.Qty;
            countOfSpecialOffersApplied.Add((int)Math.Floor((double)(qtyHaveSameOffer) / totalNeeded));
        }
    }
}
