/*
 * Kinds of operation, from Ticket at 0 through Order at 6.
 */
namespace PosSmartDevices.Enum
{
    public enum OperationType
    {
        Ticket = 0,
        TicketItem = 1,
        ExternalOperation = 2,
        Update = 3,
        Reports = 4,
        ClosingShift = 5,
        Order = 6
    }
}
