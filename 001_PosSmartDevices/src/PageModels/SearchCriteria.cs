/*
 * Carries ticket search filters: code, customer, optional date range and station, plus the current
 * right-to-left layout setting.
 */
using PosSmartDevices.Common;
using System;

namespace PosSmartDevices.PageModels
{
    public class SearchCriteria
    {
        public string TicketCode { get; set; }
        public string Customer { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Guid StationGuid { get; set; }
        public bool IsRTL { get => Configuration.IsRtl(); }
    }
}
