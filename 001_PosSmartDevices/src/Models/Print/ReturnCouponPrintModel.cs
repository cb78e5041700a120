/*
 * Bundles a return coupon, its ticket view model and the salesperson's name so they can be printed
 * together.
 */
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Models.Print
{
    public class ReturnCouponPrintModel
    {
        public POSSDReturnCoupon ReturnCouponModel { get; set; }
        public TicketViewModel ReturnModel { get; set; }
        public string SalesPersonName { get; set; }
    }
}
