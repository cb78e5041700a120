/*
 * Connection kinds as single bits 1, 2 and 4; zero is none of them.
 */
namespace PosSmartDevices.Enum
{
    public enum DeviceConnectionType
    {
        CONNECTION_WIFI = 1,
        CONNECTION_ETHERNET = 2,
        CONNECTION_BLUETOOTH = 4
    }
}
