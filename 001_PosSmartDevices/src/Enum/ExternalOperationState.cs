/*
 * Lifecycle of an external operation, with Added at zero.
 */
namespace PosSmartDevices.Enum
{
    public enum ExternalOperationState
    {
        Added = 0,
        Canceled = 1,
        ClosedShift = 2
    }
}
