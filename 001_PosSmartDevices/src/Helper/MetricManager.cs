/*
 * Collects one analytics event. The constructor records a name, a log level and a start time and
 * starts a stopwatch. Callers then add string properties and numeric measurements. TrackEvent
 * stops the clock, adds the elapsed milliseconds and passes everything to the IMetricsManager
 * registered with DependencyService. Calling TrackEvent twice on one instance throws, because the
 * second call adds the duration key again and Dictionary.Add rejects duplicates.
 */
namespace PosSmartDevices.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using PosSmartDevices.Interfaces;

    using Xamarin.Forms;

    public class MetricManager
    {
        private const string DATETIME_FORMAT = "YYMMdd-HHmmssffff";
        public const string LOGLEVEL_ERROR = "Error";
        public const string LOGLEVEL_INFO = "Info";
        public const string LOGLEVEL_WARNING = "Warning";
        public const string LOGLEVEL_VERBOSE = "Verbose";

        private const string LOGLEVEL_KEYNAME = "loglevel";
        private const string DURATION_KEYNAME = "duration";

        private string EventName;
        private Dictionary<string, string> EventProperties = new Dictionary<string, string>();
        private Dictionary<string, double> EventMeasurements = new Dictionary<string, double>();

        // duration pseudo-property that is evaluated and populated at the tail end of the call to TrackEvent()
        private DateTime EventTimestamp;
        private long Duration;
        private string LogLevel;
        private Stopwatch DurationWatch;

        /// <summary>
        /// A null or empty event name throws ArgumentNullException. A null or empty log level falls
        /// back to Info in the properties, though the LogLevel field keeps the value passed in.
        /// </summary>
        public MetricManager(string eventName, string logLevel = LOGLEVEL_INFO)
        {
            if (String.IsNullOrEmpty(eventName)) throw new ArgumentNullException("eventName");
            EventName = eventName;

            LogLevel = logLevel;

            if (!String.IsNullOrEmpty(LogLevel))
            {
                EventProperties.Add(LOGLEVEL_KEYNAME, LogLevel);
            }
            else
            {
                EventProperties.Add(LOGLEVEL_KEYNAME, LOGLEVEL_INFO);
            }

            EventTimestamp = DateTime.UtcNow;
            DurationWatch = new Stopwatch();
            DurationWatch.Start();

            // The properties' duration entry holds the start time as text. TrackEvent later adds
            // the elapsed milliseconds under the same key in the measurements.
            EventProperties.Add(DURATION_KEYNAME, EventTimestamp.ToString(DATETIME_FORMAT));
        }

        public void AddEventProperty(string name, string value)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (String.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

            // Dictionary.Add throws on a repeated name, including the loglevel and duration keys
            // the constructor has already set.
            EventProperties.Add(name, value);
        }

        public void AddEventMeasurements(string name, double value)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            // Adding a measurement named duration before TrackEvent makes TrackEvent throw when it
            // adds its own.
            EventMeasurements.Add(name, value);
        }

        public void TrackEvent()
        {
            DurationWatch.Stop();
            // The long milliseconds value is widened to double when stored as a measurement.
            Duration = DurationWatch.ElapsedMilliseconds;
            EventMeasurements.Add(DURATION_KEYNAME, Duration);

            // On any platform other than iOS, Android or UWP, or when no implementation is
            // registered, the event is dropped without error.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // no need to load up dependency service compontent for non-supported platforms
                    IMetricsManager ios = DependencyService.Get<IMetricsManager>();
                    if (ios != null)
                        ios.TrackEvent(EventName, EventProperties, EventMeasurements);
                    break;

                case Device.Android:
                    // no need to load up dependency service compontent for non-supported platforms
                    IMetricsManager android = DependencyService.Get<IMetricsManager>();
                    if (android != null)
                        android.TrackEvent(EventName, EventProperties, EventMeasurements);
                    break;

                case Device.UWP:
                    // no need to load up dependency service compontent for non-supported platforms
                    IMetricsManager uwp = DependencyService.Get<IMetricsManager>();
                    if (uwp != null)
                        uwp.TrackEvent(EventName, EventProperties, EventMeasurements);
                    break;
            }
        }
    }
}
