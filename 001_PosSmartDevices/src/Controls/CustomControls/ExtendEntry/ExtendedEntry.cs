/*
 * An Entry whose Focus, when called through an ExtendedEntry reference, raises
 * OnFocused_TriggerRenderer on Android for a renderer to handle and reports true.
 */
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.ExtendEntry
{
    public class ExtendedEntry : Entry
    {
        public event EventHandler<EventArgs> OnFocused_TriggerRenderer;

        public new bool Focus()
        {
            if (Device.RuntimePlatform != "Android")
            {
                return base.Focus();
            }
            else
            {
                OnFocused_TriggerRenderer?.Invoke(this, new EventArgs());
                return true;
            }
        }
    }
}
