/*
 * Rounding choices: none, up or down; NoRounding is the default 0.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum RoundingType
    {
        NoRounding,
        RoundingUp,
        RoundingDown
    }
}
