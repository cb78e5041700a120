/*
 * Renders ExtendedEntry on Android, on top of CustomEntryRender's colour and keypad setup. On
 * first attach it adds left padding, selectable text and select-all on focus, and it subscribes to
 * the element's OnFocused_TriggerRenderer event. When the element raises that event, the renderer
 * focuses the native field and then hides the soft keyboard. Hiding the keyboard also sets the
 * field's input type to none.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using PosSmartDevices.Controls.CustomControls.ExtendEntry;
using PosSmartDevices.Droid.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PosSmartDevices.Controls.CustomControls.ExtendEntry.ExtendedEntry), typeof(ExtendedEntryRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    /// <summary>
    /// Registered for ExtendedEntry; adds padding, select-all on focus and focusing with the
    /// soft keyboard hidden to CustomEntryRender's text colour and keypad.
    /// </summary>
    public class ExtendedEntryRenderer : CustomEntryRender
    {
        public ExtendedEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // Padding is in pixels: 10 on the left and none on the other sides.
                Control.SetPadding(10, 0, 0, 0);
                Control.SetTextIsSelectable(true);
                Control.SetSelectAllOnFocus(true);
            }

            // The subscription happens only on the first attach, so the handler is added once per
            // renderer.
            if (Control != null && e.OldElement == null)
            {
                (Element as ExtendedEntry).OnFocused_TriggerRenderer += ExtendedEntryRenderer_FocusControl;
            }
        }

        private void ExtendedEntryRenderer_FocusControl(object sender, EventArgs args)
        {
            if (Control != null && Element != null)
            {
                Control.RequestFocus();
                HideKeyboard();
            }
        }

        public void HideKeyboard()
        {
            // With InputTypes.Null the field opens no soft keyboard. The type is not restored
            // here, so the field stays without a keyboard on later focus.
            Control.InputType = InputTypes.Null;
            InputMethodManager objInput = (InputMethodManager)(Control.Context.GetSystemService(Context.InputMethodService));
            // Closes any keyboard already shown for this field's window.
            objInput.HideSoftInputFromWindow(Control.WindowToken, HideSoftInputFlags.None);
        }
    }
}
