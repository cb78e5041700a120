/*
 * Holds process-wide connection settings and derives the server root address from them.
 */
namespace PosSmartDevices.Common
{
    public static class Configuration
    {
        public static string ServerName { get; set; }

        public static string ServiceConnectionType { get; set; }
        private static string _port;
        public static string Port
        {
            get {
                return _port;
            }
            set {
                _port = value;
                ServerRootUrl = ServiceConnectionType + "://" + ServerName + ":" + _port + "/";
            }
        }
        public static string DeviceId { get; set; }

        public static int TimeoutInSeconds { get; } = 60;
        public static int LongRequestTimeoutInSeconds { get; } = 3600;

        public static string ServerRootUrl { get; private set;}

        public static string PlatformCultureLangCode { get; set; }

        public static bool IsRtl()
        {
            // Requires an exact match on "ar", so a region-qualified code such as "ar-MA" returns
            // false.
            return PlatformCultureLangCode == "ar";
        }
    }
}
