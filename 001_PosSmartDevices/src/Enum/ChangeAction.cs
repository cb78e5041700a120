/*
 * Kinds of change to a collection or item, numbered 0 to 5.
 */
namespace PosSmartDevices.Enum
{
    public enum ChangeAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4,
        Modified = 5
    }
}
