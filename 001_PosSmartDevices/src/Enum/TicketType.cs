/*
 * Ticket kinds explicitly numbered 0 to 6; Sales is the default 0.
 */
namespace PosSmartDevices.Enum
{
    public enum TicketType
    {
        Sales=0,
        Purchases=1,
        ReturnedSales=2,
        ReturnedPurchases=3,
        SalesOrderDelivery=4,
        SalesOrderPickup=5,
        AccountRetrieve=6,
    }
}
