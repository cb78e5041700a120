namespace PosSmartDevices.Models
{
    /// <summary>
    /// Marks the ticket and ticket item models and their view models; it declares no members.
    /// </summary>
    public interface IModel
    {
    }
}
