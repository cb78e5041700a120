/*
 * Seven payment method kinds with explicit values 1 to 7, so reordering members keeps each number.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum PaymentMethods
    {
        Cash = 1,
        StoreCredit = 2,
        Currencies = 3,
        BankCards = 4,
        ReturnCoupon = 5,
        ReadOnlyReturnCoupon = 6,
        ReturnCard = 7
    }
}
