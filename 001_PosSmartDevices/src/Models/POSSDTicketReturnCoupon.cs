/*
 * Links a ticket to a return coupon with an amount, a type and an IsReceipt flag. ReturnCouponGUID
 * may be null, and each new instance gets a fresh GUID.
 */
using System;

namespace PosSmartDevices.Models
{
    public class POSSDTicketReturnCoupon : ModelBase
    {
        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }
        public Guid TicketGUID { get; set; }
        public Guid? ReturnCouponGUID { get; set; }
        public double Amount { get; set; }
        public bool IsReceipt { get; set; }
        public int Type { get; set; }

        public POSSDTicketReturnCoupon()
        {
            GUID = Guid.NewGuid();
        }
    }
}
