/*
 * Outcomes of adding a customer. Error is zero, so an unset value reads as failure.
 */
namespace PosSmartDevices.Enum
{
    public enum AddCustomerResult
    {
        Error = 0,
        Success = 1, 
        AlreadyExists = 2,
        StationDebitAccIsMain = 3,
        StationDebitAccIsSub = 4,
        MissingName = 5,
        CustomerDoesNotHaveAnyAddress = 6
    }
}
