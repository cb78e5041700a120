/*
 * Wraps three labels, a numeric copies entry and a two-option No/Yes segment control in one
 * reusable view, with each part driven by bindable properties. Property changes reach the child
 * views through the OnPropertyChanged override, which copies each new value onto its matching
 * label, entry or segment. User input flows back the other way: the entry handler validates typed
 * text before storing it in EntryText, and the segment's selection handler writes the chosen index
 * into SelectedSegmentControl. The segment is built in code after InitializeComponent, so the
 * XAML-defined children must exist first.
 */
using System;
using System.Collections.Generic;
using PosSmartDevices.Controls.CustomControls;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelSegmentControl
    {
        public static readonly BindableProperty Label1TextProperty = BindableProperty.Create(propertyName: nameof(Label1Text),
            returnType: typeof(string),
            declaringType: typeof(LabelSegmentControl));

        public string Label1Text
        {
            get => (string)GetValue(Label1TextProperty);
            set => SetValue(Label1TextProperty, value);
        }

        public static readonly BindableProperty Label2TextProperty = BindableProperty.Create(propertyName: nameof(Label2Text),
            returnType: typeof(string),
            declaringType: typeof(LabelSegmentControl));

        public string Label2Text
        {
            get => (string)GetValue(Label2TextProperty);
            set => SetValue(Label2TextProperty, value);
        }

        public static readonly BindableProperty Label3TextProperty = BindableProperty.Create(propertyName: nameof(Label3Text),
            returnType: typeof(string),
            declaringType: typeof(LabelSegmentControl));

        public string Label3Text
        {
            get => (string)GetValue(Label3TextProperty);
            set => SetValue(Label3TextProperty, value);
        }

        public static readonly BindableProperty EntryKeyboardProperty = BindableProperty.Create(propertyName: nameof(EntryKeyboard),
            returnType: typeof(Keyboard),
            declaringType: typeof(LabelSegmentControl));

        public Keyboard EntryKeyboard
        {
            get => (Keyboard)GetValue(EntryKeyboardProperty);
            set => SetValue(EntryKeyboardProperty, value);
        }

        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(propertyName: nameof(EntryText),
            returnType: typeof(string),
            declaringType: typeof(LabelSegmentControl));

        public string EntryText
        {
            get => (string)GetValue(EntryTextProperty);
            set => SetValue(EntryTextProperty, value);
        }

        /// <summary>
        /// Holds the segment index; with the ItemsSource order below, 0 is the No item and 1 is the
        /// Yes item.
        /// </summary>
        public static readonly BindableProperty SelectedSegmentControlProperty = BindableProperty.Create<LabelSegmentControl, int>(getter: w => w.SelectedSegmentControl,
            defaultValue: default(int),
            defaultBindingMode: BindingMode.Default,
            propertyChanged: OnSelectedSegmentPropertyChanged);

        public int SelectedSegmentControl
        {
            get => (int)GetValue(SelectedSegmentControlProperty);
            set => SetValue(SelectedSegmentControlProperty, value);
        }

        /// <summary>
        /// Shares OnIsVisiblePropertyChanged with IsEntryVisibleProperty, so a change to either
        /// flag reapplies both visibility states.
        /// </summary>
        public static readonly BindableProperty IsSegmentControlVisibleProperty = BindableProperty.Create<LabelSegmentControl, bool>(getter: w => w.IsSegmentControlVisible,
            defaultValue: true,
            defaultBindingMode: BindingMode.Default,
            propertyChanged: OnIsVisiblePropertyChanged);

        public bool IsSegmentControlVisible
        {
            get => (bool)GetValue(IsSegmentControlVisibleProperty);
            set => SetValue(IsSegmentControlVisibleProperty, value);
        }

        public static readonly BindableProperty IsEntryVisibleProperty = BindableProperty.Create<LabelSegmentControl, bool>(getter: w => w.IsEntryVisible,
            defaultValue: true,
            defaultBindingMode: BindingMode.Default,
            propertyChanged: OnIsVisiblePropertyChanged);

        public bool IsEntryVisible
        {
            get => (bool)GetValue(IsEntryVisibleProperty);
            set => SetValue(IsEntryVisibleProperty, value);
        }


        /// <summary>
        /// Created in code rather than XAML, so it is null until InitializeSegmentControl runs in
        /// the constructor.
        /// </summary>
        private CustomSfSegmentControl _segment;
        public LabelSegmentControl()
        {
            InitializeComponent();
            InitializeSegmentControl();
        }

        private void InitializeSegmentControl()
        {
            // IsEnabled here only copies the current value; the binding set just below keeps it in
            // step afterwards.
            _segment = new CustomSfSegmentControl
            {
                Margin = 5,
                VisibleSegmentsCount = 2,
                DisplayMode = Syncfusion.XForms.Buttons.SegmentDisplayMode.Text,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = IsEnabled,
                ItemsSource = new List<string> { AppResources.No, AppResources.Yes }
            };
            // Binds the segment's enabled state to this control's IsEnabled, so disabling the
            // whole view also disables the segment.
            _segment.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            // Routes user taps back into SelectedSegmentControl, which in turn sets SelectedIndex
            // through OnPropertyChanged.
            _segment.SelectionChanged += OnSelectedSegmentChanged;
            // Places the segment in column 1, row 0 of the grid.
            Children.Add(_segment, 1, 0);
        }

        /// <summary>
        /// Acts as the single dispatch point from bindable property names to child views; each
        /// branch matches one property and copies its current value onto the matching view.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == Label1TextProperty.PropertyName)
            {
                printerNameLabel1.Text = Label1Text;
            }

            if (propertyName == Label2TextProperty.PropertyName)
            {
                printerNameLabel2.Text = Label2Text;
            }

            if (propertyName == Label3TextProperty.PropertyName)
            {
                printerNameLabel3.Text = Label3Text;
            }

            if (propertyName == EntryTextProperty.PropertyName)
            {
                // Clamps the shown copy count to the range 1 to 10: "5" is shown as "5", while "0"
                // or "12" is shown as "1". Only the entry's text is reset; EntryText keeps the
                // value it was given.
                if (EntryText.IsNumeric() &&
                    !string.IsNullOrEmpty(EntryText) && Convert.ToInt32(EntryText) >= 1 && Convert.ToInt32(EntryText) <= 10)
                    copiesNumberEntry.Text = EntryText;
                else
                    copiesNumberEntry.Text = "1";
            }

            if (propertyName == SelectedSegmentControlProperty.PropertyName)
            {
                _segment.SelectedIndex = SelectedSegmentControl;
            }

            if (propertyName == IsEntryVisibleProperty.PropertyName)
            {
                copiesNumberEntryLayout.IsVisible = IsEntryVisible;
                copiesNumberEntry.IsVisible = IsEntryVisible;
            }

            if (propertyName == IsSegmentControlVisibleProperty.PropertyName)
            {
                _segment.IsVisible = IsSegmentControlVisible;
            }

            if (propertyName == EntryKeyboardProperty.PropertyName)
            {
                copiesNumberEntry.Keyboard = EntryKeyboard;
            }
        }
        /// <summary>
        /// Reads both flags from the control rather than using newValue, because the same callback
        /// serves two properties and newValue alone does not say which one changed.
        /// </summary>
        private static void OnIsVisiblePropertyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var control = bindable as LabelSegmentControl;
            if (control == null)
                return;
            control._segment.IsVisible = control.IsSegmentControlVisible;
            control.copiesNumberEntryLayout.IsVisible = control.IsEntryVisible;
            control.copiesNumberEntry.IsVisible = control.IsEntryVisible;
        }

        /// <summary>
        /// Writes the incoming value back into the same property that has just changed.
        /// </summary>
        private static void OnSelectedSegmentPropertyChanged(BindableObject bindable, int oldValue, int newValue)
        {
            var control = bindable as LabelSegmentControl;
            if (control == null)
                return;
            control.SelectedSegmentControl = newValue;
        }

        /// <summary>
        /// Handles text changes in the copies entry. Non-numeric input is undone by restoring the
        /// previous text. Numeric input from 1 to 10 is kept and pushed into EntryText. Any other
        /// numeric value, such as "15", is replaced by "1" in both the entry and EntryText.
        /// </summary>
        public void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!e.NewTextValue.IsNumeric())
            {
                copiesNumberEntry.Text = e.OldTextValue;
            }
            else
            {
                if (e.NewTextValue.IsNumeric() && !string.IsNullOrEmpty(e.NewTextValue)
                    && Convert.ToInt32(e.NewTextValue) >= 1 && Convert.ToInt32(e.NewTextValue) <= 10)
                {
                    copiesNumberEntry.Text = e.NewTextValue;
                    // Publishing to EntryText lets bound view models see the accepted count; the
                    // OnPropertyChanged branch then writes the same text back to the entry.
                    EntryText = e.NewTextValue;
                }
                else
                {
                    copiesNumberEntry.Text = "1";
                    EntryText = "1";
                }
            }
        }

        /// <summary>
        /// A null event argument is ignored; otherwise the selected index becomes
        /// SelectedSegmentControl, keeping the bindable value in step with what the user tapped.
        /// </summary>
        private void OnSelectedSegmentChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            if (e == null)
                return;
            SelectedSegmentControl = e.Index;
        }
    }
}
