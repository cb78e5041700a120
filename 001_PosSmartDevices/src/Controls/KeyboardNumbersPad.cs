/*
 * Numeric keypad control: a five-row grid with a value display across the top, digit, double-zero
 * and decimal keys on the left, and clear and enter keys in a wide right-hand column. Key presses
 * build a string in _valueStr, push it into the bindable DisplayText and raise OnChange with the
 * parsed number, while Enter raises OnEnter with that same number. Setting DisplayText from
 * outside reloads the string, the decimal flag and the label through OnPropertyChanged, so typed
 * and bound values share one state. The constructor builds every child before SetElements places
 * them and before any of the pad's own properties can change.
 */
using System;
using PosSmartDevices.Utilities;
using Xamarin.Forms;
using Button = MR.Gestures.Button;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Controls
{
    public class KeyboardNumbersPad : Grid
    {
        /// <summary>
        /// Drives the label text colour and the background of every key; OnPropertyChanged applies
        /// it when it changes.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create<KeyboardNumbersPad, Color>(p => p.Color, ApplicationResourceDictionary.DarkBlue,
                BindingMode.OneWay);

        /// <summary>
        /// Holds the current entry as text; OnTextChanged is its change callback, and
        /// OnPropertyChanged copies each new value into _valueStr and the label.
        /// </summary>
        public static readonly BindableProperty DisplayTextProperty =
            BindableProperty.Create<KeyboardNumbersPad, string>(p => p.DisplayText, null, BindingMode.Default, null,
                OnTextChanged);

        /// <summary>
        /// When set false, OnPropertyChanged disables the enter key; the default true raises no
        /// change, so the key keeps its own enabled state.
        /// </summary>
        public static readonly BindableProperty EnableEnterProperty =
            BindableProperty.Create<KeyboardNumbersPad, bool>(p => p.EnableEnter, true, BindingMode.Default);

        private Label _displayLabel;
        private Button _clear;
        private KeyboardNumbersButton _number0;
        private KeyboardNumbersButton _number1;
        private KeyboardNumbersButton _number2;
        private KeyboardNumbersButton _number3;
        private KeyboardNumbersButton _number4;
        private KeyboardNumbersButton _number5;
        private KeyboardNumbersButton _number6;
        private KeyboardNumbersButton _number7;
        private KeyboardNumbersButton _number8;
        private KeyboardNumbersButton _number9;
        private KeyboardNumbersButton _number00;
        private KeyboardNumbersButton _comma;
        private KeyboardNumbersButton _enter;
        /// <summary>
        /// Raw typed value with '.' as the decimal separator, even though the key shows ','; for
        /// example 1, 2, comma, 5 builds "12.5".
        /// </summary>
        private string _valueStr;
        /// <summary>
        /// True while _valueStr holds a '.', so a second comma press is ignored; reset when
        /// backspacing over the point, on a long press of clear, or when DisplayText arrives
        /// without a point.
        /// </summary>
        private bool _commaIsUsed = false;

        public KeyboardNumbersPad()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            RowSpacing = 11;
            ColumnSpacing = 11;

            //Adding grid objects
            DefineRows();
            DefineColumns();
            // The children are created here and stay null until then; SetElements can only place
            // them after these calls.
            InitDisplayLabel();
            InitNumbersButtons();
            InitOtherButtons();
            SetElements();
        }

        public Color Color
        {
            get { return (Color) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public string DisplayText
        {
            get { return (string) GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public bool EnableEnter
        {
            get { return (bool)GetValue(EnableEnterProperty); }
            set { SetValue(EnableEnterProperty, value); }
        }

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<double> OnEnter = a => { };
        public event Action<double> OnChange = a => { };

        /// <summary>
        /// Row 0 is half the height of each of the four key rows, giving the display strip a 0.5 :
        /// 1 ratio.
        /// </summary>
        private void DefineRows()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// The last column has weight 2, so the clear and enter keys are twice as wide as a digit
        /// key.
        /// </summary>
        private void DefineColumns()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        }

        private void InitDisplayLabel()
        {
            _displayLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                BackgroundColor = ApplicationResourceDictionary.LightGray,
                TextColor = Color,
                Text = DisplayText,
                AutomationId = "Label_DisplayValue"
            };
        }

        private void InitNumbersButtons()
        {
            _number0 = new KeyboardNumbersButton("0", OnNumberClicked);
            _number1 = new KeyboardNumbersButton("1", OnNumberClicked);
            _number2 = new KeyboardNumbersButton("2", OnNumberClicked);
            _number3 = new KeyboardNumbersButton("3", OnNumberClicked);
            _number4 = new KeyboardNumbersButton("4", OnNumberClicked);
            _number5 = new KeyboardNumbersButton("5", OnNumberClicked);
            _number6 = new KeyboardNumbersButton("6", OnNumberClicked);
            _number7 = new KeyboardNumbersButton("7", OnNumberClicked);
            _number8 = new KeyboardNumbersButton("8", OnNumberClicked);
            _number9 = new KeyboardNumbersButton("9", OnNumberClicked);
            _number00 = new KeyboardNumbersButton("00", OnNumberClicked);
        }

        private void InitOtherButtons()
        {
            _comma = new KeyboardNumbersButton(",", OnCommaClicked);
            _enter = new KeyboardNumbersButton(AppResources.Enter, OnEnterClicked)
            {
                Style = (Style) Application.Current.Resources["darkBlueButtonStyle"],
                FontSize = ApplicationResourceDictionary.LargeFontSize,
                FontAttributes = FontAttributes.Bold,
            };
            // Clear is an MR.Gestures button so it can report long presses: a tap removes one
            // character, a long press empties the value.
            _clear = new Button
            {
                Text = "",
                Image = "ClearSymbol.png",
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right,
                    1),
                BackgroundColor = Color
            };
            _clear.LongPressing += OnClearLongPressing;
            _clear.Clicked += OnClearClicked;
        }

        private void SetElements()
        {
            // Children are placed by (column, row): the display across all four columns of row 0,
            // digits 1-9 in a 3x3 block, 0, 00 and comma in row 4, and clear at column 3, row 1.
            Children.Add(_displayLabel, 0, 0);
            Grid.SetColumnSpan(_displayLabel, 4);
            Children.Add(_number1, 0, 1);
            Children.Add(_number2, 1, 1);
            Children.Add(_number3, 2, 1);
            Children.Add(_number4, 0, 2);
            Children.Add(_number5, 1, 2);
            Children.Add(_number6, 2, 2);
            Children.Add(_number7, 0, 3);
            Children.Add(_number8, 1, 3);
            Children.Add(_number9, 2, 3);
            Children.Add(_number0, 0, 4);
            Children.Add(_number00, 1, 4);
            Children.Add(_comma, 2, 4);
            Children.Add(_clear, 3, 1);
            Children.Add(_enter, 3, 2);

            // Enter spans rows 2 to 4 of the right column, filling the space under clear.
            Grid.SetRowSpan(_enter, 3);
        }

        /// <summary>
        /// Appends the pressed key's text, so "00" adds two zeros at once; senders that are not
        /// Xamarin.Forms buttons are ignored. Setting DisplayText also runs the DisplayText branch
        /// of OnPropertyChanged, which resyncs _valueStr and the comma flag from the new text.
        /// </summary>
        private void OnNumberClicked(object sender, EventArgs e)
        {
            var b = sender as Xamarin.Forms.Button;
            if (b == null) return;
            _valueStr += b.Text;
            DisplayText = _valueStr;
            _displayLabel.Text = DisplayText;
            // An empty string maps to 0 instead of being parsed.
            OnChange(_valueStr == string.Empty ? 0 : _valueStr.ConvertToDouble());
        }

        /// <summary>
        /// Backspace: drops the last character, and if that was the decimal point a comma may be
        /// typed again. Example: "12." becomes "12" and _commaIsUsed turns false. With nothing
        /// typed the value stays as it is and the current value is still reported.
        /// </summary>
        private void OnClearClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_valueStr))
            {
                if(_valueStr.Substring(_valueStr.Length - 1, 1) == ".") _commaIsUsed = false;
                _valueStr = _valueStr.Remove(_valueStr.Length - 1);
            }
            DisplayText = _valueStr;
            OnChange(_valueStr == string.Empty ? 0 : _valueStr.ConvertToDouble());
        }

        /// <summary>
        /// A long press wipes the whole value and the decimal flag and reports 0.
        /// </summary>
        private void OnClearLongPressing(object sender, MR.Gestures.LongPressEventArgs e)
        {
            _valueStr = string.Empty;
            _commaIsUsed = false;
            DisplayText = _valueStr;
            OnChange(0);
        }

        /// <summary>
        /// Adds '.' at most once per value and writes only the label; DisplayText and OnChange are
        /// not touched, so listeners see the point only once the next digit is pressed.
        /// </summary>
        private void OnCommaClicked(object sender, EventArgs e)
        {
            if (_commaIsUsed) return;
            _commaIsUsed = true;
            _valueStr += ".";
            _displayLabel.Text = _valueStr;
        }

        /// <summary>
        /// Reports the current value as a number, 0 when nothing is typed; the typed value is kept.
        /// </summary>
        private void OnEnterClicked(object sender, EventArgs e)
        {
            OnEnter(_valueStr == string.Empty ? 0 : _valueStr.ConvertToDouble());
        }

        /// <summary>
        /// Reacts only to the pad's three bindable properties; every other property change,
        /// including those made in the constructor before the children exist, passes through
        /// unhandled.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ColorProperty.PropertyName)
            {
                _displayLabel.TextColor = Color;
                _number0.BackgroundColor = Color;
                _number1.BackgroundColor = Color;
                _number2.BackgroundColor = Color;
                _number3.BackgroundColor = Color;
                _number4.BackgroundColor = Color;
                _number5.BackgroundColor = Color;
                _number6.BackgroundColor = Color;
                _number7.BackgroundColor = Color;
                _number8.BackgroundColor = Color;
                _number9.BackgroundColor = Color;
                _number00.BackgroundColor = Color;
                _comma.BackgroundColor = Color;
                _clear.BackgroundColor = Color;
                _enter.BackgroundColor = Color;
            }

            // Outside writes to DisplayText land here: the label, typed string and decimal flag
            // are rebuilt from the new text (for example "3.5" sets _commaIsUsed true), and the
            // parsed value is raised through OnChange.
            if (propertyName == DisplayTextProperty.PropertyName)
            {
                _displayLabel.Text = DisplayText;
                _valueStr = DisplayText;
                _commaIsUsed = DisplayText != null && DisplayText.Contains(".");
                OnChange(DisplayText == string.Empty ? 0 : DisplayText.ConvertToDouble());
            }

            if (propertyName == EnableEnterProperty.PropertyName)
            {
                _enter.IsEnabled = EnableEnter;
            }
        }

        /// <summary>
        /// Copies DisplayText to the label again after a new binding context, since the label was
        /// given only the text present at construction.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _displayLabel.Text = DisplayText;
        }

        /// <summary>
        /// Change callback for DisplayText; it writes the new value back into the same property,
        /// which already holds that value.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, string oldvalue, string newvalue)
        {
            var ctrl = bindable as KeyboardNumbersPad;
            if (ctrl == null) return;
            ctrl.DisplayText = newvalue;
        }
    }
}
