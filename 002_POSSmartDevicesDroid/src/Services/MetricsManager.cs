/*
 * Registered with the Xamarin.Forms DependencyService as IMetricsManager. Both overloads write one
 * Info entry under the Metrics tag, so events appear only in the device log.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MetricsManager))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Writes each tracked event, with its properties and measurements, to the device log.
    /// </summary>
    public class MetricsManager : IMetricsManager
    {
        private const string TAG = "Metrics";

        public void TrackEvent(string eventName)
        {
            Log.Info(TAG, eventName);
        }

        public void TrackEvent(string eventName, Dictionary<string, string> properties, Dictionary<string, double> measurements)
        {
            // Null dictionaries count as empty. Properties come first, then measurements, each as
            // key=value: {screen=Home} and {ms=12} give "Open screen=Home, ms=12".
            var values = (properties ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)
                .Concat((measurements ?? new Dictionary<string, double>()).Select(m => m.Key + "=" + m.Value));
            // With nothing to list, the entry is the event name followed by a trailing space.
            Log.Info(TAG, eventName + " " + string.Join(", ", values));
        }
    }
}
