/*
 * States for generating external operations; Opened is zero.
 */
namespace PosSmartDevices.Enum
{
    public enum ExternalOperationGenerateState
    {
        Opened = 0,
        Closed = 1,
        None = 2,
        OrderDownpayment = 3,
        DriverCommission = 4,
    }
}
