/*
 * No member has value 2; SalesOrder is 3 and DriverOrdersSummary is 4.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintDesignType
    {
        None = 0,
        Sales = 1,
        SalesOrder=3,
        DriverOrdersSummary=4
    }
}
