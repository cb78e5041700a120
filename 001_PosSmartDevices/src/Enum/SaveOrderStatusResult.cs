/*
 * Order save outcomes; Success is 0, and each other member is a failure reason.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum SaveOrderStatusResult
    {
        Success,
        OrderDateInvalid,
        EDDInvalid,
        Invalid,
        DownPaymentInvalid,
        NoConnectionError
    }
}
