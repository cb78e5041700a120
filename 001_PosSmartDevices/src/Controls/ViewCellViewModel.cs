/*
 * Holds the colour and delete-icon state for a list cell, and stores each value through
 * SetProperty from ViewModelBase. The constructor calls Reset, which fills all four colours from
 * ApplicationResourceDictionary, and CustomListView later swaps BackgroundColor and TextColor when
 * the selection changes. Every property here is marked JsonIgnore, so serialised instances carry
 * no display state.
 */
using Newtonsoft.Json;
using PosSmartDevices.PageModels.Base;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using static PosSmartDevices.MarkupExtensions.ImageResourceExtension;

namespace PosSmartDevices.Controls
{
    public class ViewCellViewModel : ViewModelBase
    {
        private Color _thirdTextColor;

        private Color _textColor;

        /// <summary>
        /// Reset in the constructor overwrites this Black value, so a new instance starts with
        /// GreenTextLabel.
        /// </summary>
        private Color _secondaryTextColor = Color.Black;

        private Color _backgroundColor;

        private ImageSource _deleteItemImageSource = GetImageSource("Minus.png");

        [JsonIgnore]
        public Color ThirdTextColor
        {
            get => _thirdTextColor;
            set => SetProperty(ref _thirdTextColor, value);
        }

        [JsonIgnore]
        public Color TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }

        [JsonIgnore]
        public Color SecondaryTextColor
        {
            get => _secondaryTextColor;
            set => SetProperty(ref _secondaryTextColor, value);
        }

        [JsonIgnore]
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        [JsonIgnore]
		public ImageSource DeleteItemImageSource
		{
			get
            {
                return _deleteItemImageSource;
            }
			set
			{
				SetProperty(ref _deleteItemImageSource, value);
			}
		}

        public ViewCellViewModel()
        {
            Reset();
        }

		/// <summary>
		/// The base constructor calls this, so a subclass override runs before the subclass
		/// constructor body and must not rely on state that body sets.
		/// </summary>
		public virtual void Reset()
        {
            BackgroundColor = ApplicationResourceDictionary.ListItemBackgroundColor;
            TextColor = ApplicationResourceDictionary.ListItemTextColor;
            SecondaryTextColor = ApplicationResourceDictionary.GreenTextLabel;
            ThirdTextColor = ApplicationResourceDictionary.GrayTextLabel;
        }
    }
}
