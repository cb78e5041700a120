/*
 * Reports the running platform by comparing Device.RuntimePlatform with UWP, Android or iOS. The
 * assembly attribute registers the class with DependencyService.
 */
using PosSmartDevices.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Common.RuntimePlatformChecker))]
namespace PosSmartDevices.Common
{
    public class RuntimePlatformChecker : IRuntimePlatformChecker
    {
        public bool IsWindows()
        {
            return Device.RuntimePlatform == Device.UWP;
        }

        public bool IsAndroid()
        {
            return Device.RuntimePlatform == Device.Android;
        }

        public bool IsIos()
        {
            return Device.RuntimePlatform == Device.iOS;
        }
    }
}
