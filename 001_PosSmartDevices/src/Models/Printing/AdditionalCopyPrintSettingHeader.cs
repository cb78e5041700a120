/*
 * Describes an additional copy print setting and builds display text from its stored fields.
 * NameText picks the name for the layout direction, GetTicketType turns OperationType into a
 * resource label, and HeaderText1 to HeaderText3 expose name, separator and type for binding.
 * Every computed property is marked Ignore and JsonIgnore, so only the stored fields reach SQLite
 * and JSON.
 */
using System;
using System.Collections.Generic;
using SQLite;
using PosSmartDevices.Common;
using Newtonsoft.Json;
using Xamarin.Forms;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Models.Printing
{
    public class AdditionalCopyPrintSettingHeader : BindableBase
    {
        [PrimaryKey]
        public Guid GUID { get; set; }
        public Guid? PrintDesignGUID { get; set; }
        public int? Number { get; set; }
        public String Name { get; set; }
        public String LatinName { get; set; }
        public int? OperationType { get; set; }
        public int? LangugaeType { get; set; }
        public Guid? OriginalGUID { get; set; }
        public Guid? ProcessThreadGuid { get; set; }


        /// <summary>
        /// Falls back to Name when the layout is right-to-left or LatinName is null or blank.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string NameText { get { return !Configuration.IsRtl() && !string.IsNullOrWhiteSpace(LatinName) ? LatinName : Name; } }

        [Ignore]
        [JsonIgnore]
        public string TypeText { get { return GetTicketType(); } }
        [Ignore]
        [JsonIgnore]
        public string HeaderText1 => NameText ?? "";
        [Ignore]
        [JsonIgnore]
        public string HeaderText2 => " | ";
        [Ignore]
        [JsonIgnore]
        public string HeaderText3 => TypeText ?? "";

        /// <summary>
        /// Values 0 to 5 map to resource labels; a null OperationType or any other value yields an
        /// empty string.
        /// </summary>
        private string GetTicketType()
        {
            switch (OperationType)
            {
                case 0:
                    return AppResources.SalesType;
                case 1:
                    return AppResources.PurchasesType;
                case 2:
                    return AppResources.ReturnedSalesType;
                case 3:
                    return AppResources.ReturnedPurchasesType;
                case 4:
                    return AppResources.SalesOrderDeliveryType;
                case 5:
                    return AppResources.SalesOrderPickupType;
            }
            return string.Empty;
        }
        public List<AdditionalCopyPrintSettingDetail> AdditionalCopyPrintSettingDetails;
    }
}
