/*
 * Customer menu sections, from Main at zero to Contact at 4.
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerMenuItem
    {
        Main = 0,
        General = 1,
        Personal = 2,
        Address = 3,
        Contact = 4
    }
}
