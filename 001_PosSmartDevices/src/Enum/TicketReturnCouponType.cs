/*
 * Return coupon direction on a ticket: delivery is 0 and receipt is 1.
 */
namespace PosSmartDevices.Enum
{
    public enum TicketReturnCouponType
    {
        Delivery,
        Receipt
    }
}
