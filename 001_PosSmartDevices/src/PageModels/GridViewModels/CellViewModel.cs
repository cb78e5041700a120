/*
 * Backs one tile of a selectable grid. It carries an item's names, identifiers and offer data and
 * derives display properties from them. A tap becomes a callback with the item's Guid and display
 * name. The callback comes through the constructor or later through OnCellSelectedAction, and
 * either way the command is rebuilt to call the virtual OnCellSelected. BackgroundImageStream
 * loads the image file into memory on every read.
 */
using MR.Gestures;
using Newtonsoft.Json;
using PosSmartDevices.Common;
using PosSmartDevices.Resources;
using PosSmartDevices.Utilities;
using System;
using System.IO;
using Xamarin.Forms;
using SQLite;

namespace PosSmartDevices.PageModels.GridViewModels
{
    public class CellViewModel : BindableBase
    {
        protected Action<Guid, object> m_onCellSelected;
        /// <summary>
        /// Write-only. An assignment replaces the callback and creates a new OnCellSelectedCommand.
        /// No change notification is raised, so a binding sees the new command only when it reads
        /// the property again.
        /// </summary>
        public Action<Guid, object> OnCellSelectedAction

        {

            set
            {
                m_onCellSelected = value;
                OnCellSelectedCommand = new Xamarin.Forms.Command(OnCellSelected);

            }
        }
        public Command OnCellSelectedCommand { get; set; }
        private Color _borderColor = Color.White;
        /// <summary>
        /// Leaves OnCellSelectedCommand null until OnCellSelectedAction is assigned.
        /// </summary>
        public CellViewModel() { }
        public CellViewModel(Action<Guid, object> onCellSelected)
        {
            m_onCellSelected = onCellSelected;
            OnCellSelectedCommand = new Xamarin.Forms.Command(OnCellSelected);
        }
        protected virtual void OnCellSelected()
        {
            // Does nothing when no callback was supplied.
            m_onCellSelected?.Invoke(ItemGuid, LocalizedName);
        }
        public string Code { get; set; }
        public string LatinName { get; set; }
        /// <summary>
        /// Right-to-left layouts always use Name. Otherwise LatinName is preferred, unless it is
        /// null or whitespace, in which case Name is used.
        /// </summary>
        public string LocalizedName { get => Configuration.IsRtl() ? Name : string.IsNullOrWhiteSpace(LatinName) ? Name : LatinName; }
        public string Name { get; set; }
        public Guid GUID { get; set; }
        public Guid GroupGUID { get; set; }
        public bool HasSegments { get; set; }
        public Guid ItemGuid => GUID;
        [JsonIgnore]
        public double OfferPercentage { get; set; }
        [JsonIgnore]
        public bool IsOfferPercentage { get; set; }

        [JsonIgnore]
        [Ignore]
        public string OfferPercentageText => OfferPercentage > 0 ? IsOfferPercentage? $"{OfferPercentage}%": $"{OfferPercentage}" : string.Empty;
        public bool isCompoundItem { get => HasSegments; }
        public Color BorderColor
        {
            get => _borderColor;
            set { _borderColor = value; }
        }
        /// <summary>
        /// A cell with no display name gets the gray background, so it stands out from the white
        /// named cells.
        /// </summary>
        public Xamarin.Forms.Color BackgroundColor => string.IsNullOrWhiteSpace(LocalizedName) ? ApplicationResourceDictionary.ExtraGrayBackground : Color.White;
        private string _backgroundImage;
        public string BackgroundImage
        {
            // An empty GUID hides the stored path by returning an empty string.
            get => GUID == Guid.Empty || GUID == null ? "" : _backgroundImage;
            set => SetProperty(ref _backgroundImage, value);
        }
        public Xamarin.Forms.ImageSource BackgroundImageStream
        {
            get
            {
                // This property reads the _backgroundImage field directly, so unlike
                // BackgroundImage it is not blanked for an empty GUID.
                Xamarin.Forms.ImageSource source = null;
                try
                {
                     source = null;
                    if (!String.IsNullOrEmpty(_backgroundImage))
                    {
                        // The file is copied fully into memory and closed before the method
                        // returns, so the returned source does not hold the file open.
                        var memoryStream = new MemoryStream();
                        using (FileStream file = new FileStream(_backgroundImage, FileMode.Open, FileAccess.Read))
                            file.CopyTo(memoryStream);
                        var imageBytes = memoryStream.ToArray();
                        // A new stream over the copied bytes is returned each time the factory runs,
                        // positioned at the start.
                        source = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(imageBytes));
                    }
                }
                catch (Exception ex) {
                    
                    //No background image
                }
                 // Null when no path is set, or when opening or reading the file throws.
                 return source;
            }
        }

        /// <summary>
        /// The all-groups cell is identified by comparing its display name with the localized
        /// label. When they match, the image is hidden, the text is centred and the medium font is
        /// used.
        /// </summary>
        public bool IsAllGroupsCell => LocalizedName == AppResources.AllMaterialsLabel;
        public bool IsImageVisible => !IsAllGroupsCell;
        public LayoutOptions VerticalTextOptions => IsAllGroupsCell ? LayoutOptions.CenterAndExpand : LayoutOptions.End;
        public double FontSize => IsAllGroupsCell ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.DefaultFontSize;
    }
}
