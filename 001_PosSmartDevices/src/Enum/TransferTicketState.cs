/*
 * Ticket transfer flag: NotTransferred is the default 0, Transferred is 1.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TransferTicketState
    {
        NotTransferred,
        Transferred
    }
}
