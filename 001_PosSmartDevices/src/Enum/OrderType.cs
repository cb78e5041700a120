/*
 * Order kinds: None at zero, then Pickup and Delivery.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum OrderType
    {
        None=0,
        Pickup = 1,
        Delivery =2,
    }
}
