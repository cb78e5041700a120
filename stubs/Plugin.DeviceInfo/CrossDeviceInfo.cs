// Stand-in for Plugin.DeviceInfo: the identity of the machine the app runs on.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public enum Platform
    {
        Unknown,
        Android,
        Linux,
        Windows,
        macOS
    }

    public enum Idiom
    {
        Unknown,
        Phone,
        Tablet,
        Desktop
    }

    public class DeviceInfo
    {
        public string Id => ReadSystemFile("/etc/machine-id") ?? Environment.MachineName;

        public string Model => ReadSystemFile("/sys/class/dmi/id/product_name") ?? "Unknown";

        public string Manufacturer => ReadSystemFile("/sys/class/dmi/id/sys_vendor") ?? "Unknown";

        public string DeviceName => Environment.MachineName;

        public string Version => Environment.OSVersion.Version.ToString();

        public Platform Platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? Platform.Linux :
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Platform.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? Platform.macOS : Platform.Unknown;

        /// <summary>
        /// Always Desktop in this stub, whatever the machine; Plugin.DeviceInfo reports the
        /// device's actual form, such as Phone or Tablet.
        /// </summary>
        public Idiom Idiom => Idiom.Desktop;

        private static string ReadSystemFile(string path)
        {
            try
            {
                string value = File.ReadAllText(path).Trim();
                return value.Length == 0 ? null : value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
