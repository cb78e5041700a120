/*
 * Address save checks; nonzero values name which field was duplicated.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerAddressCheckSaveResult
    {
        Ok = 0,
        DuplicateName = 1,
        DuplicateLatinName = 2
    }
}
