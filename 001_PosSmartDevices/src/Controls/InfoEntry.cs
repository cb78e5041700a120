/*
 * Builds a form row that shows two stacked caption labels beside a framed text entry, and keeps
 * those child views in step with its bindable properties. The constructor sets default column
 * widths, builds the grid rows and columns, creates the labels and then the entry (a virtual step
 * that subclasses replace), and places them according to text direction. Property changes reach
 * the child views only through the OnPropertyChanged override, not through bindings, so each
 * property needs a branch there to have a visible effect. Typed text is copied into Value only
 * when the entry loses focus or is completed. When ValidateResult is true, each text change
 * recolours the border and captions.
 */
using PosSmartDevices.Common;
using PosSmartDevices.Utilities;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls
{
    public class InfoEntry : Grid
    {
        #region Consts
        /// <summary>
        /// Top caption in left-to-right layouts; in right-to-left layouts SetElements puts it in
        /// the lower row instead.
        /// </summary>
        private Label _Label1;
        private Label _Label2;
        /// <summary>
        /// Protected so a subclass can substitute its own Entry type in InitValueLabel; that
        /// override must also assign _frame and hook the events.
        /// </summary>
        protected Entry _value;
        /// <summary>
        /// Wraps _value and carries BorderColor; the grid holds this frame, not _value directly.
        /// </summary>
        protected Frame _frame;
        #endregion

        #region Properties
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Color ValueColor
        {
            get { return (Color)GetValue(ValueColorProperty); }
            set { SetValue(ValueColorProperty, value); }
        }

        public string Text1
        {
            get { return (string)GetValue(Text1Property); }
            set { SetValue(Text1Property, value); }
        }

        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        /// <summary>
        /// Committed text of the entry. Keystrokes do not write it; OnEntryCompleted updates it,
        /// and setting it from code rewrites the entry text through OnPropertyChanged.
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double EntryWidth
        {
            get { return (double)GetValue(EntryWidthProperty); }
            set { SetValue(EntryWidthProperty, value); }
        }

        /// <summary>
        /// Star weight of the caption column, paired with EntryWidth for the value column.
        /// </summary>
        public double LableWidth
        {
            get { return (double)GetValue(LableWidthProperty); }
            set { SetValue(LableWidthProperty, value); }
        }

        /// <summary>
        /// When false, the text-changed handlers return at once and the colours are left as they
        /// are.
        /// </summary>
        public bool ValidateResult
        {
            get { return (bool)GetValue(ValidateResultProperty); }
            set { SetValue(ValidateResultProperty, value); }
        }
        #endregion

        #region Properties definition
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create<InfoEntry, Color>(
                p => p.TextColor, Color.Black, BindingMode.OneWay);

        public static readonly BindableProperty BorderColorProperty =
           BindableProperty.Create<InfoEntry, Color>(
               p => p.BorderColor, Color.Black, BindingMode.OneWay);

        public static readonly BindableProperty ValueColorProperty =
         BindableProperty.Create<InfoEntry, Color>(
             p => p.ValueColor, Color.Black, BindingMode.OneWay);

        public static readonly BindableProperty Text1Property =
            BindableProperty.Create<InfoEntry, string>(
                p => p.Text1, string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty Text2Property =
            BindableProperty.Create<InfoEntry, string>(
                p => p.Text2, string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty ValueProperty =
         BindableProperty.Create<InfoEntry, string>(
             p => p.Value, string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty EntryWidthProperty =
      BindableProperty.Create<InfoEntry, double>(
          p => p.EntryWidth, 0, BindingMode.OneWay);

        public static readonly BindableProperty LableWidthProperty =
       BindableProperty.Create<InfoEntry, double>(
           p => p.LableWidth, 0, BindingMode.OneWay);

        public static readonly BindableProperty ValidateResultProperty =
         BindableProperty.Create<InfoEntry, bool>(
             p => p.ValidateResult, false, BindingMode.OneWay);
        #endregion

        public InfoEntry()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            RowSpacing = 0;
            // Both widths must be set before DefineColumns reads them; with 2 and 1 the caption
            // column gets 2/(2+1), two thirds of the width. Setting them here already runs
            // OnPropertyChanged, before any column exists.
            EntryWidth = 1;
            LableWidth = 2;
            ValidateResult = false;
            DefineRows();
            DefineColumns();
            // Both init steps must run before SetElements, which adds the views they create to the
            // grid.
            InitTextLabels();
            InitValueLabel();
            SetElements();
        }

        /// <summary>
        /// Two equal star rows, one per caption; the value frame later spans both.
        /// </summary>
        private void DefineRows()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        private void DefineColumns()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(LableWidth, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(EntryWidth, GridUnitType.Star) });
        }

        private void InitTextLabels()
        {
            // Both captions align to the end edge; the top caption is anchored to the bottom of
            // its row and the lower one to the top, so the two lines meet at the row boundary.
            TextAlignment txtAlign = TextAlignment.End;

            // Colour and text are copied once here while they still hold their defaults; later
            // values arrive through OnPropertyChanged.
            _Label1 = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = txtAlign,
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                TextColor = TextColor,
                Text = Text1
            };

            _Label2 = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = txtAlign,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.Transparent,
                TextColor = TextColor,
                Text = Text2
            };
        }

        /// <summary>
        /// Font size is the medium resource on every platform except Android, which gets the small
        /// one. Unfocused and Completed both commit the text, so leaving the field without pressing
        /// return still updates Value.
        /// </summary>
        protected virtual void InitValueLabel()
        {
            _value = new Entry
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = ApplicationResourceDictionary.DefaultFont,
                FontSize = Device.RuntimePlatform != Device.Android ? ApplicationResourceDictionary.MediumFontSize : ApplicationResourceDictionary.SmallFontSize,
                BackgroundColor = Color.White,
                TextColor = ValueColor,
                Text = Value
            };

            _value.Unfocused += OnEntryCompleted;
            _value.Completed += OnEntryCompleted;
            _value.TextChanged += OnEntryTextChanged;

            // BorderColor starts from the property and later follows it through OnPropertyChanged.
            _frame = new Frame { BorderColor = BorderColor, Content = _value, Padding = new Thickness(0, 0, 0, 1), CornerRadius = 0 };
        }

        /// <summary>
        /// Empty text turns BorderColor and TextColor red; any other text makes the border
        /// transparent and the captions black. Assigning these properties runs OnPropertyChanged,
        /// which pushes them onto _frame and the labels. ValueColor is left unchanged.
        /// </summary>
        protected void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!ValidateResult)
                return;

            var entry = sender as Entry;
            // A null Text is skipped rather than treated as empty.
            if (entry == null || entry.Text == null)
                return;

            if (entry.Text == string.Empty)
            {
                BorderColor = Color.Red;
                TextColor = Color.Red;
            }
            else
            {
                BorderColor = Color.Transparent;
                TextColor = Color.Black;
            }
        }

        /// <summary>
        /// Children.Add takes column then row: the captions go in column 0, stacked with Text2 on
        /// top in right-to-left layouts and Text1 on top otherwise, and the frame goes in column 1
        /// spanning both rows.
        /// </summary>
        private void SetElements()
        {
            if (Configuration.IsRtl())
            {
                Children.Add(_Label2, 0, 0);
                Children.Add(_Label1, 0, 1);

                Children.Add(_frame, 1, 0);
                SetRowSpan(_frame, 2);
            }
            else
            {
                Children.Add(_Label1, 0, 0);
                Children.Add(_Label2, 0, 1);

                Children.Add(_frame, 1, 0);
                SetRowSpan(_frame, 2);
            }
        }

        /// <summary>
        /// Copies the entry text into Value. The explicit OnPropertyChanged call rewrites the entry
        /// text from Value even when SetValue raised no change because the text was already equal;
        /// a subclass that normalises the text relies on this write-back.
        /// </summary>
        protected virtual void OnEntryCompleted(object sender, EventArgs e)
        {
            var entry = sender as Entry;
            if (entry == null)
                return;

            Value = entry.Text;
            OnPropertyChanged(ValueProperty.PropertyName);
        }

        /// <summary>
        /// Routes each bindable property change to the child view that shows it; the base call
        /// keeps the PropertyChanged event raised for bindings.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextColorProperty.PropertyName)
            {
                _Label1.TextColor = TextColor;
                _Label2.TextColor = TextColor;
            }

            if (propertyName == BorderColorProperty.PropertyName)
            {
                _frame.BorderColor = BorderColor;
            }

            if (propertyName == ValueColorProperty.PropertyName)
            {
                _value.TextColor = ValueColor;
            }

            if (propertyName == Text1Property.PropertyName)
            {
                _Label1.Text = Text1;
            }

            if (propertyName == Text2Property.PropertyName)
            {
                _Label2.Text = Text2;
            }

            if (propertyName == ValueProperty.PropertyName)
            {
                _value.Text = Value;
            }

            if (propertyName == ValidateResultProperty.PropertyName)
            {
                ValidateResult = ValidateResult;
            }

            if (propertyName == LableWidthProperty.PropertyName)
            {
                LableWidth = LableWidth;

                // Guarded because this branch runs during construction, before DefineColumns has
                // created the columns.
                if (ColumnDefinitions.Count > 0)
                    ColumnDefinitions[0].Width = new GridLength(LableWidth, GridUnitType.Star);
            }

            if (propertyName == EntryWidthProperty.PropertyName)
            {
                EntryWidth = EntryWidth;

                // Index 1 needs two columns, which exist only after DefineColumns.
                if (ColumnDefinitions.Count > 1)
                    ColumnDefinitions[1].Width = new GridLength(EntryWidth, GridUnitType.Star);
            }
        }
    }
}
