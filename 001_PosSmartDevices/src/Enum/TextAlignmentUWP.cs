/*
 * Text alignments; Left and Start are both 1, and Right and End are both 2.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum TextAlignmentUWP
    {
        Center = 0,
        Left = 1,
        Start = 1,
        Right = 2,
        End = 2,
        Justify = 3,
        DetectFromContent = 4
    }
}
