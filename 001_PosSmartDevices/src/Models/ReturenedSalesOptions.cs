/*
 * Groups one station's options for returns and exchanges: which kinds are allowed, search by
 * customer or date, returns from the previous year or other stations, and day counts. The nullable
 * bCash and bForeignCurrencies can be left unset, giving them three states. ReturnExpireDays and
 * TaxExpireDays sit beside their bReturnExpireDays and bTaxExpireDays flags.
 */
using PosSmartDevices.Enum;
using System;

namespace PosSmartDevices.Models
{
    public class ReturenedSalesOptions
    {
        public Guid StationGUID { get; set; }
        public bool? bCash { get; set; }
        public bool? bForeignCurrencies { get; set; }
        public ReturnType ReturnType { get; set; }

        public bool bAllowGeneralReturn { get; set; }
        public bool bAllowGeneralExchage { get; set; }
        public bool bAllowReturnFromSales { get; set; }
        public bool bAllowExchangeFromSales { get; set; }
        public bool bReturnExpireDays { get; set; }
        public int ReturnExpireDays { get; set; }
        public bool bRetunFromPrevYear { get; set; }
        public Guid PrevYearFile { get; set; }
        public bool bAllowReturnFromOffersTicket { get; set; }
        public bool bAllowSearch { get; set; }
        public bool bSearchByCutomer { get; set; }
        public bool bSearchByDate { get; set; }
        public bool bAllowExchangeWithLessPrice { get; set; }
        public bool bReturnFromDiffStations { get; set; }
        public bool bTaxExpireDays { get; set; }
        public int TaxExpireDays { get; set; }
    }
}
