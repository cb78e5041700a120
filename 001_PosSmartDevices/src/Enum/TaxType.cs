/*
 * Tax kinds in declaration order: None is 0, VAT is 1, TTC is 2.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TaxType
    {
        None,
        VAT,
        TTC
    }
}
