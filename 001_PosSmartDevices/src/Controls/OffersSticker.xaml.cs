/*
 * Shows an offer percentage as a sticker. Whenever OfferPercentage changes, its text is copied
 * into the label from the XAML, and the sticker hides when the value is null, empty or whitespace.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersSticker : AbsoluteLayout
    {
        public static readonly BindableProperty OfferPercentageProperty = BindableProperty.Create<OffersSticker, string>(w => w.OfferPercentage, null, BindingMode.OneWay, null, null, null, null);

        public string OfferPercentage
        {
            get => (string)GetValue(OfferPercentageProperty);
            set => SetValue(OfferPercentageProperty, value);
        }

        public OffersSticker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting IsVisible below raises this method again, but the property-name check makes that
        /// nested call do nothing.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == OfferPercentageProperty.PropertyName)
            {
                offerPercentageLabel.Text = OfferPercentage;
                if (string.IsNullOrWhiteSpace(OfferPercentage))
                    this.IsVisible = false;
                else
                    this.IsVisible = true;
            }
        }
    }
}
