/*
 * Holds a return coupon stored in SQLite: amount, code, type, expiry days counted from its
 * transaction date, and links to a customer and to return settings. Customer names and formatted
 * dates are display-only and are not stored, and the customer name shown depends on the layout
 * direction from Configuration.
 */
using System;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Models
{
    public class POSSDReturnCoupon : ModelBase
    {
        private double amount;

        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }

        public double Amount
        {
            get => amount;
            set
            {
                // Assigning an equal value returns early. A real change is reported with its old
                // and new values only when TrackChange is on.
                if (value == amount)
                    return;
                var previousValue = amount;
                amount = value;

                if (TrackChange) NotifyOnChangeEvent("Amount", previousValue, value);
            }
        }

        public int? ExpiryDays { get; set; }

        public DateTime? TransactionDate { get; set; }

        public Guid? CustomerGUID { get; set; }

        public Guid ReturnSettingsGUID { get; set; }

        public string Code { get; set; }

        public int Type { get; set; }

        [SQLite.Ignore]
        public string CustomerName { get; set; }

        [SQLite.Ignore]
        public string CustomerLatinName { get; set; }

        public string LocalizedCustomerName => ToString();

        /// <summary>
        /// Needs both TransactionDate and ExpiryDays to hold values. For example, a transaction on
        /// the 1st with 10 expiry days gives the 11th, written month/day/year.
        /// </summary>
        [SQLite.Ignore]
        public string ExpireDate => (TransactionDate.Value.AddDays(ExpiryDays.Value)).ToString("MM/dd/yyyy");

        [SQLite.Ignore]
        public string TransactionDateText => TransactionDate.Value.ToString("MM/dd/yyyy");

        [SQLite.Ignore]
        public string LocalizedCustomerNameText => LocalizedCustomerName != string.Empty ? LocalizedCustomerName : AppResources.NoCustomer;

        /// <summary>
        /// Right-to-left layouts always show CustomerName. Otherwise CustomerLatinName is used,
        /// unless it is null or whitespace.
        /// </summary>
        public override string ToString()
        {
            return Configuration.IsRtl() ? CustomerName : (string.IsNullOrWhiteSpace(CustomerLatinName) ? CustomerName : CustomerLatinName);
        }
        public POSSDReturnCoupon()
        {
            GUID = Guid.NewGuid();
        }
    }
}
