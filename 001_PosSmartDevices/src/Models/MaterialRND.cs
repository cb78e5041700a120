/*
 * Display item for a material tile in a Xamarin.Forms view. It carries names, ids, an image and a
 * border color. Its layout depends on whether it is the all-materials cell: that cell hides the
 * image, centers and expands its text, and uses the medium font size.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Models
{
    public class MaterialRND
    {
        private Color _borderColor = Color.White;

        public string Code { get; set; }

        public string LatinName { get; set; }

        public string LocalizedName
        {
            get
            {
                return Configuration.IsRtl() ? this.Name : string.IsNullOrWhiteSpace(this.LatinName) ? this.Name : this.LatinName;
            }
        }

        public string Name { get; set; }

        public Guid GUID { get; set; }

        public Guid GroupGUID { get; set; }

        private string _backgroundImage;

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }

        public string BackgroundImage
        {
            // When GUID is empty, the getter returns an empty string whatever was set.
            get { return GUID == Guid.Empty ? string.Empty : _backgroundImage;  }
            set { _backgroundImage = value; }
        }

        public string OfferPercentageText { get; set; }

        public bool isCompoundItem { get; set; }

        /// <summary>
        /// This is a text match against the resource label. Any item whose localized name equals
        /// that label gets the all-cell layout, and the result follows the current language.
        /// </summary>
        public bool IsAllGroupsCell => LocalizedName == AppResources.AllMaterialsLabel;

        public bool IsImageVisible => !IsAllGroupsCell;

        public LayoutOptions VerticalTextOptions => IsAllGroupsCell ? LayoutOptions.CenterAndExpand : LayoutOptions.End;

        public double FontSize => IsAllGroupsCell ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.DefaultFontSize;
    }
}
