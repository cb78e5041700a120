/*
 * A sqlite-net row shape holding currency, amount and payment fields. The [PrimaryKey] on
 * TransactionType allows only one stored row per transaction type.
 */
using SQLite;

namespace PosSmartDevices.Services.SqlLiteServices
{
    using System;
    using Enum;


    public class TempResult
    {
        [PrimaryKey]
        public ShiftDigestTransactionType TransactionType { get; set; }
        public bool IsPayment { get; set; }


        public int ExternalTransactionType { get; set; }


        public Guid CurrencyGUID { get; set; }

        public Guid TransactionGUID { get; set; }

        public float CurrencyVal { get; set; }

        public float AmountValue { get; set; }

        public float sumAmount { get; set; }
    }
}
