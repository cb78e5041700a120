namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Text alignment on a drawn print line; the values are those of PrintItemAlignment, which the
    /// shared code passes as an int.
    /// </summary>
    public enum PageAlignment
    {
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2
    }
}
