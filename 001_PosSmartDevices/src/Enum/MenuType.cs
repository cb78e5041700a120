/*
 * Menu entries with implicit values, with LogOut first at zero.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum MenuType
    {
        LogOut,
        Products,
        Orders,
        SpecialOffers,
        Register,
        Settings,
        About,
        Reports
    }
}
