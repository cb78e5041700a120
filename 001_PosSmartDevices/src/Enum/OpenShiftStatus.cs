/*
 * Results of opening a shift, with implicit values from NoShift at 0 to SaleBillTypeNotMatched at
 * 7.
 */
namespace PosSmartDevices.Enum
{
    public enum OpenShiftStatus
    {
        NoShift,
        ShiftWithSameUserSameDevice,
        ShiftWithSameUserAnotherDevice,
        ShiftWithAnotherUserSameDevice,
        Success,
        Error,
        UserIsNotWorking,
        SaleBillTypeNotMatched
    }
}
