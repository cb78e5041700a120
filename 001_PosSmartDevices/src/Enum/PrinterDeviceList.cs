/*
 * Printer device kinds, numbered 0 to 3 in declaration order.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrinterDeviceList
    {
        SocketPrinting,
        Bixolon,
        Others,
        CustomWrapper
    }
}
