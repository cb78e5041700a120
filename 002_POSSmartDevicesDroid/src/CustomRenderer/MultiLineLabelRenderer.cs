/*
 * Renders MultiLineLabel on Android as a text view that wraps onto up to Lines lines. Text cut off
 * at that limit ends with an ellipsis. These settings are applied again on every layout change of
 * the native control.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using PosSmartDevices.Controls;
using PosSmartDevices.Droid.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MultiLineLabel), typeof(MultiLineLabelRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    public class MultiLineLabelRenderer : LabelRenderer
    {
        public MultiLineLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            MultiLineLabel baseLabel = (MultiLineLabel)Element;

            if (Control != null)
            {
                // The settings are set inside LayoutChange, so they are written again after each
                // layout pass. Lines is read from the element captured when the handler was
                // attached.
                Control.LayoutChange += new EventHandler<Android.Views.View.LayoutChangeEventArgs>((s, args) => {

                    Control.Ellipsize = Android.Text.TextUtils.TruncateAt.End;
                    Control.SetSingleLine(false);
                    Control.SetMaxLines(baseLabel.Lines);
                });
            }
        }

    }
}
