namespace PosSmartDevices
{
    /// <summary>
    /// A platform culture name such as "ar", "en-US" or "en_GB"; LanguageCode is the part before
    /// the first '-' or '_', so "en-US" gives "en".
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Split('-', '_')[0];
        }

        public string LanguageCode { get; }
    }
}
