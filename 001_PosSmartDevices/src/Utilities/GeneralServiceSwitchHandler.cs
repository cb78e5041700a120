/*
 * Implements IServiceSwitchHandler with no-op handlers: both service-back and service-lost calls
 * complete immediately with true.
 */
using PosSmartDevices.Interfaces;
using System.Threading.Tasks;

namespace PosSmartDevices.Utilities
{
    public class GeneralServiceSwitchHandler : IServiceSwitchHandler
    {
        public Task<bool> HandleServiceBack()
        {
            return Task.FromResult(true);
        }

        public Task<bool> HandleServiceLost()
        {
            return Task.FromResult(true);
        }
    }
}
