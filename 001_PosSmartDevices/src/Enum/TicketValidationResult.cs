/*
 * Ticket validation results numbered 1 to 3; none is the default 0.
 */
namespace PosSmartDevices.Enum
{
    public enum TicketValidationResult
    {
        Success=1,
        LaterValueWithoutCustomer=2,
        MustSetSalesman=3,
    }
}
