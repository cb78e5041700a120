/*
 * Result codes for device and subscription authentication. The values are explicit and sparse,
 * zero means Authenticated, and a cast can yield an unlisted number.
 */
namespace PosSmartDevices.Common
{
    public enum AuthenticationCode
    {
        Authenticated = 0,
        AccountDisable = 4,
        ClientNotFound = 19,
        DeviceNotFound = 30,
        DeviceDisabled = 31,
        CompanyInfoNotFound = 32,
        SubscriptionNotFound = 33,
        SubscriptionDisabled = 34,
        InvoiceNotFound = 35,
        InvoiceNotPaied = 36,
        DevicesReachedMaximumCount = 37,
        DeviceRegistered = 38,
        DeviceNotRegistered = 39,
        InternalError = 1001
    }
}
