/*
 * Service connection scheme, by declaration order: http is 0, https is 1.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum ServiceConnectionType
    {
        http,
        https
    }
}
