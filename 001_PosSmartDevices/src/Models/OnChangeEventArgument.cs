/*
 * A change-event delegate and a save state whose default 0 is Failed.
 */
using PosSmartDevices.PageModels;

namespace PosSmartDevices.Models
{
    public delegate void OnChangeEventHandler(OnChangeEventArgument e);
    public enum SaveTicketState
    {
        Failed = 0,
        Success = 1
    }
}
