/*
 * Choice of leading list item, with values 0, 1 and 3.
 */
namespace PosSmartDevices.Enum
{
    public enum FirstItemInList
    {
        NoItem = 0,
        None = 1,
        All = 3
    }
}
