/*
 * Results of changing an order's state, numbered 1 to 9, so zero matches no member. UnknownError
 * sits at 6, among the specific driver failures.
 */
namespace PosSmartDevices.Enum
{
    public enum ChangeOrderStateResult
    {
        Success =1,
        DriverMinusAccountBalance =2,
        OrderChangedFromAnotherStation =3,
        DriverHasInDeliveryOrder=4,
        DriverHasNoAssignedOrders=5,
        UnknownError =6,
        DriverIsNotWorking =7,
        DriverHasAssginedOrderFromUnrelatedStation =8,
        NoInternetConnection =9
    }
}
