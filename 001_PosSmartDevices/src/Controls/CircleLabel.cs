/*
 * Draws a circle with centred text by stacking a CircleView and a Label in the single cell of a
 * one-row, one-column grid. Text, colour, radius and font size are bindable properties. The
 * constructor builds both children from the values the properties hold at that point, which are
 * their defaults. It also routes taps on the circle to the OnTapped event. Later changes reach the
 * children through OnPropertyChanged, which copies each changed value onto the label or the
 * circle.
 */
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    public class CircleLabel : Grid
    {
        private Label _label;

        private CircleView _circle;

        public string Text
        {
            get { return (string)GetValue(CircleTextProperty); }
            set { SetValue(CircleTextProperty, value); }
        }

        public Color Color
        {
            get { return (Color)GetValue(CircleColorProperty); }
            set { SetValue(CircleColorProperty, value); }
        }

        public int Radius
        {
            get { return (int)GetValue(CircleRadiusProperty); }
            set { SetValue(CircleRadiusProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(CircleFontSizeProperty); }
            set { SetValue(CircleFontSizeProperty, value); }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it never hits a null delegate, even with no
        /// subscribers.
        /// </summary>
        public event Action<object, EventArgs> OnTapped = (b, c) => { };

        public CircleLabel()
        {
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.End;
            Margin = new Thickness(0, 0, 0, 17);
            IsVisible = IsVisible;
            Padding = 0;
            var strokeColor = Utilities.ApplicationResourceDictionary.GrayBorder;
            var strokeColorDevice = Utilities.ApplicationResourceDictionary.DarkBlue;
            // Built before any bindings apply, so Text and FontSize hold their defaults here
            // (empty string and ListItemFontSize); later values arrive through OnPropertyChanged.
            _label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Utilities.ApplicationResourceDictionary.CircleLableTextColor,
                FontSize = FontSize,
                Text = Text,
                Margin = 0
            };
            // Takes the grid's own size requests plus the default radius of 15 and colour
            // CircleLableColor; OnPropertyChanged keeps these in sync afterwards.
            _circle = new CircleView
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = WidthRequest,
                HeightRequest = HeightRequest,
                Radius = Radius,
                Color = Color,
                Margin = 0
            };
            // Only the circle carries the gesture, so taps land on it, not on the grid's empty
            // space.
            TapGestureRecognizer tap = new TapGestureRecognizer()
            {
                Command = new Command(OnCircleLabelTap)
            };
            _circle.GestureRecognizers.Add(tap);
            // On iOS the circle also gets a gray outline and a dark blue background; other
            // platforms keep the defaults.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                _circle.OutlineColor = strokeColor;
                _circle.BackgroundColor = strokeColorDevice;
            }
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // On UWP and iOS the column takes the full width; elsewhere it is sized to the
            // circle's requested width.
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.iOS)
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            else
                ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            // Both children share cell (0,0). The label is added second, so it is drawn over the
            // circle.
            Children.Add(_circle, 0, 0);
            Children.Add(_label, 0, 0);
        }

        /// <summary>
        /// Passes the command parameter on as the sender and null as the EventArgs, so handlers
        /// must not read the args.
        /// </summary>
        private void OnCircleLabelTap(object obj)
        {
            OnTapped(obj, null);
        }


        /// <summary>
        /// Property names come from the selectors given to BindableProperty.Create. For example,
        /// CircleWidthRequestProperty is named "WidthRequest", so setting the grid's own
        /// WidthRequest also matches here and is copied to the circle.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == CircleTextProperty.PropertyName)
                _label.Text = Text;
            if (propertyName == CircleFontSizeProperty.PropertyName)
                _label.FontSize = FontSize;
            if (propertyName == CircleVisibleProperty.PropertyName)
                IsVisible = IsVisible;
            if (propertyName == CircleColorProperty.PropertyName)
                _circle.Color = Color;
            if (propertyName == CircleWidthRequestProperty.PropertyName)
                _circle.WidthRequest = WidthRequest;
            if (propertyName == CircleHeightRequestProperty.PropertyName)
                _circle.HeightRequest = HeightRequest;
            if (propertyName == CircleRadiusProperty.PropertyName)
                _circle.Radius = Radius;
        }

        public static readonly BindableProperty CircleVisibleProperty =
            BindableProperty.Create<CircleLabel, bool>(
                p => p.IsVisible, true,
                BindingMode.Default,
                propertyChanged: OnVisibilityChanged
                );

        /// <summary>
        /// Defaults to an empty string. Changes also run OnTextChanged before reaching
        /// OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty CircleTextProperty =
            BindableProperty.Create<CircleLabel, string>(
                p => p.Text,
                string.Empty,
                BindingMode.Default,
                propertyChanged: OnTextChanged
                );

        public static readonly BindableProperty CircleColorProperty =
            BindableProperty.Create<CircleLabel, Color>(
                p => p.Color,
                Utilities.ApplicationResourceDictionary.CircleLableColor,
                BindingMode.OneWay
                );

        public static readonly BindableProperty CircleFontSizeProperty =
            BindableProperty.Create<CircleLabel, double>(
                p => p.FontSize,
                Utilities.ApplicationResourceDictionary.ListItemFontSize,
                BindingMode.OneWay
                );

        /// <summary>
        /// Default 40; its selector makes the name "WidthRequest", the same as the inherited
        /// property.
        /// </summary>
        public static readonly BindableProperty CircleWidthRequestProperty =
            BindableProperty.Create<CircleLabel, double>(
                p => p.WidthRequest, (double)40,
                BindingMode.OneWay
                );

        public static readonly BindableProperty CircleHeightRequestProperty =
            BindableProperty.Create<CircleLabel, double>(
                p => p.HeightRequest, (double)40,
                BindingMode.OneWay
                );

        /// <summary>
        /// Default 15 overrides CircleView's own default radius of 1.
        /// </summary>
        public static readonly BindableProperty CircleRadiusProperty =
            BindableProperty.Create<CircleLabel, int>(
                p => p.Radius, 15,
                BindingMode.OneWay
                );



        /// <summary>
        /// Ignores bindables that are not a CircleLabel. Otherwise it writes the new value back
        /// through the Text setter.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, string oldvalue, string newvalue)
        {
            var ctrl = bindable as CircleLabel;
            if (ctrl == null)
            {
                return;
            }
            ctrl.Text = newvalue;
        }

        private static void OnVisibilityChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var ctrl = bindable as CircleLabel;
            if (ctrl == null)
            {
                return;
            }

            ctrl.IsVisible = newvalue;
        }
    }
}
