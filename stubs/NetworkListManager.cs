// Stand-in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Net, which no package registry serves here
// and whose Network List Manager service Linux lacks: it lists this machine's network interfaces instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.WindowsAPICodePack.Net
{
    public enum NetworkConnectivityLevels { All }

    // Linux keeps no network location: Windows calls a network that nobody has classified Public.
    public enum NetworkCategory { Public }

    public class Network
    {
        internal Network(NetworkInterface nic) {
            Name = nic.Name;
            Connectivity = nic.OperationalStatus;
            // one connection keeps one GUID from run to run
            using (var md5 = MD5.Create()) {
                NetworkId = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Name)));
            }
        }

        public String Name { get; }
        public NetworkCategory Category => NetworkCategory.Public;
        public OperationalStatus Connectivity { get; }
        public Guid NetworkId { get; }
    }

    public static class NetworkListManager
    {
        /// <summary>
        /// Ignores the level and lists every interface; the Code Pack filters networks by
        /// connectivity level.
        /// </summary>
        public static IEnumerable<Network> GetNetworks(NetworkConnectivityLevels level) {
            return NetworkInterface.GetAllNetworkInterfaces().Select(nic => new Network(nic)).ToArray();
        }

        // throws for an unknown network, as the real service fails
        public static Network GetNetwork(Guid networkId) {
            return GetNetworks(NetworkConnectivityLevels.All).First(net => net.NetworkId == networkId);
        }
    }
}
