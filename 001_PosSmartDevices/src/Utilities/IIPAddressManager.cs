/*
 * Gives an IP address, returned as a string by its single method.
 */
namespace PosSmartDevices.Utilities
{
    public interface IIPAddressManager
    {
        string GetIPAddress();
    }
}
