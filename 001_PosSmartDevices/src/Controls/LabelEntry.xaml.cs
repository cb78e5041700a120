/*
 * Pairs a label and an entry created by InitializeComponent and exposes their settings as bindable
 * properties. OnPropertyChanged copies each property onto the matching child only when it changes,
 * so a property left at its default never reaches the child, which keeps its own setting. Text
 * flows both ways: EntryText is pushed into the entry, and OnEntryTextChanged writes typed text
 * back into EntryText. The EntryCompleted property swaps a handler on the entry's Completed event.
 */
using System;
using PosSmartDevices.Extenstions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PosSmartDevices.Controls
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class LabelEntry : StackLayout
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create<LabelEntry, string>(w => w.LabelText, null, BindingMode.OneWay);

        public static readonly BindableProperty EntryPlaceholderProperty =
            BindableProperty.Create<LabelEntry, string>(w => w.EntryPlaceholder, null, BindingMode.OneWay);

        /// <summary>
        /// Text typed in the entry is written back here through OnEntryTextChanged, and the TwoWay
        /// mode passes it on to the bound source.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty =
            BindableProperty.Create<LabelEntry, string>(w => w.EntryText, null, BindingMode.TwoWay);

        public static readonly BindableProperty EntryKeyboardProperty =
            BindableProperty.Create<LabelEntry, Keyboard>(w => w.EntryKeyboard, null, BindingMode.OneWay);

        public static readonly BindableProperty EntryFontSizeProperty =
            BindableProperty.Create<LabelEntry, double>(w => w.EntryFontSize, 0, BindingMode.OneWay);

        public static readonly BindableProperty EntryFontColorProperty =
            BindableProperty.Create<LabelEntry, Color>(w => w.EntryFontColor, default(Color), BindingMode.OneWay);

        /// <summary>
        /// Besides OnPropertyChanged enabling or disabling the entry, its change callback also sets
        /// IsEnabled on the whole control.
        /// </summary>
        public static readonly BindableProperty EntryIsEnableProperty =
            BindableProperty.Create<LabelEntry, bool>(w => w.EntryIsEnable, true, BindingMode.Default, propertyChanged: OnIsEnablePropertyChanged);

        public static readonly BindableProperty EntryBackgroundColorProperty =
            BindableProperty.Create<LabelEntry, Color>(w => w.EntryBackgroundColor, default(Color), BindingMode.OneWay);

        public static readonly BindableProperty LabelFontSizeProperty =
            BindableProperty.Create<LabelEntry, double>(w => w.LabelFontSize, 0, BindingMode.OneWay);

        /// <summary>
        /// Holds a handler rather than being an event, so a delegate can be supplied by binding or
        /// assignment and then attached to entry.Completed.
        /// </summary>
        public static readonly BindableProperty EntryCompletedProperty =
            BindableProperty.Create<LabelEntry, EventHandler>(w => w.EntryCompleted, null, BindingMode.OneWay);


        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string EntryPlaceholder
        {
            get { return (string)GetValue(EntryPlaceholderProperty); }
            set { SetValue(EntryPlaceholderProperty, value); }
        }

        public string EntryText
        {
            get { return (string)GetValue(EntryTextProperty); }
            set { SetValue(EntryTextProperty, value); }
        }

        public Keyboard EntryKeyboard
        {
            get { return (Keyboard)GetValue(EntryKeyboardProperty); }
            set { SetValue(EntryKeyboardProperty, value); }
        }

        public double EntryFontSize
        {
            get { return (double)GetValue(EntryFontSizeProperty); }
            set { SetValue(EntryFontSizeProperty, value); }
        }

        public Color EntryFontColor
        {
            get { return (Color)GetValue(EntryFontColorProperty); }
            set { SetValue(EntryFontColorProperty, value); }
        }

        public bool EntryIsEnable
        {
            get { return (bool)GetValue(EntryIsEnableProperty); }
            set { SetValue(EntryIsEnableProperty, value); }
        }

        public Color EntryBackgroundColor
        {
            get { return (Color)GetValue(EntryBackgroundColorProperty); }
            set { SetValue(EntryBackgroundColorProperty, value); }
        }

        public double LabelFontSize
        {
            get { return (double)GetValue(LabelFontSizeProperty); }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        public EventHandler EntryCompleted
        {
            get { return (EventHandler)GetValue(EntryCompletedProperty); }
            set { SetValue(EntryCompletedProperty, value);  }
        }

        /// <summary>
        /// On UWP and iOS with a numeric keyboard, text that fails IsNumeric is rolled back to the
        /// previous value and not passed on; typing "1a" after "1" restores "1". On other platforms
        /// and keyboards, each change is copied into EntryText.
        /// </summary>
        public void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if ((Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "iOS") && EntryKeyboard == Keyboard.Numeric)
            {
                if(e != null && e.NewTextValue != null && !e.NewTextValue.IsNumeric())
                {
                    entry.Text = e.OldTextValue;
                    return;
                }
            }

            // Writing EntryText runs the EntryText branch of OnPropertyChanged, which sets
            // entry.Text to the value it already shows.
            EntryText = e.NewTextValue;
        }

        /// <summary>
        /// Remembers the delegate last attached to entry.Completed, so that same instance can be
        /// detached when EntryCompleted changes.
        /// </summary>
        private EventHandler attachedEntryCompleted;

        /// <summary>
        /// Each branch mirrors one bindable property onto label or entry; the property names are
        /// distinct, so any one change matches a single branch.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == LabelTextProperty.PropertyName)
            {
                label.Text = LabelText;
            }
            if (propertyName == EntryPlaceholderProperty.PropertyName)
            {
                entry.Placeholder = EntryPlaceholder;
            }
            if (propertyName == EntryTextProperty.PropertyName)
            {
                entry.Text = EntryText;
            }
            if (propertyName == EntryFontSizeProperty.PropertyName)
            {
                entry.FontSize = EntryFontSize;
            }
            if (propertyName == EntryFontColorProperty.PropertyName)
            {
                entry.TextColor = EntryFontColor;
            }
            if (propertyName == EntryIsEnableProperty.PropertyName)
            {
                entry.IsEnabled = EntryIsEnable;
            }
            if (propertyName == EntryKeyboardProperty.PropertyName)
            {
                entry.Keyboard = EntryKeyboard;
            }
            if (propertyName == EntryBackgroundColorProperty.PropertyName)
            {
                entry.BackgroundColor = EntryBackgroundColor;
            }
            if (propertyName == LabelFontSizeProperty.PropertyName)
            {
                label.FontSize = LabelFontSize;
            }
            if (propertyName == EntryCompletedProperty.PropertyName)
            {
                // Each time this property is set, the previous handler is removed and the current
                // one, if any, is added.
                entry.Completed -= attachedEntryCompleted;
                attachedEntryCompleted = EntryCompleted;
                entry.Completed += attachedEntryCompleted;
            }
        }

        /// <summary>
        /// InitializeComponent creates label and entry; OnPropertyChanged dereferences them, so
        /// none of these bindable properties may change before it runs.
        /// </summary>
        public LabelEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Change callback for EntryIsEnable; it enables or disables the whole control, not just
        /// the entry.
        /// </summary>
        static void OnIsEnablePropertyChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var ctrl = bindable as LabelEntry;
            if (ctrl == null) return;
            ctrl.IsEnabled = newvalue;
        }
    }
}
