/*
 * Represents a customer or supplier address. It stores the area by GUID and resolves area, city
 * and country on demand through the data services, and each lookup falls back to an empty model.
 * Display text is built from these lookups: ShortAddressText joins country, city and area names,
 * FullAddressText adds street and details, and ToString picks Name or LatinName by layout
 * direction.
 */
namespace PosSmartDevices.Models.AddressModels
{
    using System;

    using PosSmartDevices.Common;
    using static PosSmartDevices.Data.SqlLiteDataRepository;
    using PosSmartDevices.Extenstions;
    using PosSmartDevices.Resources;

    public class CustomerAddressModel
    {
        /// <summary>
        /// A new address gets a fresh GUID, empty non-null strings and zero coordinates, so the
        /// text builders never see null strings.
        /// </summary>
        public CustomerAddressModel()
        {
            this.Number = 0;
            this.Guid = Guid.NewGuid();
            this.Name = string.Empty;
            this.LatinName = string.Empty;
            this.CustomerGUID = Guid.Empty;
            this.AreaGUID = Guid.Empty;
            this.IsSupplier = false;
            this.IsDefaultAddress = false;
            this.Street = string.Empty;
            this.BulidingNumber = string.Empty;
            this.FloorNumber = string.Empty;
            this.MoreDetails = string.Empty;
            this.POBox = string.Empty;
            this.ZipCode = string.Empty;
            this.GPSX = 0D;
            this.GPSY = 0D;
            this.GPSZ = 0D;
        }

        #region Properities
        public int Number { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string LatinName { get; set; }

        public Guid CustomerGUID { get; set; }

        public Guid AreaGUID { get; set; }

        public string Street { get; set; }

        public string BulidingNumber { get; set; }

        public string FloorNumber { get; set; }

        public string MoreDetails { get; set; }

        public string POBox { get; set; }

        public string ZipCode { get; set; }

        public double GPSX { get; set; }

        public double GPSY { get; set; }

        public double GPSZ { get; set; }

        /// <summary>
        /// Nothing is cached: each read queries AreaService again. Reading Country runs the area,
        /// city and country lookups in turn.
        /// </summary>
        public AreaModel Area => this.GetArea(this.AreaGUID);

        /// <summary>
        /// When no area is found, the city lookup uses the ParentGUID of a new AreaModel.
        /// </summary>
        public CityModel City => this.GetCity(this.Area.ParentGUID);

        public CountryModel Country => this.GetCountry(this.City.ParentGUID);

        /// <summary>
        /// The Default suffix is empty for non-default addresses, so those get a trailing space,
        /// e.g. "Home ".
        /// </summary>
        public string LocalizedName => this.ToString() + " " + this.Default;

        public string FullAddressText => this.GetCustomerAddressInfoText();

        public string ShortAddressText => this.GetAddressText();

        public bool IsSupplier { get; set; }

        public bool IsDefaultAddress { get; set; }

        public string Default => this.IsDefaultAddress ? AppResources.DefaultAddressText : string.Empty;
        #endregion

        #region Public methods

        public AreaModel GetArea(Guid areaGuid)
        {
            AreaModel area = new AreaModel();
            if (!areaGuid.IsNullOrEmpty())
                area = AreaService.GetArea(areaGuid);
            // A null service result is replaced by a new model, so callers and the chained
            // properties never get null.
            return area == null ? new AreaModel() : area;
        }

        public CityModel GetCity(Guid cityGuid)
        {
            CityModel city = new CityModel();
            if (!cityGuid.IsNullOrEmpty())
                city = CityService.GetCity(cityGuid);
            return city == null ? new CityModel() : city;
        }

        public CountryModel GetCountry(Guid countryGuid)
        {
            CountryModel country = new CountryModel();
            if (!countryGuid.IsNullOrEmpty())
                country = CountryService.GetCountry(countryGuid);
            return country == null ? new CountryModel() : country;
        }

        public override string ToString()
        {
            // In RTL, Name is always used. Otherwise LatinName is used unless it is blank or
            // whitespace, in which case Name is used.
            return Configuration.IsRtl() ? this.Name : 
            string.IsNullOrWhiteSpace(this.LatinName) ? this.Name : this.LatinName;
        }

        private string GetCustomerAddressInfoText()
        {
            // Each present part gets a leading comma and a trailing space; empty parts disappear.
            var streetText = string.IsNullOrEmpty(this.Street) ? string.Empty : "," + this.Street + " ";
            var moreDetails = string.IsNullOrEmpty(this.MoreDetails) ? string.Empty : "," + this.MoreDetails + " ";
            var customerAddress = this.ShortAddressText + " " + streetText + " " + moreDetails;
            // Trim removes only the outer whitespace; the doubled spaces between parts stay.
            return customerAddress.Trim();
        }

        private string GetAddressText()
        {
            var areaText = string.IsNullOrEmpty(this.Area.LocalizedName) ? string.Empty : "," + this.Area.LocalizedName + " ";
            var cityText = string.IsNullOrEmpty(this.City.LocalizedName) ? string.Empty : "," + this.City.LocalizedName + " ";
            var countryText = string.IsNullOrEmpty(this.Country.LocalizedName) ? string.Empty : this.Country.LocalizedName + " ";
            // With country "C", city "T" and area "A" this returns "C  ,T  ,A ". The commas come
            // before the names and the result is not trimmed here.
            return countryText + " " + cityText + " " + areaText;
        }

        #endregion

        public CustomerAddressModel Clone()
        {
            // Every stored property is copied, including Guid, so the copy keeps the same
            // identity. Area, City and Country are looked up again when read on the copy.
            return new CustomerAddressModel
            {
                Number = this.Number,
                Guid = this.Guid,
                Name = this.Name,
                LatinName = this.LatinName,
                CustomerGUID = this.CustomerGUID,
                AreaGUID = this.AreaGUID,
                IsSupplier = this.IsSupplier,
                IsDefaultAddress = this.IsDefaultAddress,
                Street = this.Street,
                BulidingNumber = this.BulidingNumber,
                FloorNumber = this.FloorNumber,
                MoreDetails = this.MoreDetails,
                POBox = this.POBox,
                ZipCode = this.ZipCode,
                GPSX = this.GPSX,
                GPSY = this.GPSY,
                GPSZ = this.GPSZ
            };
        }
    }
}
