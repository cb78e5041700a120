/*
 * Bank card data model that also feeds the image loader base class, overriding its image URL and
 * target folder. It adds a display name chosen by text direction. The computed members are kept
 * out of both the SQLite table and JSON.
 */
using PosSmartDevices.Common;
using Newtonsoft.Json;
using System;
using SQLite;

namespace PosSmartDevices.Models
{
    public class BankCard : ImageLoaderModel
    {
        public Guid GUID { get; set; }

        public string Name { get; set; }

        public string AbbrevName { get; set; }

        public string LatinName { get; set; }

        public string AbbrevLatinName { get; set; }

        public Guid ReceiveAccGUID { get; set; }

        public double MinimumBalance { get; set; }

        public bool ForceVerificationNumber { get; set; }

        public Guid? PictureGUID { get; set; }

        public Guid? POSGuid { get; set; }

        [Ignore]
        [JsonIgnore]
        public string LocalizedName
        {
            // In right-to-left mode Name is always shown; otherwise LatinName is used unless it is
            // null or empty, in which case Name is the fallback.
            get { return Configuration.IsRtl() ? Name : string.IsNullOrEmpty(LatinName) ? Name : LatinName; }
        }

        public bool? Used { get; set; }

        [Ignore]
        [JsonIgnore]
        public override string ImageUrl
        {
            // The path is relative and carries the card GUID in its default hyphenated string
            // form.
            get { return string.Format("api/BankCards/GetImage/?id={0}", GUID.ToString()); }

        }

        [Ignore]
        [JsonIgnore]
        public override string TargetModelFolder
        {
            get { return "BankCards"; }
        }

    }
}
