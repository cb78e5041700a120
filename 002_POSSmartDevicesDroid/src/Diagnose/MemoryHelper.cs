using Android.Content;
using PosSmartDevices.Diagnose;

namespace PosSmartDevices.Droid.Diagnose
{
    /// <summary>
    /// Reads the app's heap from the Java runtime: the heap allocated so far, the part of it that
    /// is free, and the most the heap may grow to.
    /// </summary>
    public static class MemoryHelper
    {
        public static MemoryInfo GetMemoryInfo(Context context)
        {
            var runtime = Java.Lang.Runtime.GetRuntime();
            return new MemoryInfo
            {
                FreeMemory = runtime.FreeMemory(),
                MaxMemory = runtime.MaxMemory(),
                TotalMemory = runtime.TotalMemory()
            };
        }
    }
}
