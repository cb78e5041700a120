/*
 * Holds one currency entry (GUID, name, code, amount) for the per-currency lists of shift digest
 * rows and groups.
 */
using System;

namespace PosSmartDevices.PageModels
{
   public class ShiftDiegstCurrency
    {
        public Guid CurrencyGUID { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyCode { get; set; }
        public double AmountValue { get; set; }
    }
}
