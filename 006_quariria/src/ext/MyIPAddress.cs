/*
 * Reports this machine's address and a port number to listen on.
 */
using System.Net;
using System.Net.Sockets;
using quariria.setup;

namespace quariria.ext
{
    public class MyIPAddress : IIPAddress
    {
        public string GetIpv4()
        {
            // Falls back to 'localhost' when the host has no IPv4 address; otherwise the first
            // IPv4 entry in the list wins.
            string hostAddress = "localhost";
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    hostAddress = ip.ToString();
                    break;
                }
            }

            return hostAddress;
        }

        public int GetDynamicPortNumber(bool returnFixedNumber)
        {
            // For example, workstation id 5 gives port 8105.
            return returnFixedNumber
                ? 8041
                : (8100 + Workstations.GetWorkStationId());
        }
    }
}
