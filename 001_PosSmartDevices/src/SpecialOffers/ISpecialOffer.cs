/*
 * Applies a special offer to a ticket item within its ticket, checks the offer's constraints,
 * cancels it, and counts how many offers the ticket has applied. Only ApplySpecialOffer names the
 * offer, by Guid; the other calls do not.
 */
using System;

namespace PosSmartDevices.SpecialOffers
{
    public interface ISpecialOffer
    {
        System.Threading.Tasks.Task<bool> ApplySpecialOffer(PosSmartDevices.PageModels.TicketViewModel ticket, PosSmartDevices.PageModels.TicketItemViewModel ticketItem, Guid offerGuid);
        System.Threading.Tasks.Task<bool> CheckConstraints(PosSmartDevices.PageModels.TicketViewModel ticket, PosSmartDevices.PageModels.TicketItemViewModel ticketItem);
        void CancelSpecialOffer(PosSmartDevices.PageModels.TicketViewModel ticket, PosSmartDevices.PageModels.TicketItemViewModel ticketItem);
        void CalcNumberOfAppliedSpecialOffer(PosSmartDevices.PageModels.TicketViewModel ticket);
    }
}
