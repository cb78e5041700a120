/*
 * Holds the tickets of an exchange (the return, the new sale and the original sale) and derives
 * net amounts for the exchange by taking a chosen net of the sale ticket minus the return ticket's
 * SubNet. The four net getters return 0 when either the sale or the return ticket is missing.
 */
using PosSmartDevices.Enum;


namespace PosSmartDevices.PageModels
{
    public class ExchangeTransactionViewModel
    {
        public TicketViewModel SaleReturnTicket { get; set; }
        public TicketViewModel SaleTicket { get; set; }
        public TicketViewModel OriginalSaleTicket { get; set; }

        /// <summary>
        /// For example, a sale SubNet of 50 and a return SubNet of 20 give 30.
        /// </summary>
        public double GetSaleTicketNet()
        {
            if (SaleTicket == null || SaleReturnTicket == null)
                return 0;
            else
                return SaleTicket.SubNet - SaleReturnTicket.SubNet;
        }

        public double GetSaleTicketNetWithoutTax()
        {
            if (SaleTicket == null || SaleReturnTicket == null)
                return 0;
            else
                return SaleTicket.GetNetWithoutTax() - SaleReturnTicket.SubNet;
        }

        public double GetSaleTicketNetWithoutTaxAndDiscounts()
        {
            if (SaleTicket == null || SaleReturnTicket == null)
                return 0;
            else
                return SaleTicket.GetNetWithoutTaxAndDiscounts() - SaleReturnTicket.SubNet;
        }

        public double GetNetWithoutTaxTaxAndSGPDiscounts()
        {
            if (SaleTicket == null || SaleReturnTicket == null)
                return 0;
            else
                return SaleTicket.GetNetWithoutTaxAndSGPDiscounts() - SaleReturnTicket.SubNet;
        }

        /// <summary>
        /// Requires SaleReturnTicket to be set, because unlike the net getters it has no null
        /// guard.
        /// </summary>
        public TicketRelationType GetExchangeType()
        {
            return SaleReturnTicket.RelationType;
        }
    }
}
