/*
 * Cash is 1 and Payment is 2; All is 3, their sum.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PaymentAction
    {
        Cash = 1,
        Payment = 2,
        All = 3
    }
}
