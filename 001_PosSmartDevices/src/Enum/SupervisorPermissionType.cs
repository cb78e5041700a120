/*
 * Actions that can call for a supervisor's permission, implicitly numbered 0 to 20 in declaration
 * order, so inserting a member renumbers every member after it.
 */
namespace PosSmartDevices.Enum
{
    public enum SuperVisorPermissionType
    {
        AddPickupOrder,
        AddDeliveryOrder,
        AddCustomer,
        ModifyCustomer,
        ModifyDefaultCustomerValues,
        AddDeliveryValue,
        ReceivePaymentFromCustomer,
        CancelOrder,
        PayPickupOrder,
        ManageDeliveryOrder,
        PayDeliveryOrder,
        CancelDeliveryOrder,
        ViewShiftDigestReport,
        ViewPreviousShiftDigestReport,
        ViewSalesAnalysisReport,
        ViewWorkingHoursReport,
        /// <summary>
        /// Sales through PurchaseReturn are transaction kinds, numbered 16 to 20.
        /// </summary>
        Sales,
        SalesReturn,
        Change,
        Purchase,
        PurchaseReturn
    }
}
