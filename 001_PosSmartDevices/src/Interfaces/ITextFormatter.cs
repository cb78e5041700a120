/*
 * Refreshes a ticket item's discount and addition texts, with one method for each.
 */
using PosSmartDevices.PageModels;


namespace PosSmartDevices.Interfaces
{
    public interface ITextFormatter
    {
        void UpdateDiscountText(TicketItemViewModel ticketItem);
        void UpdateAdditionText(TicketItemViewModel ticketItem);
    }
}
