/*
 * Font widths 0 to 7 placed in the high nibble in 0x10 steps, so they never overlap FontHeight's 0
 * to 7.
 */
namespace PosSmartDevices.Enum
{
    public enum FontWidth
    {
        FONT_WIDTH_0 = 0,
        FONT_WIDTH_1 = 0x10,
        FONT_WIDTH_2 = 0x20,
        FONT_WIDTH_3 = 0x30,
        FONT_WIDTH_4 = 0x40,
        FONT_WIDTH_5 = 0x50,
        FONT_WIDTH_6 = 0x60,
        FONT_WIDTH_7 = 0x70
    }
}
