/*
 * Outcome of an un-close shift check; CanUnCloseShift is the default 0.
 */
namespace PosSmartDevices.Enum
{
    public enum UnCloseShiftStatus
    {
        CanUnCloseShift,
        SaleBillTypeIsChanged,
        NotLastShiftInStation
    }
}
