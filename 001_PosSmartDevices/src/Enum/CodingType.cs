/*
 * Which of quantity, price and value a coding carries, from None at 0 to all three at 7.
 */
namespace PosSmartDevices.Enum
{
    public enum CodingType
    {
        None = 0,
        Qty = 1,
        Price = 2,
        Value = 3,
        QtyAndPrice = 4,
        QtyAndValue = 5,
        PriceAndValue = 6,
        QtyAndPriceAndValue = 7
    }
}
