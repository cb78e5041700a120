/*
 * What an external operation is tied to; None is zero.
 */
namespace PosSmartDevices.Enum
{
    public enum ExternalOperationsRelatedToType
    {
        None = 0,
        Ticket = 1,
        Order = 2,
        Driver = 3,
        Trip = 4,
    }
}
