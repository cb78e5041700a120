/*
 * Order type filters; All is 6, which is Delivery (2) plus Pickup (4).
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum FilterOrderType
    {
        Delivery=2,
        Pickup=4,
        All =6
        
    }
}
