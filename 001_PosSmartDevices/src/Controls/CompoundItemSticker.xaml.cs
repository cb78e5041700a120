/*
 * Shows the compound-item image when IsCompoundItem is true and hides the whole layout when it is
 * false. The flag defaults to false. The image source is assigned only on the first change to
 * true, inside OnPropertyChanged, so a sticker never set to true keeps whatever its markup gives
 * it.
 */
using PosSmartDevices.MarkupExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompoundItemSticker : AbsoluteLayout
    {
        public static readonly BindableProperty IsCompoundItemProperty =
            BindableProperty.Create<CompoundItemSticker, bool>(
                w => w.IsCompoundItem,
                false,
                BindingMode.OneWay,
                null);

        public bool IsCompoundItem
        {
            get { return (bool)GetValue(IsCompoundItemProperty); }
            set { SetValue(IsCompoundItemProperty, value); }
        }

        public CompoundItemSticker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reacts only to IsCompoundItem changes. Visibility follows the flag, and the image is
        /// loaded just before the sticker is shown.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsCompoundItemProperty.PropertyName)
            {
                if (IsCompoundItem)
                {
                    sticker.Source = ImageResourceExtension.GetImageSource("compoundItem.png");
                    IsVisible = true;
                }
                else
                    IsVisible = false;
            }
        }

    }
}
