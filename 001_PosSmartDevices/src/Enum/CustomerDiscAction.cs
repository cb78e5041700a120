/*
 * Actions on a customer discount, with None at zero.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerDiscAction
    {
        None = 0,
        ApplyCustomerDisc = 1,
        RemoveCustomerDisc = 2,
        ClearCustomerDiscModel = 3,
        ApplyOriginalOrderCustomerDisc = 4
    }
}
