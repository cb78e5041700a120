/*
 * Top sales report basis: Value is 0 and Qty is 1.
 */
namespace PosSmartDevices.Enum
{
    public enum TopSalesReportSaleBy 
    {
        Value = 0,
        Qty = 1
    }
}
