/*
 * How a ticket relates to another; None is the default 0.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TicketRelationType
    {
        None,
        GeneralExchange,
        ExchangeFromSale,
        ReturnFromSale
    }
}
