/*
 * Turns a bound sequence into a stack of CustomTwoTextRadioButton controls and keeps a single
 * choice among them in sync with an integer index. Setting ItemsSource rebuilds the buttons,
 * giving each the item's ToString text and its position as Id. A button reporting checked unchecks
 * the rest, writes its Id to SelectedIndex and raises CheckedChanged. Setting SelectedIndex from
 * outside checks the matching button, and rads and Children hold the same buttons in the same
 * order.
 */
using PosSmartDevices.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Buttons in item order; each button's Id equals its index in this list.
        /// </summary>
        public List<CustomTwoTextRadioButton> rads;
        public BindableRadioGroup()
        {
            rads = new List<CustomTwoTextRadioButton>();
        }
        #region Bindable Property
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<BindableRadioGroup, IEnumerable>(o => o.ItemsSource, default(IEnumerable), BindingMode.OneWay, propertyChanged: OnItemsSourceChanged);
        public static BindableProperty SelectedIndexProperty = BindableProperty.Create<BindableRadioGroup, int>(o => o.SelectedIndex, 0, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Raised with the Id of the newly checked button; sender is the button that reported the
        /// change.
        /// </summary>
        public event EventHandler<int> CheckedChanged;

        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            var radioGroup = bindable as BindableRadioGroup;

            if (radioGroup == null)
                return;

            // Both collections are cleared so old buttons leave the layout; the current
            // SelectedIndex is not re-applied to the new buttons.
            radioGroup.rads.Clear();
            radioGroup.Children.Clear();
            if (newvalue != null)
            {
                var count = 0;

                foreach (var n in newvalue)
                {
                    var rad = new CustomTwoTextRadioButton();
                    rad.Text1 = n.ToString();
                    rad.Id = count;
                    rad.EventCheckedChanged += radioGroup.OnCheckedChanged;
                    radioGroup.rads.Add(rad);
                    radioGroup.Children.Add(rad);
                    count++;
                }
            }
        }

        private void OnCheckedChanged(object sender, EventArgs<bool> e)
        {
            // Events reporting false return early, so only a button becoming checked drives the
            // group.
            if (!e.Value)
                return;

            CustomTwoTextRadioButton senderControl = sender as CustomTwoTextRadioButton;
            foreach (var radioButton in rads)
            {
                // Example: with three buttons, button 1 reports checked; buttons 0 and 2 are set
                // unchecked, and only when the loop reaches Id 1 are SelectedIndex and
                // CheckedChanged updated.
                if (senderControl != null && !senderControl.Id.Equals(radioButton.Id))
                {
                    radioButton.Checked = false;
                }
                else
                {
                    SelectedIndex = radioButton.Id;
                    CheckedChanged?.Invoke(sender, radioButton.Id);
                }
            }
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            // -1 is treated as no selection and leaves every button as it is.
            if (newvalue == -1)
                return;

            var radioGroup = bindable as BindableRadioGroup;
            if (radioGroup == null)
                return;

            if (radioGroup.rads == null)
                return;

            // Only the matching button is set checked here; unchecking the others happens in
            // OnCheckedChanged if that button raises EventCheckedChanged.
            foreach (var radioButton in radioGroup.rads)
            {
                if (radioButton.Id == radioGroup.SelectedIndex && !radioButton.Checked)
                {
                    radioButton.Checked = true;
                }
            }
        }
        #endregion
    }
}
