/*
 * One currency payment line of a ticket, stored in the CurrencyPaymentMethod table. Each new
 * instance gets a fresh Guid key. Value and CurrencyVal report changes through ModelBase's
 * NotifyOnChangeEvent with the old and new values. They do so only when the value really differs
 * and TrackChange is on.
 */
using SQLite;
using System;
using Newtonsoft.Json;

namespace PosSmartDevices.Models
{
    [Table("CurrencyPaymentMethod")]
    public class CurrencyPaymentMethodModel: ModelBase
    {
        private double paymentValue;
        private double currencyVal;

        public CurrencyPaymentMethodModel()
        {
            GUID = Guid.NewGuid();
        }

        #region Properties
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid TicketGUID { get; set; }
        public int PayType { get; set; }
        public double Value
        {
            get
            {
                return paymentValue;
            }
            set
            {
                // This is an exact double comparison. Assigning 10.0 when the value is already
                // 10.0 raises nothing and leaves the old value in place.
                if (value != paymentValue)
                {
                    var oldValue = paymentValue;
                    paymentValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent("Value", oldValue, value);
                }
            }
        }
        public Guid CurrencyGUID { get; set; }
        public double CurrencyVal
        {
            get
            {
                return currencyVal;
            }
            set
            {
                if (value != currencyVal)
                {
                    var oldValue = currencyVal;
                    currencyVal = value;
                    if (TrackChange)
                        NotifyOnChangeEvent("CurrencyVal", oldValue, value);
                }
            }
        }
        /// <summary>
        /// Display-only name, kept out of both the table and JSON.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string Name { get; set; }
        #endregion
    }
}
