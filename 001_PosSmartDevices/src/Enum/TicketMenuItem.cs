/*
 * Ticket menu entries numbered 0 to 11 by order, from Sales through MemoryView.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TicketMenuItem
    {
        Sales,
        Purchases,
        ReturnedSales,
        ExchangeSales,
        ReturnedPurchases,
        SalesOrder,
        TicketDigest,
        TicketNote,
        Barcode,
        PickupOrder,
        DeliveryOrder,
        MemoryView
    }
}
