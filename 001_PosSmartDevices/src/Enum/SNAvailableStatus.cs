/*
 * Availability status: NotAvailable is 0 and the default, Available is 1.
 */
namespace PosSmartDevices.Enum
{
    public enum SNAvailableStatus
    {
        NotAvailable,
        Available
    }
}
