// Stand-in for Plugin.Connectivity: whether this machine has a network up.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
