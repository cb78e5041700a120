/*
 * Coupon or card, with Coupon as the zero default.
 */
namespace PosSmartDevices.Enum
{
    public enum CouponType
    {
        Coupon = 0,
        Card = 1
    }
}
