/*
 * Holds one message string, set once in the constructor, for an alert page to display.
 */
using PosSmartDevices.PageModels.Base;

namespace PosSmartDevices.PageModels
{
    public class AlertPageViewModel : ViewModelBase
    {
        public AlertPageViewModel(string msg)
        {
            Msg = msg;
        }

        public string Msg { get; private set; }
    }
}
