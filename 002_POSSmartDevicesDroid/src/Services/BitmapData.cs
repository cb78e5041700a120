/*
 * Bundles a BitArray of dots with the width and height it spans, and holds no logic.
 */
using System.Collections;

namespace PosSmartDevices.Droid.Services
{
    public class BitmapData
    {
        public BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }


    }
}
