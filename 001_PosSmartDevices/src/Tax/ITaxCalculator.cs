/*
 * Computes a ticket item's tax from its bill type, its ticket and a TaxState, and also gives the
 * item's taxable value, price and tax text.
 */
namespace PosSmartDevices.Tax
{
    public interface ITaxCalculator
    {
        double Calculate(PosSmartDevices.PageModels.TicketItemViewModel ticketItem, PosSmartDevices.Models.BillType billType, PosSmartDevices.PageModels.TicketViewModel ticket, TaxState state);
        double GetTaxableValue(PosSmartDevices.PageModels.TicketItemViewModel ticketItem);
        double GetPrice(PosSmartDevices.PageModels.TicketItemViewModel ticketItem);
        string GetTaxText(PosSmartDevices.PageModels.TicketItemViewModel ticketItem);
    }
}
