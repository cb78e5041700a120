/*
 * Registered with the Xamarin.Forms DependencyService, so shared code asks
 * IDeviceDateFormatService rather than Android itself.
 */
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceDateFormatService))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Follows the device's 12 or 24 hour clock setting.
    /// </summary>
    public class DeviceDateFormatService : IDeviceDateFormatService
    {
        public bool Is24HourFormat()
        {
            // The application context is enough, so no activity is needed.
            return Android.Text.Format.DateFormat.Is24HourFormat(Android.App.Application.Context);
        }
    }
}
