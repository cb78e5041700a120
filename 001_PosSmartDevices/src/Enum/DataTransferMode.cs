/*
 * Online, offline or mixed data transfer, with Online at zero.
 */
namespace PosSmartDevices.Enum
{
    public enum DataTransferMode
    {
        Online = 0,
        Offline = 1,
        Mix = 2
    }
}
