/*
 * Describes one POS station's configuration as a SQLite row and JSON object: accounts, bill types,
 * salesman and printing flags, rounding, tax settings and how data is transferred. Properties
 * marked with both JsonIgnore and Ignore are worked out on read from the stored fields and are
 * neither saved nor serialized. These include the Mix, Online and Offline mode checks, the
 * sale-return and purchase permissions derived from bill-type Guids, and the localized station
 * name. The image URL is built from LocationPictureGUID through the ImageLoaderModel overrides.
 */
using PosSmartDevices.Enum;
using System;
using Xamarin.Forms;
using SQLite;
using Newtonsoft.Json;

namespace PosSmartDevices.Models
{
    public class PosCard : ImageLoaderModel
    {
        public Guid Guid { get; set; }
        public string Code { get; set; }

        public string Name { get; set; }
        public string LatinName { get; set; }
        public Guid ShiftControlGUID { get; set; }
        public Guid ContinuesCashGUID { get; set; }
        public int PriceType { get; set; }
        public int PaymentMethods { get; set; }
        public Guid? DefaultGroupGUID { get; set; }
        public Guid? CentralAccGUID { get; set; }
        public Guid? DebitAccGUID { get; set; }
        public Guid? CreditAccGUID { get; set; }
        public Guid? ExpenseAccGUID { get; set; }
        public Guid? IncomeAccGUID { get; set; }

        public bool AllowDebitAcc { get; set; }

        public Guid? SaleBillTypeGUID { get; set; }
        public Guid? SaleReturnBillTypeGUID { get; set; }
        public Guid? PurchaseBillTypeGUID { get; set; }
        public Guid? PurchaseReturnBillTypeGUID { get; set; }

        public string Address { get; set; }
        public Guid LocationPictureGUID { get; set; }
        public Guid SalesmanGUID { get; set; }

        public bool bForceSalesman { get; set; }

        public bool bAllowReturnExchange { get; set; }
        public bool CheckSerialNumbers { get; set; }

        public int PaymentAction { get; set; }
        public bool bPrintDuplicateCopy { get; set; }
        public bool bPrintNullValue { get; set; }
        public bool bReprintAfterDeliveryStart { get; set; }

        public int RoundingType { get; set; }

        public double RoundingPrecision { get; set; }

        /// <summary>
        /// Starts as Online for a new instance, so IsOnlineMode is true until a stored or
        /// deserialized value replaces it.
        /// </summary>
        public DataTransferMode DataTransferMode { get; set; } = DataTransferMode.Online;
        public bool IsGCCTaxSystemEnable { get; set; } = false;

        public string TaxNumber { get; set; }

        public string TaxNumberCode { get; set; }

        public bool AllowCustomerDiscRatio { get; set; }

        public Guid? CloseShiftDifferencesAccGUID { get; set; }

        /// <summary>
        /// Each mode check compares DataTransferMode with one value, so at most one of IsMixMode,
        /// IsOnlineMode and IsOfflineMode is true at a time.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsMixMode { get => DataTransferMode == DataTransferMode.Mix; }
        [JsonIgnore, Ignore]
        public bool IsOnlineMode { get => DataTransferMode == DataTransferMode.Online; }
        [JsonIgnore, Ignore]
        public bool IsOfflineMode { get => DataTransferMode == DataTransferMode.Offline; }

        /// <summary>
        /// An operation is allowed only when its bill-type Guid is both non-null and not
        /// Guid.Empty; a stored empty Guid disables it just as null does.
        /// </summary>
        [JsonIgnore, Ignore]
        public bool IsSaleReturnAllowed { get => SaleReturnBillTypeGUID != null && SaleReturnBillTypeGUID != Guid.Empty; }
        [JsonIgnore, Ignore]
        public bool IsPurchaseAllowed { get => PurchaseBillTypeGUID != null && PurchaseBillTypeGUID != Guid.Empty; }
        [JsonIgnore, Ignore]
        public bool IsPurchaseReturnAllowed { get => PurchaseReturnBillTypeGUID != null && PurchaseReturnBillTypeGUID != Guid.Empty; }

        /// <summary>
        /// Uses LocationPictureGUID rather than Guid, so stations that share a location picture get
        /// the same URL.
        /// </summary>
        [JsonIgnore, Ignore]
        public override string ImageUrl { get => string.Format("api/POSShifts/GetImage/?id={0}", LocationPictureGUID.ToString()); }

        [JsonIgnore, Ignore]
        public override string TargetModelFolder { get => "POSCard"; }

        /// <summary>
        /// Returns LatinName only outside RTL mode and only when it is non-empty. This uses
        /// IsNullOrEmpty, so a whitespace-only LatinName is still returned, unlike the
        /// IsNullOrWhiteSpace check in Material.ToString.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string POSNameLocale { get => !Common.Configuration.IsRtl() && !string.IsNullOrEmpty(LatinName)? LatinName : Name; }

        /// <summary>
        /// These carry only Ignore, so they are not SQLite columns but are still written to and
        /// read from JSON.
        /// </summary>
        [Ignore]
        public bool OnlineMode { get; set; }
        [Ignore]
        public int OpenShiftCount { get; set; }

        [Ignore]
        public int OpenShiftSameDeviceCount {get;set;}
    }
}
