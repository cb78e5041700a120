/*
 * Computes GCC tax for a ticket line on bill types whose prices exclude tax, building on
 * VatTaxCalculator. Sales use the base result. Returns and exchanges from an earlier sale prorate
 * the tax of the matching original line and record the original figures in the TaxState. Every
 * call stores the line's GCC tax code label, and unlike the TTC variant it leaves the ticket's tax
 * type unchanged.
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
	class GccVatTaxCalculator : VatTaxCalculator
	{
		public override double GetPrice(TicketItemViewModel ticketItem)
		{
			return base.GetPrice(ticketItem);
		}

		public override string GetTaxText(TicketItemViewModel ticketItem)
		{
			return "VAT " +  ticketItem.Material.TaxRatio.ToPrice() + " %";
		}

		public override double Calculate(TicketItemViewModel ticketItem, BillType billType, TicketViewModel ticket,TaxState state)
		{
			var value = 0.0;
			if (ticket.IsReturnTicketReturnedFromSale || ticket.IsReturnTicketForExchangeFromSale)
			{
				// If there is no exchange transaction, no original ticket, or no matching line
				// with non-zero quantities and tax, value stays 0.
				if (ticket.InMemoryDataRepository.ExchangeTransaction != null && ticket.InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket != null)
				{
					base.Calculate(ticketItem, billType, ticket, state);
					var originalTicket = ticket.InMemoryDataRepository.ExchangeTransaction.OriginalSaleTicket;
					// Takes the first original line with the same material GUID and unit type.
					var orginalSimilarTicketItem =
						originalTicket.TicketItems.FirstOrDefault(
							ti => ti.MatGuid == ticketItem.MatGuid && ti.UnitType == ticketItem.UnitType);
					if (orginalSimilarTicketItem != null && orginalSimilarTicketItem.Qty != 0 && orginalSimilarTicketItem.Tax != 0 && ticketItem.Qty != 0)
					{
						// For example, an original Qty of 2 and Tax of 6 with 1 returned gives 1 *
						// 6 / 2 = 3.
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
				value = base.Calculate(ticketItem, billType, ticket,state);
			}
			state.GCCTaxCode = GetGCCTaxCodeName(ticketItem);
			return value;
		}

		public override double GetTaxableValue(TicketItemViewModel ticketItem)
		{
			return base.GetTaxableValue(ticketItem);
		}

		/// <summary>
		/// Uses the same mapping as the TTC variant: 1, 3 and 4 give localized labels, and all
		/// other values give an empty string.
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
