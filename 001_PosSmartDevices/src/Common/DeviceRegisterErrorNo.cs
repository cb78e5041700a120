namespace PosSmartDevices.Common
{
    /// <summary>
    /// ErrorNo of a refused device registration (BaseDeviceResponse.ErrorNo); 0 names no error.
    /// </summary>
    public enum DeviceRegisterErrorNo
    {
        MaxDeviceCountReached = 1,
        OpenShiftExist = 2
    }
}
