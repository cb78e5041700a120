/*
 * Buttons on a print view: start a new transaction or print.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintViewButtonType
    {
        NewTransaction,
        Print
    }
}
