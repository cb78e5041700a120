/*
 * Lets platform code supply a MemoryInfo snapshot through GetInfo.
 */
namespace PosSmartDevices.Diagnose
{
    public interface IMemoryService {
      MemoryInfo GetInfo();
    }
}
