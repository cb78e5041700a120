namespace PosSmartDevices.Extenstions
{
    using Xamarin.Forms;

    public static class ColorExtensions
    {
        /// <summary>
        /// Channels in 0 to 1 are scaled to 0 to 255 and truncated; the output order is #AARRGGBB,
        /// alpha first.
        /// </summary>
        public static string ToHex(this Color color)
        {
            int red, green, blue, alpha;

            red = (int)(color.R * 255);
            green = (int)(color.G * 255);
            blue = (int)(color.B * 255);
            alpha = (int)(color.A * 255);

            // Q:  what does "X2" mean?  It's a C# string.Format specifier
            // that tells the system to format the integer result as
            // a hexadecimal (base-16) number and to force at least two
            // characters in the output.  If the result of the conversion
            // is a string of length less than 2, the output is padded with 
            // leading 0s.  If the result is a string that is longer than two
            // characters, the output is not chopped off or truncated, but
            // will be its full length.
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);
        }
    }
}
