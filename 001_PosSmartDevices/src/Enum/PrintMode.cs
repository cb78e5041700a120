/*
 * Printer mode: line mode is 0 and page mode is 1.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintMode
    {
        LineMode = 0,
        PageMode = 1,
    }
}
