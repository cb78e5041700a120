/*
 * Bill kinds numbered from 1, so zero matches no member.
 */
namespace PosSmartDevices.Enum
{
    public enum BillTypesCode
    {
        Sales = 1,
        ReturnedSales = 2,
        Purchases = 3,
        ReturnedPurchases = 4,
 
        Order = 5
    }
}
