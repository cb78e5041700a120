/*
 * Column layouts for printed rows, implicitly numbered 0 to 6 by declaration order.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintColumnType
    {
        SingleColumn,
        TwoEqualColumn,
        FourEqualColumn,
        TotalLineColumn1,
        TotalLineColumn2,
        LineItemFourColumnColumn1,
        LineItemFourColumnEqualColumn
    }
}
