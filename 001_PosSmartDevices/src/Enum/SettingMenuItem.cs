/*
 * Settings menu entries, numbered 0 to 4 in declaration order.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum SettingMenuItem
    {
        Personalize,
        Sync,
        About,
        Printing,
        DeviceInfo
    }
}
