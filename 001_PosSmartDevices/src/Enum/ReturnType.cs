/*
 * Return kinds: general, or from a sale; General is the default.
 */
namespace PosSmartDevices.Enum
{
    public enum ReturnType
    {
        General,
        FromSales
    }
}
