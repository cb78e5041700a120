/*
 * Shows alerts and yes/no confirmations through Acr.UserDialogs. The two OK-only alerts stop the
 * auto-lock timer right after showing and restart it from the alert's action when the user taps
 * OK. The confirm overload returns the user's choice as a task and leaves the timer alone.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PosSmartDevices.Resources;

namespace PosSmartDevices.Common
{
    public static class AlertManager
    {
        public static void DisplayAlert(string title, string message, string ok)
        {
            var config = new AlertConfig();
            config.Title = title;
            config.Message = message;
            config.OkText = ok;
            // Start only runs when the alert is dismissed; the Stop call below runs at once,
            // because Alert returns without waiting for the user.
            config.OnAction += AutoLockTimer.Start; // Re-eanble AutoLock action
            UserDialogs.Instance.Alert(config);
            AutoLockTimer.Stop();
        }
        public static Task<bool> DisplayAlert(string title, string message, string ok, string cancel)
        {
            Task<bool> result = UserDialogs.Instance.ConfirmAsync(message,title, ok, cancel);
            return result;
        }

        public static void DisplayAlert(string title, string message, Action onOkClick = null)
        {
            var config = new AlertConfig();
            config.Title = title;
            config.Message = message;
            config.OkText = AppResources.Ok;
            config.OnAction += AutoLockTimer.Start; // Re-eanble AutoLock action

            // This is added after AutoLockTimer.Start, so the timer is running again before the
            // caller's callback runs.
            if (onOkClick != null)
                config.OnAction += onOkClick;

            UserDialogs.Instance.Alert(config);
            AutoLockTimer.Stop();
        }
    }
}
