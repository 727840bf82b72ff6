// Stands in for the IP Messenger client of the LAN messaging: Online and OffLine announce the user's
// presence and absence with IP Messenger's entry and exit packets, sent by UDP to the one address
// the app setting "IpmAddress" names ("ip" or "ip:port", port 2425 when left out; 127.0.0.1
// when unset). It never broadcasts.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IPMessenger
{
    public class IpmClient
    {
        private const int BrEntry = 0x1, BrExit = 0x2, Utf8Option = 0x00800000;
        private static int packetNo = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private readonly string nickName;

        public IpmClient(string nickName)
        {
            this.nickName = nickName;
        }

        public void Online()
        {
            Send(BrEntry);
        }

        public void OffLine()
        {
            Send(BrExit);
        }

        /// <summary>Sends "version:packet no:user:host:command:nick name".</summary>
        private void Send(int command)
        {
            var address = (ConfigurationManager.AppSettings["IpmAddress"] ?? "127.0.0.1").Split(':');
            var packet = Encoding.UTF8.GetBytes($"1:{Interlocked.Increment(ref packetNo)}:{Environment.UserName}:{Environment.MachineName}:{command | Utf8Option}:{nickName}");
            // A plain socket (not UdpClient, which turns broadcasting on by itself): the system refuses
            // a broadcast address.
            using (var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                udp.SendTo(packet, new IPEndPoint(IPAddress.Parse(address[0]), address.Length > 1 ? int.Parse(address[1]) : 2425));
            }
        }
    }
}
