// Stand-in for the vendor's licence registration (Syncfusion.Licensing). It keeps the key the app
// hands it and nothing else: it makes no key and checks none.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
