using System;

namespace PosSmartDevices.Enum
{
    /// <summary>
    /// How a section item is rendered, numbered 0 to 11 by order; None is 10.
    /// </summary>
    public enum PrintSectionItemType
    {
        ImageStream,
        Bool,
        Text,
        Image,
        MultiLineText,
        LineBreak,
        LineBreakForItems,
        Barcode,
        InternalImage,
        TotalItem,
        None,
        BoolCenter
    }
}
