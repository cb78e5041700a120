/*
 * Renders CustomTwoTextRadioButton as a native Android RadioButton whose own text is always empty.
 * The checked state is kept in sync both ways: a native check change writes Element.Checked, and a
 * Checked property change on the element writes Control.Checked. A Text change on the element only
 * clears the native text again.
 */
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using PosSmartDevices.Controls.CustomControls.CustomRadioButton;
using PosSmartDevices.Droid.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PosSmartDevices.Controls.CustomControls.CustomRadioButton.CustomTwoTextRadioButton), typeof(RadioButtonRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    public class RadioButtonRenderer : ViewRenderer<CustomTwoTextRadioButton, Android.Widget.RadioButton>
    {
        public RadioButtonRenderer(Context context): base(context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<CustomTwoTextRadioButton> e)
        {
            base.OnElementChanged(e);

            // Unsubscribing stops a replaced element's property changes from reaching this
            // control.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= ElementOnPropertyChanged;
            }

            // The native button and its CheckedChange handler are created once, and later element
            // swaps reuse them.
            if (Control == null)
            {
                var radButton = new Android.Widget.RadioButton(Context);
                radButton.CheckedChange += radButton_CheckedChange;
                SetNativeControl(radButton);
            }

            Control.Text = "";
            Control.SetTextColor(Element.TextColor.ToAndroid());
            Control.Checked = e.NewElement.Checked;
            Element.PropertyChanged += ElementOnPropertyChanged;
        }

        void radButton_CheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            // Writing Checked to the element raises its PropertyChanged, which sets
            // Control.Checked to the value it already has. The round trip therefore stops there.
            Element.Checked = e.IsChecked;
        }

        void ElementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Checked":
                    Control.Checked = Element.Checked;
                    break;

                case "Text":
                    // The element's text is never shown natively, so each change clears the native
                    // text again.
                    Control.Text = "";
                    break;
            }
        }
    }
}
