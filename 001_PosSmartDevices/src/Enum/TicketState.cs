/*
 * Ticket lifecycle states; New is -1, so the default 0 means Paid, not New.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TicketState
    {
        New=-1,
        Paid=0,
        Opened=1,
        Canceled=2,
        Refund=3,
        Deleted=4,
        Waiting=5,
        Assigned = 6,
        InDelivery = 7,
        EnRoute=8,
        ClosingServiceCharge=9
    }
}
