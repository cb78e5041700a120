namespace PosSmartDevices.Enum
{
    /// <summary>
    /// Zero is InCompatibleVelmetixVersion, so an unset reason reads as that.
    /// </summary>
    public enum ErrorReason
    {
        InCompatibleVelmetixVersion = 0,
        InCompatibleAPIVersion = 1,
        ExceptionRasied = 2
    }
}
