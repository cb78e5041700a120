/*
 * Font slant choices; Normal is zero and the default.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum FontStyle
    {
        Normal = 0,
        Oblique = 1,
        Italic = 2
    }
}
