/*
 * Customer list modes as bits; All is 6, which is Edit (2) plus New (4).
 */
namespace PosSmartDevices.Enum
{
    public enum CustomerListAction
    {
        None = 0,
        Edit = 2,
        New = 4,
        All = 6
    }
}
