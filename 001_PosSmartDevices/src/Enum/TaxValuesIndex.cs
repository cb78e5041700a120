/*
 * Indexes of tax values, explicitly numbered from 1; 9 and 13 have no member, so the numbers are
 * not contiguous.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TaxValuesIndex
    {
        GCCTaxCoding = 1,
        OriginalItemValue = 2,
        ItemValue = 3,
        ItemValueWithoutTax = 4,
        ItemDiscount = 5,
        ItemShareOfTotalDiscount = 6,
        ItemAddition = 7,
        ItemShareOfTotalAddition = 8,
        TaxableValue = 10,
        OriginalQuantity = 11,
        ReturnedQuantity = 12,
        OriginalTaxValue = 14,
        TaxValue = 15
    }
}
