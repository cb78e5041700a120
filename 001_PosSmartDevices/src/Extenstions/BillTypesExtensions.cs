namespace PosSmartDevices.Extenstions
{
    using PosSmartDevices.Common;
    using PosSmartDevices.Enum;

    public static class BillTypesExtensions
    {
        /// <summary>
        /// Maps a ticket type and order type to the bill type code; sales with an order type count
        /// as Order, and unknown ticket types map to Sales.
        /// </summary>
        public static int GetBillTypeCode(int ticketType, int orderType)
        {
            switch (ticketType)
            {                
                case (int)TicketType.Sales:
                    if (orderType == (int)OrderType.None)
                        return (int)BillTypesCode.Sales;
                    
                    return (int)BillTypesCode.Order;
                case (int)TicketType.ReturnedSales:
                    return (int)BillTypesCode.ReturnedSales;
                case (int)TicketType.Purchases:
                    return (int)BillTypesCode.Purchases;
                case (int)TicketType.ReturnedPurchases:
                    return (int)BillTypesCode.ReturnedPurchases;
                default:
                    return (int)BillTypesCode.Sales;
            }
        }
    }
}
