/*
 * Event data carrying one TouchActionType, set in the constructor and read-only outside the class.
 */
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Effects.TouchTracking
{
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type)
        {
            Type = type;
        }

        public TouchActionType Type { private set; get; }
    }
}
