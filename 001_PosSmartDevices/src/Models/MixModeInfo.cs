/*
 * SQLite row keyed by ShiftGuid, one per shift, holding that shift's highest ticket,
 * external-operation and order numbers and its current cash.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class MixModeInfo
    {
        [PrimaryKey]
        public Guid ShiftGuid { get; set; }
        public int MaxSalesTicketNumber { get; set; }
        public int MaxPurchasesTicketNumber { get; set; }
        public int MaxReturnedSalesTicketNumber { get; set; }
        public int MaxReturnedPurchasesTicketNumber { get; set; }
        public int MaxExternalOperationNumber { get; set; }
        public int MaxOrderNumber { get; set; }
        public double CurrentShiftCash { get; set; }
    }
}
