using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ConsoleAdministratorService.Utilities
{
    /// <summary>
    /// Picks the adapter and address the TSM sockets bind to.
    /// </summary>
    internal static class NetworkInterfaceUtility
    {
        /// <summary>
        /// The first IPv4 address of the named adapter; any address when the adapter is not named or not found.
        /// </summary>
        internal static IPAddress GetBindInterfaceIP(string adapterName)
        {
            var adapter = string.IsNullOrEmpty(adapterName)
                ? null
                : NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(ni => ni.Name == adapterName);
            var address = adapter?.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address ?? IPAddress.Any;
        }

        /// <summary>
        /// The name of the first running Ethernet or wireless adapter, preferring one with a gateway; "" when there is none.
        /// </summary>
        internal static string GetMostLikelyPrimaryAdapterName()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up
                    && (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                .OrderBy(ni => ni.GetIPProperties().GatewayAddresses.Count == 0)
                .ThenBy(ni => ni.Name);
            return adapters.FirstOrDefault()?.Name ?? "";
        }
    }
}
