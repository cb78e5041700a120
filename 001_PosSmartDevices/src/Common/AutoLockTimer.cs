/*
 * Runs one app-wide inactivity timer. When it fires, it closes every popup, returns navigation to
 * the root and shows LaunchPage. All state is static. SetInterval must first be called with a
 * nonzero minute count, because Start and Reset do nothing until the timer is initialised, and an
 * interval of 0 disables them. Stop sets a flag that makes Reset a no-op until Start runs again.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using PosSmartDevices.Data;
using System.Linq;
using PosSmartDevices.Interfaces;
using Xamarin.Forms;

namespace PosSmartDevices.Common
{
    public class AutoLockTimer
    {
        public static IAdvancedTimer Timer;
        private static int _interval;
        private static bool _isInitialized;
        private static bool _isStopped;
        static AutoLockTimer()
        {
            _isInitialized = false;
            if (Timer == null)
                Timer = DependencyService.Get<IAdvancedTimer>(DependencyFetchTarget.NewInstance);
        }

        public static void Start()
        {
            if (Timer == null || !_isInitialized || _interval == 0)
                return;

            Timer.StartTimer();
            _isStopped = false;
        }

        public static void Stop()
        {
            if (Timer == null || !_isInitialized)
                return;

            Timer.StopTimer();
            _isStopped = true;

        }
        /// <summary>
        /// Restarts the countdown by stopping and then starting the timer, so activity pushes the
        /// lock time back. It is skipped after Stop, so it cannot revive a paused timer.
        /// </summary>
        public static void Reset()
        {
            if (Timer == null || !_isInitialized || _interval == 0 || _isStopped)
                return;

            Timer.StopTimer();
            Timer.StartTimer();
        }

        public static void SetInterval(int interval)
        {
            _interval = interval;            
            if (interval == 0 && _isInitialized)
                Stop();
            if (interval != 0)
            {
                if (_isInitialized)
                {
                    // Converts minutes to milliseconds, so 5 becomes 300000. The product uses int
                    // arithmetic, so only values up to 35791 fit.
                    Timer.Interval = interval * 60000;
                }
                else
                {
                    // The first nonzero interval wires TimerElapsed into the platform timer; later
                    // calls only change its Interval.
                    Timer.InitTimer(interval * 60000, TimerElapsed, false);
                    _isInitialized = true;
                }
            }                
            
        }
        private static void TimerElapsed(object o, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () => {

                if (App.Master != null)
                    App.Master.IsPresented = false;

                // Reverse walks the popup stack from the top-most page down, removing each page
                // without animation.
                foreach (var page in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Reverse())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(page,false);
                }

                await App.Navigator.PopToRootAsync();
                await App.Navigator.PushAsync(new LaunchPage());
                Stop();
            });
        }
    }
}
