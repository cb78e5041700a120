/*
 * Line patterns numbered 1 to 5, so zero matches none; the trailing comments sketch each pattern.
 */
namespace PosSmartDevices.Enum
{
    public enum LinePattern
    {
        Solid = 1,   // ----------------

        Dash = 2,   // - - - - - - - -

        Dot = 3,   // . . . . . . . .

        DashDot = 4,   // _._._._._._._.
      
        Wide = 5,   // ________________
    }
}
