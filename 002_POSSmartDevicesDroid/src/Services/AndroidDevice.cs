using Android.Provider;
using PosSmartDevices.Droid.Services;
using PosSmartDevices.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidDevice))]
namespace PosSmartDevices.Droid.Services
{
    /// <summary>
    /// Identifies the device by its Android ID, which stays the same across app installs.
    /// </summary>
    public class AndroidDevice : IDevice
    {
        public string GetIdentifier()
        {
            return Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}
