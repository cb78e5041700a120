/*
 * Draws a two-segment toggle as a Grid with two equal star columns, each a tappable StackLayout
 * holding a label. A tap on an enabled control sets SelectedIndex to 0 or 1, and OnPropertyChanged
 * then recolors everything through ChangeState. The label texts follow FirstChoiceText and
 * SecondChoiceText. The grid's own background shows through its 1-unit padding as a frame, and the
 * selected segment shares that frame color while the other segment is white; SelectedIndex is
 * two-way, so a bound value can also drive the selection.
 */
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls
{
    internal class SwitchControl : Grid
    {
        #region Bindable Properties

        public static readonly BindableProperty FirstChoiceTextProperty = BindableProperty.Create<SwitchControl, string>(p => p.FirstChoiceText, string.Empty);
        public static readonly BindableProperty SecondChoiceTextProperty = BindableProperty.Create<SwitchControl, string>(p => p.SecondChoiceText, string.Empty);
        /// <summary>
        /// Expected values are 0 and 1; any other value leaves both segments white.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create<SwitchControl, int>(p => p.SelectedIndex, 0, BindingMode.TwoWay);

        #endregion

        #region Public Properties

        public string FirstChoiceText
        {
            get { return (string)GetValue(FirstChoiceTextProperty); }
            set { SetValue(FirstChoiceTextProperty, value); }
        }

        public string SecondChoiceText
        {
            get { return (string)GetValue(SecondChoiceTextProperty); }
            set { SetValue(SecondChoiceTextProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        #endregion

        #region Private Members

        private StackLayout _firstChoice;
        private StackLayout _secondChoice;
        private Label _firstChoiceTextLabel;
        private Label _secondChoiceTextLabel;

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: the segments must exist before InitColumns places them. InitMainLayout
        /// sets only properties that OnPropertyChanged ignores, so it can run before the labels
        /// exist.
        /// </summary>
        public SwitchControl()
        {
            InitMainLayout();
            InitFirstChoice();
            InitSecondChoice();
            InitColumns();
        }

        #endregion

        #region Init Methods

        private void InitMainLayout()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            WidthRequest = 200;
            HeightRequest = 50;
            BackgroundColor = GetSwitchColor();
            ColumnSpacing = 0;
            // With ColumnSpacing 0, this padding leaves a 1-unit edge of the grid background
            // around the segments as a border.
            Padding = 1;
        }

        private void InitColumns()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Children.Add(_firstChoice, 0, 0);
            Children.Add(_secondChoice, 1, 0);
        }

        private void InitFirstChoice()
        {
            _firstChoice = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetSwitchColor(0)
            };
            var firstTapRecognizer = new TapGestureRecognizer();
            firstTapRecognizer.Tapped += OnFirstChoiceTapped;
            _firstChoice.GestureRecognizers.Add(firstTapRecognizer);

            // Text is read at construction, when FirstChoiceText still holds its empty default;
            // later values arrive through OnPropertyChanged.
            _firstChoiceTextLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = GetSwitchTextColor(0),
                Text = FirstChoiceText,
                FontSize = 16
            };

            _firstChoice.Children.Add(_firstChoiceTextLabel);
        }

        private void InitSecondChoice()
        {
            _secondChoice = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = GetSwitchColor(1)
            };
            var secondTapRecognizer = new TapGestureRecognizer();
            secondTapRecognizer.Tapped += OnSecondChoiceTapped;
            _secondChoice.GestureRecognizers.Add(secondTapRecognizer);

            // Same layout as the first choice, but tied to index 1 and SecondChoiceText.
            _secondChoiceTextLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = GetSwitchTextColor(1),
                Text = SecondChoiceText,
                FontSize = 16
            };

            _secondChoice.Children.Add(_secondChoiceTextLabel);
        }

        #endregion

        #region Events Methods

        private void OnFirstChoiceTapped(object sender, EventArgs e)
        {
            // Taps are ignored while disabled, so SelectedIndex can then change only from code or
            // a binding.
            if (!IsEnabled)
                return;
            SelectedIndex = 0;
        }

        private void OnSecondChoiceTapped(object sender, EventArgs e)
        {
            if (!IsEnabled)
                return;

            SelectedIndex = 1;
        }
        #endregion

        /// <summary>
        /// Recomputes all five colors from the current IsEnabled and SelectedIndex; it is called
        /// whenever either changes.
        /// </summary>
        private void ChangeState()
        {
            BackgroundColor = GetSwitchColor();
            _firstChoice.BackgroundColor = GetSwitchColor(0);
            _secondChoice.BackgroundColor = GetSwitchColor(1);
            _firstChoiceTextLabel.TextColor = GetSwitchTextColor(0);
            _secondChoiceTextLabel.TextColor = GetSwitchTextColor(1);
        }

        private Color GetSwitchColor(int choiceIndex = -1)
        {
            // The frame color is DarkBlue when enabled and DarkGray when disabled. A choiceIndex
            // of -1 asks for the grid background; for a segment, the selected one gets the frame
            // color and the other White. Example: enabled with SelectedIndex 1 gives a DarkBlue
            // grid, a White first segment and a DarkBlue second segment.
            Color defaultColor = IsEnabled ? ApplicationResourceDictionary.DarkBlue : Color.DarkGray;
            if (choiceIndex == -1)
                return defaultColor;

            return SelectedIndex == choiceIndex ? defaultColor : Color.White;
        }

        private Color GetSwitchTextColor(int choiceIndex)
        {
            var color = IsEnabled ? ApplicationResourceDictionary.DarkBlue : Color.DarkGray;
            // Text colors are the inverse of the segment: White on the selected segment and the
            // frame color on the other, so text stays readable in both states.
            return SelectedIndex == choiceIndex ? Color.White : color;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Names are matched as string literals and must equal the names registered for the
            // bindable properties; IsEnabled is the inherited VisualElement property, not a member
            // of this class.
            if (propertyName == "SelectedIndex")
            {
                ChangeState();
            }

            if (propertyName == "IsEnabled")
            {
                ChangeState();
            }

            if (propertyName == "FirstChoiceText")
            {
                _firstChoiceTextLabel.Text = FirstChoiceText;
            }

            if (propertyName == "SecondChoiceText")
            {
                _secondChoiceTextLabel.Text = SecondChoiceText;
            }
        }

    }
}
