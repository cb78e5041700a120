/*
 * Records whether a station printer uses one additional copy setting and how many copies it
 * prints, and exposes that setting's header texts for display.
 * AdditionalCopyPrintSettingHeaderModel is not stored, so it must be assigned before the header
 * properties show anything but empty text.
 */
using PosSmartDevices.Data;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace PosSmartDevices.Models.Printing
{
    [Table("StationPrinterAdditionalCopy")]
    public class StationPrinterAdditionalCopy : BindableBase
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid? StationPrinterSettingsGUID { get; set; }
        public Guid? AdditionalCopyPrintSettingHeaderGUID { get; set; }
        public bool IsUsed { get; set; }
        /// <summary>
        /// Set to 1 for each copy created by the StationPrinterSetting constructor.
        /// </summary>
        public int CopyPrintSettingHeaderCount { get; set; }

        [Ignore]
        [JsonIgnore]
        public AdditionalCopyPrintSettingHeader AdditionalCopyPrintSettingHeaderModel { get; set; }


        [Ignore]
        [JsonIgnore]
        public FormattedString HeaderText1
        {
            get
            {
                // The header model's string converts implicitly to a FormattedString; a null model
                // gives an empty one instead.
                return AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText1 : (FormattedString)string.Empty;
            }
        }
        [Ignore]
        [JsonIgnore]
        public FormattedString HeaderText2
        {
            get
            {
                return AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText2 : (FormattedString)string.Empty;
            }
        }
        [Ignore]
        [JsonIgnore]
        public FormattedString HeaderText3
        {
            get
            {
                return AdditionalCopyPrintSettingHeaderModel != null ? AdditionalCopyPrintSettingHeaderModel.HeaderText3 : (FormattedString)string.Empty;
            }
        }
    }
}
