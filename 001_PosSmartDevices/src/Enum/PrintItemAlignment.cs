/*
 * Horizontal alignment of a printed item: left 0, center 1, right 2.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintItemAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
