/*
 * Button subclass that only adds a bindable DisabledTextColor property, defaulting to
 * Color.Default; the class itself just stores the value, so applying it to the text is left to
 * whatever reads the property.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls
{
    public class CustomButton : Button
    {
        //--------------------------------------------------------------------------
        // One property added: DisabledTextColor
        //--------------------------------------------------------------------------

        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create("DisabledTextColor", typeof(Color), typeof(CustomButton), Color.Default);

        public CustomButton() : base()
        {
        }

        public Color DisabledTextColor
        {
            get { return (Color)GetValue(DisabledTextColorProperty); }
            set { SetValue(DisabledTextColorProperty, value); }
        }
    }
}
