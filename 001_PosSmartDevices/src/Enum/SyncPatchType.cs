/*
 * Kinds of sync patch, explicitly numbered 1 to 11, so none equals the default 0.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum SyncPatchType
    {
        Station=1,
        User=2,
        Bill=3,
        Order=4,
        General=5,
        Customer=6,
        Material=7,
        Exchange=8,
        Print=9,
        SpecialOffers=10,
        MaterialImages = 11
    }
}
