/*
 * Compare tile for reports that shows a current value with its description, a previous value and a
 * variance image. Each value is a two-way bindable property on the layout. OnPropertyChanged
 * copies a property's new value into the matching named label or image whenever a change
 * notification carrying that property's name arrives.
 */
using Xamarin.Forms;
namespace PosSmartDevices.Controls.Reports
{
    public partial class AnalysisCompare : StackLayout
    {
        public AnalysisCompare()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Each definition defaults to null, or to the default colour, and binds two-way, so a
        /// bound source can also receive values set on the tile.
        /// </summary>
        public static readonly BindableProperty CurrentValueDescriptionProperty = BindableProperty.Create<LabelEntry, string>
               (w => w.LabelText, null, BindingMode.TwoWay);
        public string CurrentValueDescription
        {
            get => (string)GetValue(CurrentValueDescriptionProperty);
            set => SetValue(CurrentValueDescriptionProperty, value);
        }
        public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create<LabelEntry, string>
               (w => w.LabelText, null, BindingMode.TwoWay);
        public string CurrentValue
        {
            get => (string)GetValue(CurrentValueProperty);
            set => SetValue(CurrentValueProperty, value);
        }

        public static readonly BindableProperty PreviousValueProperty = BindableProperty.Create<LabelEntry, string>
               (w => w.LabelText, null, BindingMode.TwoWay);
        public string PreviousValue
        {
            get => (string)GetValue(PreviousValueProperty);
            set => SetValue(PreviousValueProperty, value);
        }

        public static readonly BindableProperty CurrentValueTextColorProperty = BindableProperty.Create<LabelEntry, Color>
               (w => w.EntryFontColor, default, BindingMode.TwoWay);
        public Color CurrentValueTextColor
        {
            get => (Color)GetValue(CurrentValueTextColorProperty);
            set => SetValue(CurrentValueTextColorProperty, value);
        }
        
        public static readonly BindableProperty VarianceImageSourceProperty = BindableProperty.Create<Image, ImageSource>
               (w => w.Source, null, BindingMode.TwoWay);
        public ImageSource VarianceImageSource
        {
            get => (ImageSource)GetValue(VarianceImageSourceProperty);
            set => SetValue(VarianceImageSourceProperty, value);
        }
        /// <summary>
        /// Runs for every property change on the layout. Each check compares the changed name with
        /// a bindable property's name and pushes the new value into its child control, so the
        /// labels and image follow the bound values.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == CurrentValueDescriptionProperty.PropertyName)
                lblCurrentValueDescription.Text = CurrentValueDescription;
            if (propertyName == CurrentValueProperty.PropertyName)
                lblCurrentValue.Text = CurrentValue;
            if (propertyName == PreviousValueProperty.PropertyName)
                lblPreviousValue.Text = PreviousValue;
            // The colour applies only to the current-value label; the description and
            // previous-value labels are not recoloured here.
            if (propertyName == CurrentValueTextColorProperty.PropertyName)
                lblCurrentValue.TextColor = CurrentValueTextColor;
            if (propertyName == VarianceImageSourceProperty.PropertyName)
                imgVarianceSymbol.Source = VarianceImageSource;
        }
    }
}
