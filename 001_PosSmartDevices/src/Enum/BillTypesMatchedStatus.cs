/*
 * Whether a bill's sale type matched; zero means matched.
 */
namespace PosSmartDevices.Enum
{
    public enum BillTypesMatchedStatus
    {
        IsMatched = 0,
        SaleTypeNotMatched = 1
    }
}
