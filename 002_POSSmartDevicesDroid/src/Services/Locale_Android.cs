using System;
using System.Globalization;
using System.Threading;
using Java.Util;
using PosSmartDevices.Printing;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Droid.Services.Locale_Android))]
namespace PosSmartDevices.Droid.Services
{

    public class Locale_Android : ILocale
    {
        public void SetLocale(CultureInfo ci)
        {
            // Affects only the calling thread; other threads keep their own cultures.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public void ChangeLocale(String sLanguageCode)
        {
            // CreateSpecificCulture turns a neutral code such as "fr" into a specific culture such
            // as fr-FR; an unknown code throws CultureNotFoundException, which is not caught here.
            var cul = CultureInfo.CreateSpecificCulture(sLanguageCode);
            Thread.CurrentThread.CurrentCulture = cul;
            Thread.CurrentThread.CurrentUICulture = cul;
            Console.WriteLine("ChangeToLanguage: " + cul.Name);
        }
        public CultureInfo GetDeviceCurrentCultureInfo()
        {
            string net_language = "en";
            Locale androidLocale = Java.Util.Locale.Default;
            // Java renders the locale as "en_US"; replacing '_' gives the .NET-style "en-US".
            var androidLanguage = androidLocale.ToString().Replace("_", "-");

            net_language = AndroidToDotnetLanguage(androidLanguage);
            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(net_language);
            }
            catch (CultureNotFoundException ex1)
            {
                try
                {
                    String net_language_fallback = ToDotnetFallbackLanguage(new PlatformCulture(net_language));
                    System.Console.WriteLine(net_language + " failed, trying " + net_language_fallback + " (" + ex1.Message + ")");

                    ci = new CultureInfo(net_language_fallback);
                }
                catch (CultureNotFoundException ex2)
                {
                    System.Console.WriteLine(net_language + " couldn't be set, using 'en' (" + ex2.Message + ")");
                    // Last resort when both the mapped tag and its fallback are unknown to .NET.
                    ci = new CultureInfo("en");
                }
            }

            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            Console.WriteLine("Android Language:" + androidLanguage);
            var netLanguage = androidLanguage;

            // Only these exact tags are rewritten; any other tag passes through unchanged.
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in .NET 
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }

        string ToDotnetFallbackLanguage(PlatformCulture platCulture)

        {
            Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);
            var netLanguage = platCulture.LanguageCode; // use default

            // Only "gsw" is remapped; every other language code is returned as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }

            Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage + " (application-specific)");
            return netLanguage;
        }
    }
}
