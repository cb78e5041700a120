/*
 * Currency record for display and payment. It extends ImageLoaderModel, so its picture is fetched
 * through the currency image API paths built here and kept under the Currencies folder.
 * CurrencyVal raises change notification through SetProperty, so bound views refresh when the rate
 * changes; the other fields are plain. Members marked Ignore and JsonIgnore are derived and are
 * neither stored nor serialized. Copy builds a new instance from a subset of the fields.
 */
using Newtonsoft.Json;
using PosSmartDevices.Common;
using SQLite;
using System;

namespace PosSmartDevices.Models
{
    public class CurrencyItem : ImageLoaderModel
    {
        #region Fields

        private double _currencyVal;

        #endregion

        #region Properties

        #region General 
        public Guid CurGUID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Backed by _currencyVal so that SetProperty from BindableBase can notify bindings on
        /// change.
        /// </summary>
        public double CurrencyVal
        {
            get
            {
                return _currencyVal;
            }

            set
            {
                SetProperty(ref _currencyVal, value);
            }
        }
        public string PartName { get; set; }
        public string LatinName { get; set; }
        public string LatinPartName { get; set; }
        public Guid? PictureGUID { get; set; }
        public Guid? GUID { get; set; }
        public Guid? POSGuid { get; set; }
        public bool? Used { get; set; }
        public Guid? CentralBoxAccGUID { get; set; }
        public Guid? FloatCachAccGUID { get; set; }
        public bool IsDefault { get; set; }
        #endregion
        #region

        [JsonIgnore]
        [Ignore]
        public bool IsNotDefault => !this.IsDefault;
        [JsonIgnore]
        [Ignore]
        public string LocalizedName => Configuration.IsRtl() ? this.Name : string.IsNullOrEmpty(this.LatinName) ? this.Name : this.LatinName;
        [JsonIgnore]
        [Ignore]
        public override string ImageUrl
        {
            get
            {
                return $"api/Currencies/GetImage/?id={CurGUID.ToString()}";
            }
        }

        public override string GetImageListUrl()
        {
            // Composite format with three placeholders, in order: id, page size and page index.
            return "api/Currencies/GetImage/?id={0}&PageSize={1}&PageIndex={2}";
        }
        [JsonIgnore]
        [Ignore]
        public override string TargetModelFolder
        {
            get
            {
                return "Currencies";
            }
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// PartName, LatinPartName, POSGuid, Used and FloatCachAccGUID are not carried over, so
        /// they come back null on the copy. Number and BackgroundImage come from the base class.
        /// </summary>
        public CurrencyItem Copy()
        {
            return new CurrencyItem()
            {
                GUID = GUID,
                Name = Name,
                Number = Number,
                LatinName = LatinName,
                CurGUID = CurGUID,
                CurrencyVal = CurrencyVal,
                Code = Code,
                PictureGUID = PictureGUID,
                BackgroundImage = BackgroundImage,
                IsDefault = IsDefault,
                CentralBoxAccGUID = CentralBoxAccGUID
            };
        }
        #endregion
    }
}
