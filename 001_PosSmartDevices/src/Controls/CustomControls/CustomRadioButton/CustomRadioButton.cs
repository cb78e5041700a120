/*
 * A bare View that holds a checked flag, a caption, a text colour and an integer Id for other code
 * to render and track. Its Checked setter notifies listeners on every assignment. Its TextColor
 * reads gray while the control is disabled.
 */
using System;
using System.Runtime.CompilerServices;
using PosSmartDevices.Common;
using PosSmartDevices.Extenstions;
using PosSmartDevices.Helper;
using PosSmartDevices.Utilities;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.CustomRadioButton
{
    public class CustomRadioButton : View
    {
        /// <summary>
        /// A public delegate field, not an event, so assigning it with = replaces any earlier
        /// handlers.
        /// </summary>
        public EventHandler<EventArgs<bool>> CheckedChanged;

        public static readonly BindableProperty CheckedProperty = BindableProperty.Create<CustomRadioButton, bool>(p => p.Checked, false, BindingMode.OneWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create<CustomRadioButton, string>(p => p.Text, string.Empty, BindingMode.OneWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create<CustomRadioButton, Color>(p => p.TextColor, Color.Black, BindingMode.OneWay);

        public bool Checked
        {
            get { return this.GetValue<bool>(CheckedProperty); }
            set
            {
                // There is no equality check, so assigning the same value still invokes
                // CheckedChanged. A binding that writes CheckedProperty directly skips this setter
                // and raises nothing.
                SetValue(CheckedProperty, value);
                this.CheckedChanged?.Invoke(this, value);
            }
        }
        public string Text
        {
            get { return this.GetValue<string>(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }
        public new Color TextColor
        {
            // While disabled this always returns Gray, whatever colour is stored; the stored
            // colour comes back once the control is enabled again.
            get { return IsEnabled ? this.GetValue<Color>(TextColorProperty) : Color.Gray; }
            set { this.SetValue(TextColorProperty, value); }
        }

        public int Id { get; set; }
    }
}
