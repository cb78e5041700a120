/*
 * Where a serial numbers page was opened from; defualt is 0.
 */
namespace PosSmartDevices.Enum
{
    public enum SerialNumbersPageCalledFrom
    {
        defualt,
        TicketItemOperation,
        ExchangeReturn,
        RelatedSale
    }
}
