using System;
using System.Timers;
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(AdvancedTimer))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// A timer whose handler runs on the main thread each time the interval (in milliseconds)
    /// elapses, once or again and again as InitTimer's autoReset says.
    /// </summary>
    public class AdvancedTimer : IAdvancedTimer
    {
        private Timer timer;
        private EventHandler elapsed;

        public void InitTimer(int interval, EventHandler e, bool autoReset)
        {
            elapsed = e;
            timer = new Timer(interval) { AutoReset = autoReset };
            timer.Elapsed += (sender, args) => Device.BeginInvokeOnMainThread(() => elapsed?.Invoke(this, EventArgs.Empty));
        }

        public void StartTimer()
        {
            timer?.Start();
        }

        public void StopTimer()
        {
            timer?.Stop();
        }

        public bool IsTimerEnabled => timer != null && timer.Enabled;

        public int Interval
        {
            get => timer == null ? 0 : (int)timer.Interval;
            set
            {
                if (timer != null)
                    timer.Interval = value;
            }
        }
    }
}
