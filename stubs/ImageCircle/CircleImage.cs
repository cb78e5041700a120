// Stand-in for the ImageCircle plugin: an Image drawn inside a circle with a border.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }

        public float BorderThickness { get; set; }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    /// <summary>
    /// The platform head's set-up call; the circle is drawn as a plain Image here.
    /// </summary>
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}
