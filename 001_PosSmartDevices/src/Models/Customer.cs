/*
 * Customer record kept in the local SQLite store and exchanged as JSON. The constructor gives each
 * customer a fresh Guid and empty text fields. The image members inherited from ImageLoaderModel
 * point at the customer image API and the Customers folder. ToString and the DateOfBirth getter
 * adapt stored values for display: the name follows the layout direction and the birth date comes
 * back as local time. The attributes decide where each member goes: Ignore keeps it out of the
 * table, and JsonIgnore keeps it out of serialized data.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Enum;
using PosSmartDevices.Models.AddressModels;
using PosSmartDevices.Utilities;
using SQLite;
using System;

namespace PosSmartDevices.Models
{
    public class Customer : ImageLoaderModel
    {
        #region Method

        #region Constructor
        /// <summary>
        /// Every string property declared here is set to empty, except TaxNumber and TaxCodeCode,
        /// which stay null. All the nullable Guid properties receive new Guid(), which is
        /// Guid.Empty rather than null, so HasValue is true on a fresh customer. TaxCode stays
        /// null, CheckDate stays null, and the numeric fields that are not listed keep their zero
        /// defaults.
        /// </summary>
        public Customer()
        {
            GUID = Guid.NewGuid();
            CustomerName = string.Empty;
            Nationality = string.Empty;
            Address = string.Empty;
            Phone1 = string.Empty;
            Phone2 = string.Empty;
            FAX = string.Empty;
            TELEX = string.Empty;
            Notes = string.Empty;
            LatinName = string.Empty;
            EMail = string.Empty;
            HomePage = string.Empty;
            Prefix = string.Empty;
            Suffix = string.Empty;
            Area = string.Empty;
            City = string.Empty;
            Street = string.Empty;
            POBox = string.Empty;
            ZipCode = string.Empty;
            Mobile = string.Empty;
            Pager = string.Empty;
            Country = string.Empty;
            Hoppies = string.Empty;
            Gender = string.Empty;
            Certificate = string.Empty;
            Job = string.Empty;
            JobCategory = string.Empty;
            UserFld1 = string.Empty;
            UserFld2 = string.Empty;
            UserFld3 = string.Empty;
            UserFld4 = string.Empty;
            PictureGUID = new Guid();
            AccountGUID = new Guid();
            BarCode = string.Empty;
            ContraDiscAccGUID = new Guid();
            ConditionalContraDiscAccGUID = new Guid();
            AddedValueAccountGUID = new Guid();
            CostGUID = new Guid();
            Head = string.Empty;
            NSMobile1 = string.Empty;
            NSMobile2 = string.Empty;
            NSEMail1 = string.Empty;
            NSEMail2 = string.Empty;
            GCCLocationGUID = new Guid();
            GCCCountry = string.Empty;
            Warn = 0;
            ConsiderChecksInBudget = 0;
            Number = 0;
            DefaultAddressGUID = new Guid();
            CustomerAddressModel = null;
        }
        #endregion

        #endregion

        #region Properties

        #region General

        public string CustomerName { get; set; }

        public string Nationality { get; set; }

        public string Address { get; set; }

        public string Phone1 { get; set; }

        public string Phone2 { get; set; }

        public string FAX { get; set; }

        public string TELEX { get; set; }

        public string Notes { get; set; }

        public double UseFlag { get; set; }

        public DateTime? CheckDate { get; set; }

        public double DiscRatio { get; set; }

        public int DefPrice { get; set; }

        public string LatinName { get; set; }

        public string EMail { get; set; }

        public string HomePage { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public double GPSX { get; set; }

        public double GPSY { get; set; }

        public double GPSZ { get; set; }

        public string Area { get; set; }

        public string City { get; set; }

        public string Street { get; set; }

        public string POBox { get; set; }

        public string ZipCode { get; set; }

        public string Mobile { get; set; }

        public string Pager { get; set; }

        public Guid GUID { get; set; }

        public string Country { get; set; }

        public string Hoppies { get; set; }

        public string Gender { get; set; }

        public string Certificate { get; set; }

        private DateTime _dateOfBirth;
        /// <summary>
        /// The getter round-trips through UTC. A value stored with Kind Utc comes back shifted to
        /// the device's local time; for example, midnight UTC reads as 03:00 on a UTC+3 device.
        /// Local or Unspecified values keep their clock time and come back marked Local. The setter
        /// stores the value unchanged.
        /// </summary>
        public DateTime DateOfBirth { get => _dateOfBirth.ToUniversalTime().ToLocalTime(); set { _dateOfBirth = value; } }

        public string Job { get; set; }

        public string JobCategory { get; set; }

        public string UserFld1 { get; set; }

        public string UserFld2 { get; set; }

        public string UserFld3 { get; set; }

        public string UserFld4 { get; set; }

        public Guid? PictureGUID { get; set; }

        public Guid? AccountGUID { get; set; }

        public string BarCode { get; set; }

        public int GLNFlag { get; set; }

        public bool bHide { get; set; }

        public Guid? ContraDiscAccGUID { get; set; }

        public Guid? ConditionalContraDiscAccGUID { get; set; }

        public Guid? AddedValueAccountGUID { get; set; }

        public Guid? CostGUID { get; set; }

        public string Head { get; set; }

        public string NSMobile1 { get; set; }

        public string NSMobile2 { get; set; }

        public string NSEMail1 { get; set; }

        public string NSEMail2 { get; set; }

        public bool NSNotSendSMS { get; set; }

        public bool NSNotSendEmail { get; set; }

        public int NSEmailUse { get; set; }

        public int NSSmsUse { get; set; }

        public string GCCCountry { get; set; }

        public bool ReverseCharges { get; set; }

        public double Debit { get; set; }

        public double Credit { get; set; }

        public double MaxDebit { get; set; }

        public int Warn { get; set; }

        public int? ConsiderChecksInBudget { get; set; }

        public string TaxNumber { get; set; }

        public int? TaxCode { get; set; }
        
        public Guid? GCCLocationGUID { get; set; }

        public Guid? DefaultAddressGUID { get; set; }

        /// <summary>
        /// Ignored by both SQLite and JSON and set to null by the constructor, so it only ever
        /// holds data filled in memory.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public CustomerAddressModel CustomerAddressModel { get; set; }

        /// <summary>
        /// Skipped by JSON but, having no Ignore attribute, still a SQLite column: it is kept in
        /// the local table but not sent or received as JSON.
        /// </summary>
        [JsonIgnore]
        public string TaxCodeCode { get; set; }

        #endregion

        #region Calculated

        /// <summary>
        /// Same split as TaxCodeCode: stored in the local table, left out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsSupplier { get; set; }

        [JsonIgnore]
        [Ignore]
        public override string ImageUrl
        {
            get
            {
                // Relative path. GetImagePath in ImageLoaderModel prefixes it with the server root
                // URL.
                return $"api/Customers/GetImage/?id={GUID.ToString()}";
            }
        }
        [JsonIgnore]
        [Ignore]
        public override string TargetModelFolder
        {
            get
            {
                return "Customers";
            }
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // Right-to-left shows CustomerName. Otherwise LatinName is shown unless it is null or
            // whitespace; a LatinName of a single space, for example, falls back to CustomerName.
            return Configuration.IsRtl() ? this.CustomerName : (string.IsNullOrWhiteSpace(this.LatinName) ? this.CustomerName : this.LatinName);
        }
        #endregion

        #endregion

    }
}
