/*
 * Return coupon check outcomes; Invalid is first, so it is the default 0.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum ReturnCouponResultStatus
    {
        Invalid,
        Expired,
        Success,
        Used,
        Error,
        EDDInvalid,
        OpenDateInavlid,
        DublicatedCouponCode
    }
}
