/*
 * Groups a return coupon with its shift, station and ticket codes as private auto-properties.
 */
namespace PosSmartDevices.Helper
{
    using PosSmartDevices.Models;

    public class PrintReturnCouponHelper
    {
        private POSSDReturnCoupon ReturnCoupon { get; set; }

        private string ShiftCode { get; set; }
        private string StationCode { get; set; }
        private string TicketCode { get; set; }
    }
}
