/*
 * Order actions by implicit index, from Cancel at 0 to Close at 4.
 */
namespace PosSmartDevices.Enum
{
    public enum OrderActionsIndex
    {
        Cancel,
        Delivered,
        ReturnToWaiting,
        Preview,
        Close
    }
}
