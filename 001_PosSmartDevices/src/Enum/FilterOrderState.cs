/*
 * Order state filters as distinct bits, 2 through 64.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum FilterOrderState
    {
        Waiting = 2,
        Assigned = 4,
        InDelivery = 8,
        Canceled = 16,
        Paid = 32,
        All = 64
    }
}
