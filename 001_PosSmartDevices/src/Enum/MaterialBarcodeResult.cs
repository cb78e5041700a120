/*
 * How many materials a barcode matched: none, one or several.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum MaterialBarcodeResult
    {
        NoMaterial = 0,
        OneMaterial = 1,
        DublicatedMaterials = 2
    }
}
