/*
 * Shows toast notifications through the IToastNotificator resolved from DependencyService on each
 * call.
 */
using Plugin.Toasts;
using System;
using Xamarin.Forms;

namespace PosSmartDevices.Utilities
{
    public static class ToastNotification
    {
        public static IToastNotificator GetToastNotificator()
        {
            return DependencyService.Get<IToastNotificator>();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and continue at once; on UWP nothing
        /// is shown.
        /// </summary>
        public static async void ShowToast(ToastNotificationType toastType, string msgTitle, string msg, TimeSpan duration)
        {
            if (Device.RuntimePlatform.Equals("UWP"))
                return;

            var notificator = GetToastNotificator();
            await notificator.Notify(toastType, msgTitle, msg, duration);
        }
    }
}
