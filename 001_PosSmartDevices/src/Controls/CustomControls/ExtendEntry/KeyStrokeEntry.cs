/*
 * An Entry that passes a value from platform code, via OnEnterClick, on to OnEnterKeyUp
 * subscribers.
 */
using Xamarin.Forms;

namespace PosSmartDevices.Controls.CustomControls.ExtendEntry
{
    public class KeyStrokeEntry : Entry
    {
        public delegate void EnterKeyUpDelegate(string value);
        public event EnterKeyUpDelegate OnEnterKeyUp;
        public void OnEnterClick(string valueFromNative)
        {
            OnEnterKeyUp?.Invoke(valueFromNative);
        }
    }
}
