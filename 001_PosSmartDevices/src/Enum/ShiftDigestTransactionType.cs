/*
 * Transaction line kinds in a shift digest, most explicitly numbered 1 to 23.
 */
using System;

namespace PosSmartDevices.Enum
{
    public enum ShiftDigestTransactionType
    {
        SaleTransaction=1,
        RSalseTransaction=2,
        PurchaseTransaction=3,
        RPurchaseTransaction=4,
        TicketTotal=5,
        GrantingDebit=6,
        ReduceDebit=7,
        BankCard=8,
        ReturnCouponDelivery=9,
        ReturnCardDelivery=10,
        ReturnCouponReceipt=11,
        OrderDownPayment=12,
        ReturnCardReceipt=13,
        NonCashTransactionTotal=14,
        CashUsedInTransactions=15,
        OpeningCash=16,
        ExternalPayment=17,
        ExternalRecieve=18,
        CentralCashPayment=19,
        CashDifference=20,
        CentralCashRecieve=21,
        FloatCash=22,
        CashUsedInExternalTransaction=23,
        /// <summary>
        /// ExchangeAverage and CashBalance have no explicit value, so they take 24 and 25 after
        /// CashUsedInExternalTransaction; a member inserted above them shifts both.
        /// </summary>
        ExchangeAverage,
        CashBalance,
    }
}
