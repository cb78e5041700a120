/*
 * Shows two stacked caption lines beside one large value. It is a two-row, two-column grid built
 * in code. The five bindable properties hold the texts and colours. The constructor builds three
 * labels from their current values and places them in the grid. After that, OnPropertyChanged
 * copies each property change onto its label, so bindings keep the display current. The layout is
 * mirrored when Configuration.IsRtl reports a right-to-left setting.
 */
using PosSmartDevices.Common;
using System.ComponentModel;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    internal class InfoBox : Grid
    {
        #region Bindable Properties

        /// <summary>
        /// Both colours default to black and the three texts to empty, so an unbound box shows
        /// empty black labels. All five properties bind TwoWay by default.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<InfoBox, Color>(p => p.TextColor, Color.Black, BindingMode.TwoWay);
        public static readonly BindableProperty ValueColorProperty = BindableProperty.Create<InfoBox, Color>(p => p.ValueColor, Color.Black, BindingMode.TwoWay);
        public static readonly BindableProperty Text1Property = BindableProperty.Create<InfoBox, string>(p => p.Text1, string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty Text2Property = BindableProperty.Create<InfoBox, string>(p => p.Text2, string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty ValueProperty = BindableProperty.Create<InfoBox, string>(p => p.Value, string.Empty, BindingMode.TwoWay);
        #endregion
        //--------------------------------------------------------------------------
        #region Private UI Items
        Label _Label1, _Label2, _value;
        #endregion
        //--------------------------------------------------------------------------
        #region Properties
        public Color TextColor
        {
            set { SetValue(TextColorProperty, value); }
            get { return (Color)GetValue(TextColorProperty); }
        }
        public Color ValueColor
        {
            set { SetValue(ValueColorProperty, value); }
            get { return (Color)GetValue(ValueColorProperty); }
        }
        public string Text1
        {
            set { SetValue(Text1Property, value); }
            get { return (string)GetValue(Text1Property); }
        }
        public string Text2
        {
            set { SetValue(Text2Property, value); }
            get { return (string)GetValue(Text2Property); }
        }
        public string Value
        {
            set
            {
                SetValue(ValueProperty, value);
            }
            get { return (string)GetValue(ValueProperty); }
        }
        #endregion
        /// <summary>
        /// Order matters here. The rows and columns are defined before any child is placed, and the
        /// labels must exist before SetElements adds them. The labels copy the property values
        /// present at this point: the defaults, since nothing has been set yet.
        /// </summary>
        public InfoBox()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            RowSpacing = 0;
            DefineRows();
            DefineColumns();
            InitTextLabels();
            InitValueLabel();
            SetElements();
        }
        private void DefineRows()
        {
            // Two equal star rows split the height in half, one caption per row.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
        }
        private void DefineColumns()
        {
            // Auto widths make each column as wide as its content, so the captions and the value
            // sit side by side without stretching.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

        }
        private void InitTextLabels()
        {
            // In right-to-left mode the captions align to the end edge, matching their move to the
            // second column in SetElements.
            TextAlignment alignment = PosSmartDevices.Common.Configuration.IsRtl() ? TextAlignment.End : TextAlignment.Start;
            
            // Vertical alignment End pushes Text1 to the bottom of its row. Together with Text2
            // aligned to the top of the next row, the two captions meet at the middle of the box.
            _Label1 = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = alignment,
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,               
                FontSize = Utilities.ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                TextColor = TextColor,
                Text = Text1,
            };
            _Label2 = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = alignment,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,
                FontSize = Utilities.ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                TextColor = TextColor,
                Text = Text2,

            };
        }
        private void InitValueLabel()
        {
            // On platforms other than Android the font size comes from the app resource
            // XLargeFontSize. On Android it is the platform's named Large size for a Label. The
            // value is centred both ways within its cell.
            _value = new Label()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Utilities.ApplicationResourceDictionary.DefaultFont,           
                FontSize = Device.RuntimePlatform != Device.Android ? Utilities.ApplicationResourceDictionary.XLargeFontSize :Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                BackgroundColor = Color.Transparent,
                TextColor = ValueColor,
                Text = Value,

            };
        }
        private void SetElements()
        {
            // The RTL branch mirrors the columns: the captions go to column 1 and the value to
            // column 0.
            if (Common.Configuration.IsRtl())
            {
                // In RTL mode Text2 takes the top row and Text1 the bottom row, the reverse of the
                // left-to-right order.
                Children.Add(_Label2, 1, 0);
                Children.Add(_Label1, 1, 1);
                Children.Add(_value, 0, 0);
                // Spanning both rows lets the centred value line up with the midpoint between the
                // two captions.
                SetRowSpan(_value, 2);
            }
            else
            {
                Children.Add(_Label1, 0, 0);
                Children.Add(_Label2, 0, 1);
                Children.Add(_value, 1, 0);
                SetRowSpan(_value, 2);
            }
        }
        /// <summary>
        /// The labels are not bound to these properties; each change is pushed onto them here. The
        /// constructor sets only VerticalOptions, BackgroundColor and RowSpacing before the labels
        /// exist, so none of these branches runs while the labels are still null.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == InfoBox.TextColorProperty.PropertyName)
            {
                // One TextColor drives both caption labels; the value label follows ValueColor
                // instead.
                _Label1.TextColor = TextColor;
                _Label2.TextColor = TextColor;
            }
            if (propertyName == InfoBox.ValueColorProperty.PropertyName)
            {

                _value.TextColor = ValueColor;
            }
            if (propertyName == InfoBox.Text1Property.PropertyName)
            {
                _Label1.Text = Text1;
            }
            if (propertyName == InfoBox.Text2Property.PropertyName)
            {
                _Label2.Text = Text2;
            }
            if (propertyName == InfoBox.ValueProperty.PropertyName)
            {

                _value.Text = Value;
            }
        }
    }
}
