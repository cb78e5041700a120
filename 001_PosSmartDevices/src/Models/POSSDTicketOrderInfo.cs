/*
 * Holds the delivery details of a ticket, stored in SQLite and serialized to JSON: expected
 * delivery date and time, driver, trip, area, fees, payments and pay type. Its display-text
 * properties are skipped by both. Setting EDD moves ETD onto EDD's calendar day while keeping
 * ETD's time, so ETD must hold the wanted time before EDD is assigned. The customer address is
 * looked up again on every read, and IsEDDValid checks the expected date against today and the
 * open shift's date.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using static PosSmartDevices.Data.SqlLiteDataRepository;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Resources;
using System;
using Xamarin.Forms.Internals;

namespace PosSmartDevices.Models
{
    public class POSSDTicketOrderInfo : ModelBase
    {
        private Guid _guid;
        private Guid _ticketGUID;
        private DateTime _edd;
        private DateTime _etd;
        private DateTime _eddUTC;
        private DateTime _etdUTC;
        private Guid _areaGuid;
        private double _deliveryFee;
        private Guid _driverGUID;
        private double _downPayment;
        private double _driverPayment;
        private int _number;
        private Guid _tripGUID;
        private bool _isEDDDefined;
        private DateTime _startDeliveryDate;
        private int _tripNumber;
        private Guid _customerAddressGUID;
        private Guid _stationGUID;
        private int _payType;
        private Guid _shopGUID;

        [SQLite.PrimaryKey]
        public Guid GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public Guid TicketGUID
        {
            get { return _ticketGUID; }
            set { _ticketGUID = value; }
        }

        public DateTime EDD
        {
            get { return _edd; }
            set
            {
                _edd = value;
                //when change date--> Change definedDate as well
                var eddDate = _edd.Date;
                // Rebuilds ETD from EDD's date plus ETD's own time of day. For example, with ETD
                // at 12:00 and EDD set to a later day, ETD becomes that later day at 12:00.
                ETD = eddDate.Add(ETD.TimeOfDay);
            }
        }

        public DateTime ETD
        {
            get { return _etd; }
            set { _etd = value; }
        }

        public DateTime EDDUTC
        {
            get { return _eddUTC; }
            set { _eddUTC = value; }
        }

        public DateTime ETDUTC
        {
            get { return _etdUTC; }
            set { _etdUTC = value; }
        }

        public Guid AreaGUID
        {
            get { return _areaGuid; }
            set { _areaGuid = value; }
        }

        public double DeliveryFee
        {
            get { return _deliveryFee; }
            set { _deliveryFee = value; }
        }

        public Guid DriverGUID
        {
            get { return _driverGUID; }
            set { _driverGUID = value; }
        }

        public double DownPayment
        {
            get { return _downPayment; }
            set { _downPayment = value; }
        }

        public double DriverPayment
        {
            get { return _driverPayment; }
            set { _driverPayment = value; }
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public Guid TripGUID
        {
            get { return _tripGUID; }
            set { _tripGUID = value; }
        }

        /// <summary>
        /// Gates the EDD and ETD text properties and IsEDDValid. While it is false, those texts are
        /// empty and validation passes.
        /// </summary>
        public bool IsEDDDefined
        {
            get { return _isEDDDefined; }
            set { _isEDDDefined = value; }
        }

        /// <summary>
        /// DateTime.MinValue, set by the constructor, means no delivery has started, and
        /// GetTripTimesText returns empty text for it.
        /// </summary>
        public DateTime StartDeliveryDate
        {
            get { return _startDeliveryDate; }
            set { _startDeliveryDate = value; }
        }

        public int TripNumber
        {
            get { return _tripNumber; }
            set { _tripNumber = value; }
        }

        public Guid CustomerAddressGUID
        {
            get { return _customerAddressGUID; }
            set { _customerAddressGUID = value; }
        }

        public Guid StationGUID
        {
            get { return _stationGUID; }
            set { _stationGUID = value; }
        }

        /// <summary>
        /// 1 => Cash , 2 => Credit
        /// </summary>
        public int PayType
        {
            get { return _payType; }
            set { _payType = value; }
        }

        public Guid ShopGUID
        {
            get { return _shopGUID; }
            set { _shopGUID = value; }
        }

        /// <summary>
        /// Computed on every read, so each access repeats the lookup. It is never null, because
        /// GetCustomerAddress falls back to a new empty model.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public CustomerAddressModel CustomerAddress => GetCustomerAddress(CustomerAddressGUID);

        private CustomerAddressModel GetCustomerAddress(Guid? customerAddressGuid)
        {
            CustomerAddressModel model = new CustomerAddressModel();
            // When the GUID fails the IsNullOrEmpty check, a new empty model is returned and no
            // lookup is made.
            if (customerAddressGuid == null || customerAddressGuid.IsNullOrEmpty()) return model;

            model = CustomerAddressService.GetCustomerAddress(CustomerAddressGUID);

            // A null lookup result is replaced by a new empty model, so callers can read its
            // members without checking for null.
            return model != null ? model : new CustomerAddressModel();
        }

        /// <summary>
        /// EDDText, ETDText and ExpectedDeliveryDateAndTimeText stay empty until IsEDDDefined is
        /// set. The last two both format ETD and differ only in the flags passed to
        /// ToFormattedDate.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public string EDDText => IsEDDDefined ? EDD.ToFormattedDate(true, false) : string.Empty;

        [SQLite.Ignore, JsonIgnore]
        public string ETDText => IsEDDDefined ? ETD.ToFormattedDate(false, true) : string.Empty;

        [SQLite.Ignore, JsonIgnore]
        public string ExpectedDeliveryDateAndTimeText => IsEDDDefined ? ETD.ToFormattedDate(false, false) : string.Empty;

        [SQLite.Ignore, JsonIgnore]
        public string TripTimesText => GetTripTimesText();

        [SQLite.Ignore, JsonIgnore]
        public string DownPaymentText => DownPayment.ToPrice();

        [SQLite.Ignore, JsonIgnore]
        public string DriverPaymentText => DriverPayment.ToPrice();

        /// <summary>
        /// Only PayType 1 shows Cash, and every other value shows Credit.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public string ReceiveMethodText => PayType == 1 ? AppResources.Cash : AppResources.Credit;

        /// <summary>
        /// Gives the bracketed credit label only for PayType 2, and empty text otherwise.
        /// </summary>
        [SQLite.Ignore, JsonIgnore]
        public string CreditMethodText => PayType == 2 ? "(" + AppResources.Credit + ")" : string.Empty;

        /// <summary>
        /// A fresh GUID is generated. Every other value starts empty or zero, with PayType 1 and no
        /// defined delivery date.
        /// </summary>
        public POSSDTicketOrderInfo()
        {
            GUID = Guid.NewGuid();

            DriverGUID = TripGUID = Guid.Empty;
            TicketGUID = Guid.Empty;
            // ETD starts at noon today. The EDD assignment after it keeps that time and only moves
            // ETD to EDD's date.
            ETD = DateTime.Today.Add(new TimeSpan(12, 0, 0));
            EDD = DateTime.Today;
            // Both UTC fields take the current UTC moment, while EDD holds only the local date.
            ETDUTC = EDDUTC = DateTime.UtcNow;
            AreaGUID = Guid.Empty;
            DriverPayment = Number = 0;
            DownPayment = DeliveryFee = 0;
            IsEDDDefined = false;
            StartDeliveryDate = DateTime.MinValue;
            TripNumber = 0;
            CustomerAddressGUID = Guid.Empty;
            StationGUID = Guid.Empty;
            ShopGUID = Guid.Empty;
            PayType = 1;
        }

        /// <summary>
        /// Copies every stored property into a new instance, including GUID, so the copy and the
        /// source share one primary key. The initializer assigns ETD before EDD, and EDD's setter
        /// then rebuilds the copy's ETD from EDD's date and the source ETD's time of day.
        /// </summary>
        public POSSDTicketOrderInfo Copy()
        {
            return new POSSDTicketOrderInfo()
            {
                GUID = GUID,
                TicketGUID = TicketGUID,
                DriverGUID = DriverGUID,
                TripGUID = TripGUID,
                ETD = ETD,
                EDD = EDD,
                ETDUTC = ETDUTC,
                EDDUTC = EDDUTC,
                AreaGUID = AreaGUID,
                DeliveryFee = DeliveryFee,
                DownPayment = DownPayment,
                DriverPayment = DriverPayment,
                Number = Number,
                IsEDDDefined = IsEDDDefined,
                StartDeliveryDate = StartDeliveryDate,
                TripNumber = TripNumber,
                CustomerAddressGUID = CustomerAddressGUID,
                StationGUID = StationGUID,
                PayType = PayType,
                ShopGUID = ShopGUID
            };
        }

        /// <summary>
        /// Passes whenever no EDD is defined. Otherwise the local EDD date must not be earlier than
        /// today, and the EDDUTC date must not be earlier than openShiftDate's date. For example,
        /// an EDD of yesterday fails the first check, and an EDD of today passes it.
        /// </summary>
        public bool IsEDDValid(DateTime openShiftDate)
        {
            if (IsEDDDefined)
            {
                if (DateTime.Compare(EDD.Date, DateTime.Today.Date) < 0)
                {
                    return false;
                }

                // Compares the separate UTC field, so this check can fail even when the local EDD
                // is today.
                if (DateTime.Compare(EDDUTC.Date, openShiftDate.Date) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns empty text when no delivery has started. Otherwise it joins the start time with
        /// the elapsed hours and minutes, each padded to two digits, so 1 hour 5 minutes reads
        /// 01:05. Only the elapsed part goes through ToLocalizedString.
        /// </summary>
        private string GetTripTimesText()
        {
            if (StartDeliveryDate == DateTime.MinValue) return string.Empty;
            var tripTimes = DateTime.Now.Subtract(StartDeliveryDate);
            var tripStartText = StartDeliveryDate.ToFormattedDate(false, true);
            var tripTimesText = tripTimes.Hours.ToString("00") + ":" + tripTimes.Minutes.ToString("00");
            return tripStartText + " | " + tripTimesText.ToLocalizedString();
        }
    }
}
