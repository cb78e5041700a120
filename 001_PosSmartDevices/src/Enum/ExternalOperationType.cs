/*
 * Kinds of external money operation, numbered 0 to 13. None is set to -1 so it stays apart from
 * Balance at zero.
 */
namespace PosSmartDevices.Enum
{
    public enum ExternalOperationType
    {
        Balance = 0,
        Debit = 1,
        Credit = 2,
        CentralCash = 3,
        Expense = 4,
        Income = 5,
        Cash = 6,
        OrderDownpayment = 7,
        Downpayment = 8,
        DriverPayment = 9,
        SettlementDriverPayment = 10,
        RemainingDriverPayment = 11,
        DriverCommission = 12,
        CloseShiftDifferences = 13,
        None = -1
    }
}
