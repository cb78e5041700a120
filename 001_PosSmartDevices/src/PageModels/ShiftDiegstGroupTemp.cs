/*
 * Holds one flat group row: transaction GUID and type, payment flag, external type as an int,
 * count and total, plus a single currency GUID with its amount. ShiftDiegstGroup keeps a list per
 * currency instead.
 */
namespace PosSmartDevices.PageModels
{
    using PosSmartDevices.Enum;
    using System;

    public class ShiftDiegstGroupTemp
    {
        public Guid TransactionGUID { get; set; }

        public ShiftDigestTransactionType TransactionType { get; set; }

        public bool IsPayment { get; set; }

        public int ExternalTransactionType { get; set; }

        public int TransactionsCount { get; set; }

        public double SumTransactionTotal { get; set; }

        public Guid CurrencyGUID { get; set; }

        public double AmountValue { get; set; }
    }

}
