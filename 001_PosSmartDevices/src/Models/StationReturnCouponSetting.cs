/*
 * One station's return coupon settings: coupon type, optional account and expiry account, expiry
 * days, print design type, and whether it is used in payment.
 */
using PosSmartDevices.Enum;
using System;

namespace PosSmartDevices.Models
{
    public class StationReturnCouponSetting
    {
        public Guid GUID { get; set; }
        public Guid StationGUID { get; set; }
        public Guid? AccountGUID { get; set; }
        public Guid? ExpireAccountGUID { get; set; }
        public int? ExpiryDays { get; set; }
        public Guid? PrintDesignTypeGUID { get; set; }
        public CouponType Type { get; set; }
        public bool IsUsedInPayment { get; set; }
    }
}
