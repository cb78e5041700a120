/*
 * Pairs a return coupon with a status value, so that one call can return both.
 */
using PosSmartDevices.Enum;

namespace PosSmartDevices.Models
{
    public class ReturnCouponResult
    {
        public POSSDReturnCoupon Coupon { get; set; }
        public ReturnCouponResultStatus Status { get; set; }
    }
}
