/*
 * Android renderer that paints CircleView as a filled, antialiased circle in the element's Color,
 * centred in the view's drawing rectangle.
 */
using Android.Content;
using Android.Graphics;
using PosSmartDevices.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CircleView), typeof(PosSmartDevices.Droid.CustomRenderer.CircleViewRenderer))]
namespace PosSmartDevices.Droid.CustomRenderer
{
    public class CircleViewRenderer : BoxRenderer
    {
        public CircleViewRenderer()
        {
            // Clearing the will-not-draw flag makes Android call Draw for this renderer.
            SetWillNotDraw(false);
        }
        public override void Draw(Canvas canvas)
        {
            CircleView element = (CircleView)this.Element;
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            base.GetDrawingRect(rect);
            var paint = new Paint
            {
                Color = element.Color.ToAndroid(),
                AntiAlias = true
            };

            int x = rect.Width() / 2;
            int y = rect.Height() / 2;
            // The radius is half the height, so an 80 by 40 view gives centre (40, 20) and radius
            // 20.
            canvas.DrawCircle(x, y, y, paint);
        }
    }
}
