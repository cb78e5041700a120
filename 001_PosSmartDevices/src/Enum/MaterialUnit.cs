/*
 * Unit choices: three specific units, then a default unit and any unit.
 */
namespace PosSmartDevices.Enum
{
    public enum MaterialUnit
    {
        Unit1 = 0,
        Unit2 = 1,
        Unit3 = 2,
        DefaultUnit = 3,
        AnyUnit = 4
    }
}
