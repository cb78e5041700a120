/*
 * Platform hook to read the device culture and to set or change the locale.
 */
using System.Globalization;

namespace PosSmartDevices
{
    public interface ILocale
    {
        CultureInfo GetDeviceCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
        void ChangeLocale(string sLanguageCode);
    }
}
