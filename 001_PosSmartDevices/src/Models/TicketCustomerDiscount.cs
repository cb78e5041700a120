/*
 * Records a customer discount on a ticket, as a percentage and a value, and each new instance gets
 * a fresh GUID. CustomerGUID, DiscPercentage and DiscValue report each real change, with old and
 * new values, through ModelBase when TrackChange is on. Assigning an equal value returns early and
 * reports nothing.
 */
using System;
using PosSmartDevices.Common;

namespace PosSmartDevices.Models
{
    public class TicketCustomerDiscount : ModelBase
    {
        private Guid customerGUID;
        private double discPercentage;
        private double discValue;
        [SQLite.PrimaryKey]
        public Guid GUID { get; set; }
        public Guid TicketGUID { get; set; }
        public Guid CustomerGUID
        {
            get
            {
                return customerGUID;
            }

            set
            {
                if (value == customerGUID)
                    return;
                var previousValue = customerGUID;
                customerGUID = value;

                if (TrackChange) NotifyOnChangeEvent("CustomerGUID", previousValue, value);
            }
        }
        public double DiscPercentage
        {
            get
            {
                return discPercentage;
            }
            set
            {
                if (value == discPercentage)
                    return;
                var previousValue = discPercentage;
                discPercentage = value;

                if (TrackChange) NotifyOnChangeEvent("DiscPercentage", previousValue, value);
            }
        }
        public double DiscValue
        {
            get
            {
                return discValue;
            }
            set
            {
                if (value == discValue)
                    return;
                var previousValue = discValue;
                discValue = value;

                if (TrackChange) NotifyOnChangeEvent("DiscValue", previousValue, value);
            }
        }

        public TicketCustomerDiscount()
        {
            // These defaults equal the fields' starting values, so the tracked setters return
            // early and no change is reported during construction.
            GUID = Guid.NewGuid();
            TicketGUID = System.Guid.Empty;
            CustomerGUID = System.Guid.Empty;
            DiscPercentage = 0;
            DiscValue = 0;
        }

        /// <summary>
        /// The copy keeps the source's GUID, so both describe the same primary key row. Its tracked
        /// values are assigned through their setters on the new instance.
        /// </summary>
        public TicketCustomerDiscount Copy()
        {
            return new TicketCustomerDiscount()
            {
                GUID = GUID,
                TicketGUID = TicketGUID,
                CustomerGUID = CustomerGUID,
                DiscPercentage = DiscPercentage,
                DiscValue = DiscValue
            };
        }
    }
}
