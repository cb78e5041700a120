/*
 * Implicit values put Arabic at 0, unlike Languages, where English is 0.
 */
namespace PosSmartDevices.Enum
{
    public enum LanguageType
    {
        Arabic,
        English,
        Default
    }
}
