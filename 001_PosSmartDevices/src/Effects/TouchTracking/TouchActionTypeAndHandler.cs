/*
 * Touch phases reported to handlers, and the handler signature that receives TouchActionEventArgs.
 */
namespace PosSmartDevices.Effects.TouchTracking
{
    public enum TouchActionType { 
        Pressed,
        Released,
        LongPress,
        Cancelled
    }
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
