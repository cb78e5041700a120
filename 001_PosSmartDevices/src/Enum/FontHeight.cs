/*
 * Font height steps 0 to 7, which fit in the low three bits.
 */
namespace PosSmartDevices.Enum
{
    public enum FontHeight
    {
        FONT_HEIGHT_0 = 0,
        FONT_HEIGHT_1 = 1,
        FONT_HEIGHT_2 = 2,
        FONT_HEIGHT_3 = 3,
        FONT_HEIGHT_4 = 4,
        FONT_HEIGHT_5 = 5,
        FONT_HEIGHT_6 = 6,
        FONT_HEIGHT_7 = 7
    }
}
