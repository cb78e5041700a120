/*
 * Order payment methods numbered 1 to 3; zero is undefined.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum OrderPaymentMethods
    {
        Cash = 1,
        Credit = 2,
        CollectOrdersBeforDelivery = 3
    }
}
