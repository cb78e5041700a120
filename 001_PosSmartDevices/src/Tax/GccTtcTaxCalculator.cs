/*
 * Computes GCC tax for a ticket line on tax-inclusive bill types, building on TtcTaxCalculator.
 * Sales use the base result. Returns and exchanges from an earlier sale prorate the tax of the
 * matching original line and copy the original figures into the shared TaxState. Each Calculate
 * call also marks the ticket as TTC and stores the line's GCC tax code label in the state.
 */
using PosSmartDevices.Data;
using static PosSmartDevices.Data.DataRepository;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;
using System.Linq;

namespace PosSmartDevices.Tax
{
    class GccTtcTaxCalculator : TtcTaxCalculator
    {
        public override double GetPrice(TicketItemViewModel ticketItem)
        {
            return base.GetPrice(ticketItem);
        }
        public override string GetTaxText(TicketItemViewModel ticketItem)
        {
            return "VAT Inc. " + ticketItem.Material.TaxRatio.ToPrice() + " %";
        }

        public override double Calculate(TicketItemViewModel ticketItem, BillType billType, TicketViewModel ticket, TaxState state)
        {
            var value = 0.0;
            // Without an exchange transaction, an original ticket or a usable matching line, this
            // path returns 0.
            if (ticket.IsReturnTicketReturnedFromSale || ticket.IsReturnTicketForExchangeFromSale)
            {
                if (ticket.InMemoryDataRepository.ExchangeTransaction != null && ticket.InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket != null)
                {
                    // Runs against the same state, but its result is dropped; state.TaxValue is
                    // overwritten below when a match is found.
                    base.Calculate(ticketItem, billType, ticket, state);
                    var originalTicket = ticket.InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket;
                    // Matches on material GUID and unit type, and only the first such original
                    // line is used.
                    var orginalSimilarTicketItem =
                            originalTicket.TicketItems.FirstOrDefault(
                                ti => ti.MatGuid == ticketItem.MatGuid && ti.UnitType == ticketItem.UnitType);

                    if (orginalSimilarTicketItem != null && orginalSimilarTicketItem.Qty != 0 && orginalSimilarTicketItem.Tax != 0 && ticketItem.Qty != 0)
                    {
                        // Prorates by returned quantity: an original Qty of 4 and Tax of 8 with 1
                        // returned gives 1 * 8 / 4 = 2. The zero checks above keep this division
                        // defined.
                        value = ticketItem.Qty * orginalSimilarTicketItem.Tax / orginalSimilarTicketItem.Qty;
                        state.TaxValue = value;
                        state.OriginalTaxValue = orginalSimilarTicketItem.Tax;
                        state.OriginalItemValue = orginalSimilarTicketItem.Total;
                        state.OriginalQuantity = orginalSimilarTicketItem.Qty;
                        state.ReturnedQuantity = ticketItem.Qty;
                        state.IsGCCEnableWithReturnTicketOrExchangeFromSale = true;
                    }

                }
            }
            else
            {
                value = base.Calculate(ticketItem, billType, ticket, state);
            }
            ticket.TicketModel.TaxType = Enum.TaxType.TTC;
            state.GCCTaxCode = GetGCCTaxCodeName(ticketItem);
            return value;
        }

        public override double GetTaxableValue(TicketItemViewModel ticketItem)
        {
            return base.GetTaxableValue(ticketItem);
        }

        /// <summary>
        /// TaxCoding 1, 3 and 4 map to the standard-rated, zero-rated and exempt labels; any other
        /// value gives an empty string.
        /// </summary>
        private string GetGCCTaxCodeName(TicketItemViewModel ticketItem)
        {
            switch (ticketItem.Material.TaxCoding)
            {
                case 0:
                    return string.Empty;
                case 1:
                    return AppResources.GCCTaxCodingStandardRated;
                case 3:
                    return AppResources.GCCTaxCodingZeroRated;
                case 4:
                    return AppResources.GCCTaxCodingExempt;
                default:
                    return string.Empty;
            }
        }
    }
}
