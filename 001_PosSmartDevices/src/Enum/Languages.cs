/*
 * Languages with English at 0 and Arabic at 1.
 */
namespace PosSmartDevices.Enum
{
    public enum Languages
    {
        English = 0,
        Arabic = 1
    }
}
