/*
 * SQLite row keyed by CurrencyGuid alone, so each currency has one row whatever its ShiftGuid.
 */
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class MixModeShiftCashCurrency
    {
        [PrimaryKey]
        public Guid CurrencyGuid { get; set; }
        public Guid ShiftGuid { get; set; }
        public double CurrentShiftCash { get; set; }
    }
}
