/*
 * Routing effect registered under "Effects.TouchEffect"; OnTouchAction raises TouchAction with the
 * given element and args, and does nothing when no handler is attached.
 */
using Xamarin.Forms;
using PosSmartDevices.Effects.TouchTracking;

namespace PosSmartDevices.Effects
{
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("Effects.TouchEffect")
        {
        }

        public event TouchActionEventHandler TouchAction;

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
