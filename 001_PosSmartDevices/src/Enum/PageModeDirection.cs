/*
 * Names four page-mode print rotations, numbered 0 to 3.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PageModeDirection
    {
        PRINTER_PD_0=0,
        PRINTER_PD_LEFT90=1,
        PRINTER_PD_180=2,
        PRINTER_PD_RIGHT90=3
    } 
}
