/*
 * Printed item kinds: image, barcode, several text column layouts and a line break.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PrintItemType
    {
        Image,
        Barcode,
        TextSingleColumn,
        TextTwoColumns,
        TextTotal,
        TextLineItem,
        TextFourColumns,
        LineBreak
    }
}
