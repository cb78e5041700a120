/*
 * Renders a Xamarin.Forms Entry as an Android EditText that selects all of its text on focus. It
 * copies the element's text colour to the native control, or uses white when no element is
 * attached. It switches Numeric, non-password entries to a signed decimal number keypad.
 * ExtendedEntryRenderer derives from it and runs this setup first.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Droid.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PosSmartDevices.Droid.CustomRenderer
{
    public class CustomEntryRender: EntryRenderer
    {
        public CustomEntryRender(Context context) : base(context)
        {
            AutoPackage = false;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            var entry = Control as EditText;

            // OldElement is null when no earlier element was attached, so select-all is set up on
            // the first attach only.
            if(e.OldElement == null)
            {
                entry.SetSelectAllOnFocus(true);
            }

            if (Control != null)
            {
                //handles nullpointer expection exception if there is no text
                try
                {
                    var element = Element;
                    if (element != null)
                    {
                        Control.SetTextColor(element.TextColor.ToAndroid());
                        // Password entries keep the input type the base renderer gave them,
                        // because replacing it would drop the password variation. The signed and
                        // decimal flags let values such as -12.5 be typed.
                        if (element.Keyboard == Keyboard.Numeric && !element.IsPassword)

                            Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
                    }
                    else
                    {
                        // With no element there is no colour to copy, so the text falls back to
                        // white.
                        Control.SetTextColor(Color.White.ToAndroid());
                    }


                }
                catch
                {
                }
            }


        }
    }
}
