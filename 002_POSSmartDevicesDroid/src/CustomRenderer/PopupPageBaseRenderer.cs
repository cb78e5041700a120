/*
 * Handles touches for popup pages built on PopupPageBase. Each touch is routed through
 * OnTouchEvent from the intercept step. A touch inside the first child's on-screen bounds raises
 * the page's SendTouchEvent. A touch outside those bounds goes to the popup renderer's own
 * handling.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using PosSmartDevices.Pages.Base;
using Rg.Plugins.Popup.Droid.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PopupPageBase), typeof(PosSmartDevices.Droid.CustomRenderer.PopupPageBaseRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    public class PopupPageBaseRenderer : PopupPageRenderer
    {
        public PopupPageBaseRenderer(Context context) : base(context)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Returning false lets the event still reach the child views, while the call above
            // lets the page react to it first.
            this.OnTouchEvent(ev);
            return false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var isInRegion = IsInRegion(e.RawX, e.RawY, this.GetChildAt(0));
            var basePage = Element as PopupPageBase;

            if (basePage != null && isInRegion)
            {
                basePage.SendTouchEvent();
            }
            else if (!isInRegion)
            {
                return base.OnTouchEvent(e);
            }

            // Inside the region the touch counts as handled, even when the element is not a
            // PopupPageBase.
            return true;
        }

        private bool IsInRegion(float x, float y, View v)
        {
            int[] location = new int[2];
            v.GetLocationOnScreen(location);
            // All four comparisons are strict, so a point on an edge counts as outside. For
            // example, a child at x 100 with width 200 accepts only 100 < x < 300.
            return (location[0] + v.Width > x) && (location[1] + v.Height > y) && (location[0] < x) && (location[1] < y);
        }
    }
}
