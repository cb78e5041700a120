/*
 * Holds the device date-format service, resolved once as a global DependencyService instance when
 * the class is first used.
 */
using PosSmartDevices.Interfaces;
using Xamarin.Forms;

namespace PosSmartDevices.Common
{
    public class DateTimeDeviceInfo
    {
        static DateTimeDeviceInfo()
        {
            DeviceInfo = DependencyService.Get<IDeviceDateFormatService>(DependencyFetchTarget.GlobalInstance);
        }
        public static IDeviceDateFormatService DeviceInfo;
    }
}
