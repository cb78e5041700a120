/*
 * Kind of data a print item holds: text, image or boolean.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintItemDataType
    {
        Text,
        Image,
        Boolean
    }
}
