/*
 * Provides a tax calculator that reports no tax: its text is the localized None label and
 * Calculate returns 0.
 */
using PosSmartDevices.Models;
using PosSmartDevices.PageModels;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Tax
{
	public class NullTaxCalculator:VatTaxCalculator
	{
		public override string GetTaxText(TicketItemViewModel ticketItem)
		{
			return AppResources.None;
		}

		public override double Calculate(TicketItemViewModel ticketItem, BillType billType, TicketViewModel ticket,
			TaxState state)
		{
			// The VAT base calculation still runs with the state, but its result is discarded.
			base.Calculate(ticketItem, billType, ticket, state);
			return 0;
		}
	}
}
