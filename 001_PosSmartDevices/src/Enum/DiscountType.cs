/*
 * A discount as a fixed value or a percentage; Value is zero.
 */
namespace PosSmartDevices.Enum
{
    public enum DiscountType
    {
        Value = 0,
        Percentage = 1
    }
}
