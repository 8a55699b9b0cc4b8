// Stand-in for Xam.Plugin.Connectivity, which no registry serves. IsConnected reports the machine's
// network state; IsReachable opens a real TCP connection to the host and port of a URL.
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>True when a TCP connection to the host (a name or a URL) opens within msTimeout.</summary>
        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            string name = host;
            int port = 80;
            if (Uri.TryCreate(host, UriKind.Absolute, out Uri uri))
            {
                name = uri.DnsSafeHost;
                port = uri.Port;
            }
            using (var client = new TcpClient(name.Contains(":") ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
                try
                {
                    Task connect = client.ConnectAsync(name, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect)
                        return false;
                    await connect;
                    return client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
