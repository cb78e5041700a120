/*
 * Per-currency cash figures for one shift, linked by ShiftGUID and CurrencyGUID: opening, float
 * and counted cash, with opening and float cash also held as CurVal amounts.
 */
using System;

namespace PosSmartDevices.Models
{
    public class POSSDShiftCashCurrency
    {
        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }
        public Guid ShiftGUID { get; set; }
        public Guid CurrencyGUID { get; set; }
        public double OpeningCash { get; set; }
        public double OpeningCashCurVal { get; set; }
        public double FloatCash { get; set; }
        public double FloatCashCurVal { get; set; }
        public double CountedCash { get; set; }
        public string CentralBoxReceiptId { get; set; }
    }
}
