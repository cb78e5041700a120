/*
 * Three page targets named Products, Orders and SalesOrder, numbered 0 to 2.
 */
namespace PosSmartDevices.Enum
{
    public enum SaveOrderMovingPages
    {
        Products,
        Orders,
        SalesOrder
    }
}
