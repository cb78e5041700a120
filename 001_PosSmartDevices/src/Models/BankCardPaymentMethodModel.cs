/*
 * Payment line for one bank card on a ticket, stored in the BankCardPaymentMethod table with its
 * own GUID as primary key. Value and CheckNumber report old and new values through the base class
 * change notification, but only while TrackChange is on. The other properties change silently.
 * Name is excluded from storage and JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace PosSmartDevices.Models
{
    [Table("BankCardPaymentMethod")]
    public class BankCardPaymentMethodModel: ModelBase
    {
        private double paymentValue;
        private string checkNumber = null;
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid TicketGUID { get; set; }
        public double Value
        {
            get { return paymentValue; }
            set
            {
                // An equal assignment returns early, so nothing is reported; the comparison is
                // exact, so 5.0 to 5.0 is skipped but any tiny difference is reported.
                if (value != paymentValue)
                {
                    double oldValue = paymentValue;
                    paymentValue = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(Value), oldValue, value);
                }
            }
        }

        public Guid BankCardGUID { get; set; }
        public string CheckNumber
        {
            get { return checkNumber; }
            set
            {
                if (value != checkNumber)
                {
                    string oldValue = checkNumber;
                    checkNumber = value;
                    if (TrackChange)
                        NotifyOnChangeEvent(nameof(CheckNumber), oldValue, value);
                }
            }
        }
        [JsonIgnore] [Ignore]
        public string Name { get; set; }
        public BankCardPaymentMethodModel()
        {
            // Each new instance gets a fresh GUID; the public setter lets a stored value replace
            // it.
            GUID = Guid.NewGuid();
        }
    }
}
