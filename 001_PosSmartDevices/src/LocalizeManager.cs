/*
 * Resolves the app's culture and localized text. Localize looks a key up in the AppResources
 * resource set for the app culture and returns the key itself when there is no entry. The culture
 * name comes from the in-memory Language property, then from the app language read through the
 * SQLite connection, then from the default code. SetLocale and ChangeLocale delegate to the
 * platform ILocale service.
 */
using System.Reflection;
using System.Resources;
using PosSmartDevices.Common;
using PosSmartDevices.Data;
using PosSmartDevices.Interfaces;
using PosSmartDevices.SqlLite;
using PosSmartDevices.Utilities;

namespace PosSmartDevices
{
    using System.Globalization;
    using Xamarin.Forms;

    public class LocalizeManager
    {
        private const string ResourceId = "PosSmartDevices.Resources.AppResources";

        public static void SetLocale(CultureInfo ci)
        {
            DependencyService.Get<ILocale>().SetLocale(ci);
        }

        public static string Locale()
        {
            return GetAppCurrentCultureInfo().ToString();
        }
        
        public static void ChangeLocale(string sLanguageCode)
        {
            DependencyService.Get<ILocale>().ChangeLocale(sLanguageCode);
            // Refreshed after the platform change, because it reads CurrentUICulture.
            Configuration.PlatformCultureLangCode = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).LanguageCode;

        }
      
        public static string Localize(string key)
        {
            // A new ResourceManager is created on each call.
            var resourceManager = new ResourceManager(ResourceId, typeof(LocalizeManager).GetTypeInfo().Assembly);
            var ci = GetAppCurrentCultureInfo();
            var translation = resourceManager.GetString(key, ci);
            // A missing key comes back unchanged: Localize("Foo") returns "Foo" when there is no
            // entry.
            if (translation == null)
            {
                translation = key;
            }
            return translation;
        }

        public static CultureInfo GetAppCurrentCultureInfo()
        {
            // CreateSpecificCulture turns a neutral name such as "fr" into a specific culture such
            // as "fr-FR".
            var ci = CultureInfo.CreateSpecificCulture(GetLanguageName());
            return ci;
        }

        private static string GetLanguageName()
        {
            IPropertiesDictionary properties = InMemoryDataRepository.GetInMemoryDataRepository().Properties;
            if (properties != null && properties.Language != null)
                return properties.Language;
            // Used when the in-memory properties or their Language are null.
            properties = new PropertiesDictionary(SqlLiteDatabase.GetSqlLiteDataBase().Connection);
            if (properties != null)
                return properties.GetAppLanguage();
            return Constants.DefaultLanguageCode;
            
        }
    }
}
