/*
 * Kinds of group: normal, collective or material, with Normal at zero.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum GroupKind
    {
        Normal = 0,
        Collective = 1,
        Material = 2
    }
}
