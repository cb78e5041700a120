/*
 * Lays out a minus button, a numeric entry and a plus button that together edit a float Number.
 * The buttons step Number by one, and finishing or leaving the entry parses its text back into
 * Number. Every change of Number goes through OnPropertyChanged, which rewrites the entry text and
 * notifies NumberChangedCommand and NumberChangeEvent. The same override copies size and
 * enablement properties onto the three child views, while AllowZero and AllowNegativeNumber set
 * the lower bound that decrement and parsing respect.
 */
using PosSmartDevices.Behaviors;
using PosSmartDevices.Extenstions;
using PosSmartDevices.ValueConverters;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls
{
    public class NumberOperationsControl : StackLayout
    {
        #region Bindable Properties

        /// <summary>
        /// Defaults to 1, matching the entry's initial text.
        /// </summary>
        public static readonly BindableProperty NumberProperty = BindableProperty.Create<NumberOperationsControl, float>(p => p.Number, 1.0F, propertyChanged: OnNumberChanged);
        public static readonly BindableProperty AllowNegativeNumberProperty = BindableProperty.Create<NumberOperationsControl, bool>(p => p.AllowNegativeNumber, false, BindingMode.OneWay);
        public static readonly BindableProperty AllowZeroProperty = BindableProperty.Create<NumberOperationsControl, bool>(p => p.AllowZero, false, BindingMode.OneWay);
        public static readonly BindableProperty EntryWidthRequestProperty = BindableProperty.Create<NumberOperationsControl, double>(w => w.EntryWidthRequest, 0, BindingMode.OneWay);
        public static readonly BindableProperty ButtonWidthRequestProperty = BindableProperty.Create<NumberOperationsControl, double>(w => w.ButtonWidthRequest, 0, BindingMode.OneWay);
        public static readonly BindableProperty ButtonHeightRequestProperty = BindableProperty.Create<NumberOperationsControl, double>(w => w.ButtonHeightRequest, 0, BindingMode.OneWay);
        public static readonly BindableProperty IsEnableProperty = BindableProperty.Create<NumberOperationsControl, bool>(p => p.IsEnable, true, propertyChanged: OnIsEnableChanged);
        public static readonly BindableProperty TextProperty = BindableProperty.Create<NumberOperationsControl, string>(p => p.Text, string.Empty, BindingMode.OneWay);

        #endregion Bindable Properties

        #region Private Members

        private readonly NullToZeroConverter _nullToZeroConverter;
        private Entry _numberEntry;
        private Button _minusButton;
        private Button _plusButton;
        /// <summary>
        /// When assigned, it is executed after each Number change, with the property name as
        /// parameter.
        /// </summary>
        public Command NumberChangedCommand;
        #endregion Private Members

        #region Public Properties

        public float Number
        {
            get { return (float)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        public bool AllowNegativeNumber
        {
            get { return (bool)GetValue(AllowNegativeNumberProperty); }
            set { SetValue(AllowNegativeNumberProperty, value); }
        }
        public bool AllowZero
        {
            get { return (bool)GetValue(AllowZeroProperty); }
            set { SetValue(AllowZeroProperty, value); }
        }

        public double EntryWidthRequest
        {
            get { return (double)GetValue(EntryWidthRequestProperty); }
            set { SetValue(EntryWidthRequestProperty, value); }
        }

        public double ButtonWidthRequest
        {
            get { return (double)GetValue(ButtonWidthRequestProperty); }
            set { SetValue(ButtonWidthRequestProperty, value); }
        }

        public double ButtonHeightRequest
        {
            get { return (double)GetValue(ButtonHeightRequestProperty); }
            set { SetValue(ButtonHeightRequestProperty, value); }
        }

        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set { SetValue(IsEnableProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion Public Properties
        /// <summary>
        /// Fallback used when typed text is negative or does not parse: 0 if AllowZero, else 1.
        /// </summary>
        float defaultNumber => AllowZero ? 0 : 1;
        /// <summary>
        /// Length limit handed to the entry's length behavior and checked again in OnTextChanged.
        /// </summary>
        int MaxDigits = 8;
        /// <summary>
        /// Starts as an empty lambda so it can be raised without a null check.
        /// </summary>
        public event Action NumberChangeEvent = () => { };
        public NumberOperationsControl()
        {
            _nullToZeroConverter = new NullToZeroConverter();

            // The style keys must exist in Application.Current.Resources when the control is
            // constructed; IsEnable still holds its default true here.
            _minusButton = new Button
            {
                Style = (Style)Application.Current.Resources["OperationButtonStyle"],
                IsEnabled = IsEnable,
                Text = "-"
            };
            _minusButton.Clicked += OnDecrease;

            // Initial text is the default Number, "1".
            _numberEntry = new NumericEntry
            {
                Style = (Style)Application.Current.Resources["OperationEntryStyle"],
                Keyboard = Keyboard.Numeric,
                IsEnabled = IsEnable,
                Text = Number.ToString()
            };
            // Both losing focus and pressing Completed commit the typed text.
            _numberEntry.Unfocused += this.OnEntryCompleted;
            _numberEntry.Completed += this.OnEntryCompleted;
            _numberEntry.TextChanged += this.OnTextChanged;

            _numberEntry.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = MaxDigits });
            _plusButton = new Button
            {
                Style = (Style)Application.Current.Resources["OperationButtonStyle"],
                IsEnabled = IsEnable,
                Text = "+"
            };
            _plusButton.Clicked += OnIncrease;

            Children.Add(_minusButton);
            Children.Add(_numberEntry);
            Children.Add(_plusButton);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == NumberProperty.PropertyName)
            {
                // Keeps the entry showing the committed value, for example after a button press or
                // after invalid text was replaced by defaultNumber.
                _numberEntry.Text = Number.ToString();
                if (NumberChangedCommand != null)
                    NumberChangedCommand.Execute(propertyName);
                NumberChangeEvent();
            }

            // The size properties reach the buttons and entry only when they change, so their
            // default of 0 is never applied to the children.
            if (propertyName == ButtonWidthRequestProperty.PropertyName)
            {
                _plusButton.WidthRequest = ButtonWidthRequest;
                _minusButton.WidthRequest = ButtonWidthRequest;
            }

            if (propertyName == ButtonHeightRequestProperty.PropertyName)
            {
                _plusButton.HeightRequest = ButtonHeightRequest;
                _minusButton.HeightRequest = ButtonHeightRequest;
            }

            if (propertyName == EntryWidthRequestProperty.PropertyName)
            {
                _numberEntry.WidthRequest = EntryWidthRequest;
            }

            if (propertyName == IsEnableProperty.PropertyName)
            {
                _numberEntry.IsEnabled = IsEnable;
                _minusButton.IsEnabled = IsEnable;
                _plusButton.IsEnabled = IsEnable;
            }
        }

        private void OnDecrease(object sender, EventArgs e)
        {
            // Decrement is allowed freely with AllowNegativeNumber; otherwise only from above 1,
            // or from exactly 1 down to 0 when AllowZero. Example: Number 1 with AllowZero false
            // stays 1; with AllowZero it becomes 0, and from 0 it stays 0.
            if (AllowNegativeNumber || Number > 1 || (AllowZero && Number == 1))
                Number--;
        }

        private void OnIncrease(object sender, EventArgs e)
        {
            // Raises Number with no upper limit here; the MaxDigits check applies only to typed
            // text.
            Number++;
        }

        public void OnEntryCompleted(object sender, EventArgs e)
        {
            var entry = sender as Entry;

            if (entry == null)
                return;

            string convertValue = _nullToZeroConverter.ConvertBack(entry.Text, null, null, null).ToString();
            // A negative value, or text that float.TryParse rejects, becomes defaultNumber; for
            // example "-3" yields 1, or 0 when AllowZero.
            Number = float.TryParse(convertValue, out float number) ? number < 0 ? defaultNumber : number : defaultNumber;
            // Forces the refresh even when Number did not change: if the typed text parses to a
            // negative value while Number is already 1, the entry text is still reset. When Number
            // did change, the command and NumberChangeEvent run once from SetValue and again here.
            this.OnPropertyChanged(NumberProperty.PropertyName);
        }

        private static void OnNumberChanged(BindableObject bindable, float oldvalue, float newvalue)
        {
            var control = bindable as NumberOperationsControl;

            if (control == null || control.Number == newvalue)
                return;

            control.Number = newvalue;
        }

        private static void OnIsEnableChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var control = bindable as NumberOperationsControl;

            if (control == null)
                return;

            control.IsEnable = newvalue;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            NumericEntry entry = sender as NumericEntry;
            if (e != null && e.NewTextValue != null)
            {
                // Numeric text shorter than MaxDigits is kept and mirrored into Text, while
                // numeric text of 8 or more characters is replaced by "1", so "12345678" becomes
                // "1". Non-numeric text is left for OnEntryCompleted to handle.
                if (e.NewTextValue.IsNumeric())
                    entry.Text = Text = e.NewTextValue.Length < MaxDigits ? e.NewTextValue : "1";
            }
        }
    }
}
