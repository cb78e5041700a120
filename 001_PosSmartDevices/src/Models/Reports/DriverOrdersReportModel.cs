/*
 * Carries a driver orders report as a list of orders and a totals record. Each type keeps raw
 * numbers for JSON and adds Text properties, marked JsonIgnore, that format them for display:
 * counts go through ToString then ToLocalizedString, money through ToPrice.
 */
using Newtonsoft.Json;
using PosSmartDevices.Extenstions;
using System;
using System.Collections.Generic;

namespace PosSmartDevices.Models.Reports
{
    public class DriverOrdersReportModel
    {

        public List<DriverOrders> Orders { get; set; }
        public DriverOrdersTotals Totals { get; set; }
    }
    /// <summary>
    /// One order on a delivery trip, with its customer, address names, driver and values.
    /// </summary>
    public class DriverOrders
    {
        public Guid TripGuid { get; set; }

        public int TripNumber { get; set; }
        public Guid OrderGuid { get; set; }

        public int OrderNumber { get; set; }
        public Guid TicketGuid { get; set; }
        public Guid CustomerGuid { get; set; }

        public string CustomerName { get; set; }
        public Guid AddressGuid { get; set; }

        public string AreaName { get; set; }

        public string CityName { get; set; }

        public string CountryName { get; set; }

        public string DriverName { get; set; }

        public double OrderValue { get; set; }

        public double TotalOrderValue { get; set; }

        public double OrderDeliveryFeeValue { get; set; }


        /// <summary>
        /// Built on every read from TripNumber, so changing the number changes the text.
        /// </summary>
        [JsonIgnore]
        public string TripNumberText => TripNumber.ToString().ToLocalizedString();
        [JsonIgnore]
        public string OrderNumberText => OrderNumber.ToString().ToLocalizedString();

        [JsonIgnore]
        public string OrderValueText => OrderValue.ToPrice();

        [JsonIgnore]
        public string TotalOrderValueText => TotalOrderValue.ToPrice();

        [JsonIgnore]
        public string OrderDeliveryFeeValueText => OrderDeliveryFeeValue.ToPrice();

    }

    /// <summary>
    /// These totals are set by whoever builds the report; nothing here sums them from Orders.
    /// </summary>
    public class DriverOrdersTotals
    {
        public int NumberOfTrips { get; set; }

        public int NumberOfOrders { get; set; }

        public double TotalDeliveryFees { get; set; }
        public double TotalOrdersValue { get; set; }
        public double DificitAmount { get; set; }

        [JsonIgnore]
        public string NumberOfTripsText => NumberOfTrips.ToString().ToLocalizedString();
        [JsonIgnore]
        public string NumberOfOrdersText => NumberOfOrders.ToString().ToLocalizedString();

        /// <summary>
        /// Money totals use ToPrice, like the per-order values.
        /// </summary>
        [JsonIgnore]
        public string TotalDeliveryFeesText => TotalDeliveryFees.ToPrice();

        [JsonIgnore]
        public string TotalOrdersValueText => TotalOrdersValue.ToPrice();

        [JsonIgnore]
        public string DificitAmountText => DificitAmount.ToPrice();

    }
}
