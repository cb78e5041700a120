/*
 * Settings for periodic exchange rate updates. Interval turns Duration into milliseconds.
 */
namespace PosSmartDevices.Models
{
    public class ExchangeRateOptions
    {
        #region Properties
        public bool IsEnableExchangeRate { get; set; }
        public int Duration { get; set; }
        public int TimeType { get; set; }
        public int Interval
        {
            get
            {
                // A TimeType of 0 means minutes (60000 ms); any other value means hours (3600000
                // ms). For example, Duration 5 with TimeType 1 gives 18000000. The product is
                // computed as an int.
                var timeTypeMilSecInterval = TimeType == 0 ? 60000 : 3600000;
                return Duration * timeTypeMilSecInterval;
            }
        }
        #endregion
        #region Construction
        public ExchangeRateOptions()
        {
        }
        #endregion
    }
}
