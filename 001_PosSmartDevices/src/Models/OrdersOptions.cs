/*
 * Per-station order settings: order type, down-payment account, whether cancel or back-to-waiting
 * reasons are required, and default customer city, country and area Guids.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class OrdersOptions 
    {
        public Guid GUID { get; set; }
        public Guid StationGUID { get; set; }
        public int OrderType { get; set; }
        public Guid DownPaymentAccountGUID { get; set; }
        public bool ForceCancelReason { get; set; }
        public bool ForceBackToWaitingReason { get; set; }
        public Guid DefaultCustomerCityGUID { get; set; }
        public Guid DefaultCustomerCountryGUID { get; set; }
        public Guid DefaultCustomerAreaGUID { get; set; }
    }
}
