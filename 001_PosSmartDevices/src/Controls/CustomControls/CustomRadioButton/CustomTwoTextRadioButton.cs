/*
 * Lays out a CustomRadioButton and two labels in a single grid row, and passes the grid's own
 * bindable properties on to those children. The constructor builds the children with the current
 * (default) values, sets fixed column widths and places the children by platform language code.
 * After that, the OnPropertyChanged override is the only path that copies Text1, Text2, Checked
 * and TextColor into the children, and it rebuilds the columns when WithTwoText changes. The
 * static property callbacks receive this grid as the bindable, so only OnWithTwoTextChanged gets
 * past its type check.
 */
using System;
using System.Runtime.CompilerServices;
using PosSmartDevices.Common;
using PosSmartDevices.Helper;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class CustomTwoTextRadioButton : Grid
    {
        private CustomRadioButton _customRadioButton;
        private Label _label2;
        private Label _label1;

        public static readonly BindableProperty Text1Property = BindableProperty.Create<CustomTwoTextRadioButton, string>(p => p.Text1, string.Empty, BindingMode.Default, null, OnText1Changed);
        public static readonly BindableProperty Text2Property = BindableProperty.Create<CustomTwoTextRadioButton, string>(p => p.Text2, string.Empty, BindingMode.Default, null, OnText2Changed);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<CustomTwoTextRadioButton, Color>(p => p.TextColor, Color.Black, BindingMode.Default, null, OnTextColorChanged);
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create<CustomTwoTextRadioButton, bool>(p => p.Checked, false, BindingMode.Default, null, OnRadioButtonCheckedChanged);
        public static readonly BindableProperty WithTwoTextProperty = BindableProperty.Create<CustomTwoTextRadioButton, bool>(p => p.WithTwoText, false, BindingMode.Default, null, OnWithTwoTextChanged);

        /// <summary>
        /// A public delegate field, invoked by the Checked setter on every assignment, even an
        /// unchanged one.
        /// </summary>
        public EventHandler<EventArgs<bool>> EventCheckedChanged;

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
        public bool WithTwoText
        {
            get { return (bool)GetValue(WithTwoTextProperty); }
            set { SetValue(WithTwoTextProperty, value); }
        }
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set
            {
                SetValue(CheckedProperty, value);
                this.EventCheckedChanged?.Invoke(this, value);
            }
        }

        public int Id { get; set; }
        public CustomTwoTextRadioButton()
        {
            this.VerticalOptions = LayoutOptions.FillAndExpand;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Text1 still holds its default empty string here; the real text arrives later through
            // OnPropertyChanged. Only "en" aligns to Start, and every other language code aligns
            // to End.
            this._label1 = new Label
            {
                TextColor = Color.Black,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalTextAlignment = Configuration.PlatformCultureLangCode == "en" ? TextAlignment.Start : TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation, Margin = new Thickness(5, 0, 0, 0),
                Text = this.Text1
            };
            this._label2 = new Label
            {
                TextColor = Color.Black,
                FontSize = ApplicationResourceDictionary.MediumFontSize,
                HorizontalTextAlignment = Configuration.PlatformCultureLangCode == "en" ? TextAlignment.Start : TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = this.Text2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Checked, TextColor and Id copy the defaults (false, Black, 0). Id is a plain
            // property that is never forwarded again, so setting it after construction leaves the
            // inner button at 0.
            this._customRadioButton = new CustomRadioButton { WidthRequest=70, Text = "", Checked = this.Checked, TextColor = this.TextColor, Id = this.Id };
            // One row 30 high, with columns 20 for the button, 180 and 140 for the two labels, and
            // an empty 20 spacer. These fixed widths remain until WithTwoText changes.
            this.RowDefinitions.Add(new RowDefinition { Height = 30 });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = 180 });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = 140 });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });

            // Only "en" and "ar" add any children; with any other language code the grid stays
            // empty.
            if(Configuration.PlatformCultureLangCode == "en")
            {
                this.Children.Add(this._customRadioButton, 0, 0);
                this.Children.Add(this._label1, 1, 0);
                this.Children.Add(this._label2, 2, 0);
            }
            if (Configuration.PlatformCultureLangCode == "ar")
            {
                this.Children.Add(this._label1, 1, 0);
                this.Children.Add(this._label2, 2, 0);
                // The button sits in the 20-wide column 0, as in the other layout.
                this.Children.Add(this._customRadioButton, 0, 0);
            }
          }
        /// <summary>
        /// Runs for every property change, base ones included, and matches the property name to
        /// decide which child to update.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == Text1Property.PropertyName) this._label1.Text = this.Text1;
            if (propertyName == Text2Property.PropertyName) this._label2.Text = this.Text2;
            // The inner setter has no equality guard, so this also invokes the inner button's
            // CheckedChanged each time.
            if (propertyName == CheckedProperty.PropertyName) this._customRadioButton.Checked = this.Checked;
            // The inner button's getter still reports Gray while it is disabled, whatever colour
            // is passed here.
            if (propertyName == TextColorProperty.PropertyName) this._customRadioButton.TextColor = this.TextColor;
            if (propertyName == WithTwoTextProperty.PropertyName)
            {

                this.WithTwoText = this.WithTwoText;
                // The layout is rebuilt with star widths in place of the fixed ones. Example:
                // WithTwoText false gives columns 20, *, 0, 20, so label2 collapses and label1
                // takes all the free width; true gives 20, *, *, 20, and the two labels share it
                // equally.
                this.RowDefinitions.Clear();
                this.ColumnDefinitions.Clear();
                this.RowDefinitions.Add(new RowDefinition { Height = 30 });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = this.WithTwoText ? new GridLength(1, GridUnitType.Star) : 0 });
                this.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            }
        }



       private static void OnText1Changed(BindableObject bindable, string oldvalue, string newvalue)
        {
            // The bindable is this CustomTwoTextRadioButton, which is a Grid, so the Label cast
            // yields null and the method returns. The label text is set in OnPropertyChanged
            // instead.
            var view = bindable as Label;
            if (view == null)
                return;
            view.Text = newvalue;
        }
        private static void OnText2Changed(BindableObject bindable, string oldvalue, string newvalue)
        {
            var view = bindable as Label;
            if (view == null)
                return;
            view.Text = newvalue;
        }
        private static void OnTextColorChanged(BindableObject bindable, Color oldvalue, Color newvalue)
        {
            // As above, the bindable is the grid, not a CustomRadioButton, so this returns at once
            // and OnPropertyChanged does the forwarding.
            var view = bindable as CustomRadioButton;
            if (view == null)
                return;
            view.TextColor = newvalue;
        }
        private static void OnRadioButtonCheckedChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var view = bindable as CustomRadioButton;
            if (view == null)
                return;
            view.Checked = newvalue;
        }
        private static void OnWithTwoTextChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var view = bindable as CustomTwoTextRadioButton;
            if (view == null)
                return;
            // newvalue is already stored, so this assigns the current value back.
            view.WithTwoText = newvalue;
        }
    }
}
