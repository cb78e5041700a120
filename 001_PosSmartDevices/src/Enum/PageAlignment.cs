namespace PosSmartDevices.Enum
{
    /// <summary>
    /// Alignment of a drawn text block; the values match PrintItemAlignment (Left, Center, Right).
    /// </summary>
    public enum PageAlignment
    {
        LEFT = 0,
        CENTER = 1,
        RIGHT = 2
    }
}
