/*
 * Specialises the form row for prices. A NumericEntry replaces the plain entry, committed text is
 * parsed as a non-negative number and formatted with ToPrice, and validation also flags a
 * committed value of "0.00". The base constructor calls InitValueLabel, so this override runs
 * before the converter field is assigned. That order works because the converter is used only when
 * text is committed.
 */
using PosSmartDevices.Extenstions;
using PosSmartDevices.Utilities;
using PosSmartDevices.ValueConverters;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    public class InfoNumericEntry : InfoEntry
    {
        #region Consts

        private readonly NullToZeroConverter _nullToZeroConverter;

        #endregion

        #region Construcotrs

        public InfoNumericEntry()
            : base()
        {
            _nullToZeroConverter = new NullToZeroConverter();
        }

        #endregion

        /// <summary>
        /// On Android the entry text starts black whatever ValueColor holds. Later ValueColor
        /// changes still reach the entry on every platform through the base OnPropertyChanged.
        /// </summary>
        protected override void InitValueLabel()
        {
            _value = new NumericEntry
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = Device.RuntimePlatform != Device.Android ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.White,
                TextColor = Device.RuntimePlatform != Device.Android ? ValueColor : Color.Black,
                Text = Value
            };

            _frame = new Frame { BorderColor = BorderColor, Content = _value, Padding = new Thickness(0, 0, 0, 1), CornerRadius = 0 };

            _value.Unfocused += OnEntryCompleted;
            _value.Completed += OnEntryCompleted;
            _value.TextChanged += OnNumericEntryTextChanged;
        }

        protected override void OnEntryCompleted(object sender, EventArgs e)
        {
            var entry = sender as NumericEntry;
            if (entry == null)
                return;

            var text = _nullToZeroConverter.ConvertBack(entry.Text, null, null, null).ToString();

            double doubleValue;
            // Unparsable text and negative numbers both become 0 before formatting; for example
            // "-5" parses to -5 and is clamped to 0.
            Value = (double.TryParse(text, out doubleValue) ? (doubleValue < 0 ? 0 : doubleValue) : 0).ToPrice();

            OnPropertyChanged(ValueProperty.PropertyName);
        }

        private void OnNumericEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!ValidateResult)
                return;

            var entry = sender as NumericEntry;
            if (entry == null || entry.Text == null)
                return;

            // Value is the last committed text, not the text being typed, so after a committed
            // zero every edit stays red until a new value is committed. Unlike the base handler,
            // ValueColor is recoloured too.
            if (entry.Text == string.Empty || Value == "0.00")
            {
                BorderColor = Color.Red;
                TextColor = Color.Red;
                ValueColor = Color.Red;
            }
            else
            {
                BorderColor = Color.Transparent;
                TextColor = Color.Black;
                ValueColor = Color.Black;
            }
        }
    }
}
