/*
 * Supplies the platform memory service through Forms DependencyService; GetInfo passes the Forms
 * context to MemoryHelper.GetMemoryInfo and returns that result directly.
 */
using Xamarin.Essentials;
using PosSmartDevices.Diagnose;

[assembly: Xamarin.Forms.Dependency(typeof(PosSmartDevices.Droid.Diagnose.AndroidMemoryService))]
namespace PosSmartDevices.Droid.Diagnose
{
    public class AndroidMemoryService : IMemoryService
    {
        public AndroidMemoryService() : base()
        {

        }
        public MemoryInfo GetInfo()
        {
            return PosSmartDevices.Droid.Diagnose.MemoryHelper.GetMemoryInfo(Xamarin.Forms.Forms.Context);
        }
    }
}
