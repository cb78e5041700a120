/*
 * Custom print layouts; TypeNone is zero and the default.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomePrintDesignType
    {
        TypeNone = 0,
        SalesOrderDelivery = 1,
        SalesOrderPickup = 2,
        DriverSummary = 3
    }
}
