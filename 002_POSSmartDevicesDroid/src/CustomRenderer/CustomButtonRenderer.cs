/*
 * Android renderer for CustomButton that copies the Forms element's text and background colours
 * onto the native button. The text colour is applied when an element is attached, and both colours
 * are applied again whenever the enabled state or either colour changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;

[assembly: ExportRenderer(typeof(PosSmartDevices.Controls.CustomControls.CustomButton), typeof(PosSmartDevices.Droid.CustomRenderer.CustomButtonRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }
        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            
        }

       
        protected override void OnElementChanged(ElementChangedEventArgs<Button> args)
        {
            base.OnElementChanged(args);
          
            // Only the text colour is set here; the background stays as the base renderer left it
            // until a watched property changes.
            Control.SetTextColor(Element.TextColor.ToAndroid());
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(sender, args);

            // The base handler runs first, so SetColors runs after it and its colours are the ones
            // left on the control; toggling IsEnabled reapplies the same two colours.
            if (args.PropertyName == "IsEnabled" || args.PropertyName == "BackgroundColor" || args.PropertyName == "TextColor")
            {
                SetColors();
            }
        }

        private void SetColors()
        {
            Control.SetTextColor(Element.TextColor.ToAndroid());
            Control.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
        }

    }
}
