/*
 * Customer account level; SubAccount is zero and thus the default.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomersAccountType
    {
        SubAccount = 0,
        MainAccount = 1
    }
}
