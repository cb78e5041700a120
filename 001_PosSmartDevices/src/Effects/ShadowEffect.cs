using Xamarin.Forms;

namespace PosSmartDevices.Effects
{
    /// <summary>
    /// The base name must match the effect id registered on the platform side. Renaming either side
    /// breaks the lookup.
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ShadowEffect() : base("LabelShadowEffect") { }

        /// <summary>
        /// Shadow blur radius.
        /// </summary>
        public float Radius { get; set; }

        /// <summary>
        /// Shadow color.
        /// </summary>
        public Color Color { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }
    }
}
