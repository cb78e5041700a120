/*
 * Coding check results from 1 to 10, with zero undefined. Quantity, price and value being zero
 * each get their own result.
 */
namespace PosSmartDevices.Enum
{
    public enum CodingValidationState
    {
        Valid = 1,
        Invalid = 2,
        JustValidKey = 3,
        IsSerialNumberMaterial = 4,
        QtyZero = 5,
        PriceZero = 6,
        ValueZero = 7,
        ExistZero = 8,
        NoResultFound = 9,
        IsBarCode = 10
    }
}
