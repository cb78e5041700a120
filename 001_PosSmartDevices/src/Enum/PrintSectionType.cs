/*
 * Print section kinds numbered 1 to 9; no member has value 0, the enum's default.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintSectionType
    {
        Header=1,
        TicketInfo=2,
        Materials=3,
        Totals=4,
        Footer=5,
        OrderInfo=6,
        CustomerInfo=7,
        DeliveryInfo=8,
        DriverOrdersSummaryInfo=9
    }
}
