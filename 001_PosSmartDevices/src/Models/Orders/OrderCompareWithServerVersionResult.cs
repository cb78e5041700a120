/*
 * Outcome of comparing a local order with its server copy; None is 0.
 */
namespace PosSmartDevices.Models.Orders
{
    public enum OrderCompareWithServerVersionResult
    {
        None,
        TheSame,
        ItemsIsChanged,
        StateIsChanged,
        DriverIsChanged,
        CustomerIsChanged,
        NotExistOnServer
    }
}
