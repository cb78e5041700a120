/*
 * Printer states: Normal is 0, and the others are distinct powers of two.
 */
namespace PosSmartDevices.Enum
{
    public enum PrinterStatus
    {
        Normal = 0,
        CoverOpen = 1,
        PaperEmpty = 2,
        PaperNearEnd = 4,
        Error = 8
    }
}
