/*
 * Treats item prices as tax-inclusive: price and taxable value are divided by (1 + rate/100), and
 * the base VAT pipeline then runs on those tax-exclusive figures.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using System;
namespace PosSmartDevices.Tax
{
    public class TtcTaxCalculator : VatTaxCalculator
    {
        public override double GetPrice(TicketItemViewModel ticketItem)
        {
            if (NumberFormatExtensions.IsEqual(ticketItem.Material.TaxRatio , 0))
                return ticketItem.Price;
            // Example: price 115 at ratio 15 gives 115 / 1.15 = 100; a zero ratio returns the
            // price unchanged.
            return ticketItem.Price / (1 + ticketItem.Material.TaxRatio / 100);
        }

        public override string GetTaxText(TicketItemViewModel ticketItem)
        {
            return "TTC " + ticketItem.Material.TaxRatio.ToPrice() + " %";
        }
        public override double Calculate(TicketItemViewModel ticketItem, BillType billType, TicketViewModel ticket , TaxState state)
        {
            if (ticketItem == null) throw new ArgumentNullException("ticketItem");
            if (ticketItem.Material == null) throw new ArgumentNullException("ticketItem.Material");
            if (billType == null) throw new ArgumentNullException("billType");
            // Set before the base call, so it is filled even when the base returns 0 for a
            // non-positive total.
            state.ItemValueWithoutTax = GetTaxableValue(ticketItem);
            return base.Calculate(ticketItem, billType, ticket , state);
        }
        /// <summary>
        /// Base Calculate and its ticket-wide sums call this override.
        /// </summary>
        public override double GetTaxableValue(TicketItemViewModel ticketItem)
        {
            return (ticketItem.Qty * ticketItem.Price) / (1 + ticketItem.Material.TaxRatio / 100);
        }
    }
}
