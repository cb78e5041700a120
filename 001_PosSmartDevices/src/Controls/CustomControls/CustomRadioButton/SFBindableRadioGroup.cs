/*
 * Extends SfRadioGroup to build its options from a list of RadioGroupItemSource, one grid row per
 * item holding an SFCustomRadioButton and one or two labels. InitializeControl must run after
 * ItemSource is set. It clears earlier rows and handlers, then records every button in a list.
 * That list lets OnRadioButtonStateChanged uncheck all the other buttons when one is checked and
 * report the chosen Value through OnStateChagne. SetValue uses the same list to check buttons by
 * value from code.
 */
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using PosSmartDevices.Common;
using PosSmartDevices.Helper;
using PosSmartDevices.Utilities;

namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class SFBindableRadioGroup : SfRadioGroup
    {
        #region Public Delegates
        public delegate void StateChangedHandler(object value);
        #endregion

        #region Public Events
        /// <summary>
        /// Starts with an empty handler, so invoking it never needs a null check even with no
        /// subscribers.
        /// </summary>
        public event StateChangedHandler OnStateChagne = EmptyDelegate;
        #endregion

        #region Private Methods
        static void EmptyDelegate(object value) { }
        /// <summary>
        /// Null until the first InitializeControl; it holds the buttons that are currently shown,
        /// in ItemSource order.
        /// </summary>
        private List<SFCustomRadioButton> radioButtons;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves ItemSource null, so it must be assigned before InitializeControl or that call
        /// throws.
        /// </summary>
        public SFBindableRadioGroup()
        {
        }
        #endregion

        #region Constructor
        public SFBindableRadioGroup(List<RadioGroupItemSource> itemsource)
        {
            if (itemsource == null)
                throw new ArgumentNullException("itemsource");

            this.ItemSource = itemsource;
        }
        #endregion

        #region Public Properties
        public List<RadioGroupItemSource> ItemSource { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds the radio buttons from the item source.
        /// </summary>
        /// <param name="initValue">Value whose radio button is checked initially.</param>
        public void InitializeControl(object initValue = null)
        {
            if (this.ItemSource == null)
                throw new ArgumentNullException(nameof(ItemSource));

            // Clearing first stops repeated calls from stacking duplicate rows, and it unhooks the
            // handlers from the old buttons.
            this.ClearControls();
            if (radioButtons == null) radioButtons = new List<SFCustomRadioButton>();
            var isText2Exists = false;
            Label label1 = null;
            Label label2 = null;
            bool isRTLEn = Configuration.IsRtl();
            foreach (RadioGroupItemSource item in this.ItemSource)
            {
                isText2Exists = !string.IsNullOrEmpty(item.Text2);

                var rdoGrid = new Grid();
                rdoGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                rdoGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                // Columns are a fixed 30 for the button, a star for Text1, an optional star for
                // Text2 and a 20 spacer. Example: with Text2 you get 30, *, *, 20 and label2 in
                // column 2; without it you get 30, *, 20.
                rdoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
                rdoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                if (isText2Exists) rdoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rdoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });


                var rdo = new SFCustomRadioButton();
                rdo.Value = item.Value;
                try
                {
                    // The item value is converted to initValue's type before comparing. Example:
                    // initValue 2 (int) and item.Value "2" gives 2, so the button is checked. A
                    // conversion that throws, such as "abc" to int, is swallowed and the button
                    // stays unchecked. This runs before StateChanged is hooked, so it raises
                    // nothing and unchecks nothing, and several matching items can all start
                    // checked.
                    if (initValue != null && (initValue.Equals(Convert.ChangeType(item.Value, initValue.GetType()))))
                        rdo.IsChecked = true;
                }
                catch (Exception ex)
                {
                }
                rdo.IsEnabled = item.IsEnabled;
                // Must follow the IsEnabled assignment, because SetDefaultTheme picks CheckedColor
                // from IsEnabled.
                rdo.SetDefaultTheme();
                rdo.StateChanged += this.OnRadioButtonStateChanged;

                var lbl = new Label();
                lbl.Text = item.Text1;
                lbl.HorizontalOptions = LayoutOptions.Start;
                lbl.HorizontalTextAlignment = TextAlignment.Start;
                lbl.VerticalOptions = LayoutOptions.Center;

                lbl.FontSize = ApplicationResourceDictionary.MediumFontSize;
                lbl.FontFamily = ApplicationResourceDictionary.DefaultFont;
                lbl.TextColor = ApplicationResourceDictionary.LabelTextColor;
                lbl.Margin = new Thickness(5, 0, 0, 0);
                // label1 and label2 live outside the loop; label2 is replaced and added only when
                // this item has Text2.
                label1 = lbl;

                if (isText2Exists)
                {
                    var lbl2 = new Label();
                    lbl2.Text = item.Text2;
                    lbl2.HorizontalOptions = LayoutOptions.EndAndExpand;
                    lbl2.HorizontalTextAlignment = TextAlignment.End;
                    lbl2.VerticalOptions = LayoutOptions.Center;

                    lbl2.FontSize = ApplicationResourceDictionary.MediumFontSize;
                    lbl2.FontFamily = ApplicationResourceDictionary.DefaultFont;
                    lbl2.TextColor = ApplicationResourceDictionary.LabelTextColor;
                    label2 = lbl2;
                }
                rdoGrid.Children.Add(rdo, 0, 0);
                rdoGrid.Children.Add(label1, 1, 0);
                if (isText2Exists)
                    rdoGrid.Children.Add(label2, 2, 0);


                this.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.Children.Add(rdoGrid);
                radioButtons.Add(rdo);

            }
        }
        private void ClearControls()
        {
            ClearRadioButtonsCollection();
            if (this.Children != null && this.Children.Count > 0) this.Children.Clear();
        }
        private void ClearRadioButtonsCollection()
        {
            if (radioButtons != null && radioButtons.Count > 0)
            {
                foreach (var r in radioButtons)
                {
                    r.StateChanged -= this.OnRadioButtonStateChanged;
                }
                radioButtons.Clear();
            }
        }
        /// <summary>
        /// Only a change to checked does anything, and an uncheck is ignored. Each other button,
        /// found by a differing Id, is unchecked with this handler detached, so its own
        /// StateChanged does not re-enter here. The handler is then attached again.
        /// </summary>
        private void OnRadioButtonStateChanged(object sender, StateChangedEventArgs e)
        {
            SFCustomRadioButton currentRadioButton = null;
            if (sender is SFCustomRadioButton)
            {
                currentRadioButton = sender as SFCustomRadioButton;
                if (e.IsChecked != null && e.IsChecked.Value)
                {
                    foreach (var radio in radioButtons)
                    {
                        if (radio.Id != currentRadioButton.Id)
                        {
                            radio.StateChanged -= this.OnRadioButtonStateChanged;
                            radio.IsChecked = false;
                            radio.StateChanged += this.OnRadioButtonStateChanged;
                        }
                    }
                    // Reports the Value of the button that was just checked.
                    OnStateChagne?.Invoke(currentRadioButton.Value); 
                }
            }
        }
        /// <summary>
        /// The default argument is null, so a call with no argument always throws.
        /// </summary>
        public void SetValue(object newValue = null)
        {
            if (newValue == null) throw new ArgumentNullException(nameof(newValue));

            if (radioButtons != null && radioButtons.Count > 0)
            {
                foreach (var r in radioButtons)
                {
                    // Converts each button's Value to newValue's type. Example: newValue "1" and
                    // Value 1 gives "1", which matches. Unlike InitializeControl there is no try
                    // here, so a failing conversion throws out of SetValue. Handlers stay attached
                    // during these assignments.
                    if (newValue.Equals(Convert.ChangeType(r.Value, newValue.GetType())))
                        r.IsChecked = true;
                    else
                        r.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Clear event if required
        /// </summary>
        ~SFBindableRadioGroup()
        {
            // Detaches this group's handler from every tracked button and empties the list.
            ClearRadioButtonsCollection();
        }
        #endregion
    }
}
