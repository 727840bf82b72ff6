// Stands in for the Starksoft Aspen proxy clients: a TcpClient connected to a destination through a
// SOCKS5 proxy (no authentication) or an HTTP proxy (CONNECT), with the real handshakes; a refusal
// throws an IOException.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Starksoft.Aspen.Proxy
{
    public interface IProxyClient
    {
        TcpClient CreateConnection(string destinationHost, int destinationPort);
    }

    /// <summary>Connects to the proxy and leaves the handshake to the kind of proxy.</summary>
    public abstract class ProxyClient : IProxyClient
    {
        private readonly string proxyHost;
        private readonly int proxyPort;

        protected ProxyClient(string proxyHost, int proxyPort)
        {
            this.proxyHost = proxyHost;
            this.proxyPort = proxyPort;
        }

        public TcpClient CreateConnection(string destinationHost, int destinationPort)
        {
            var client = new TcpClient(proxyHost, proxyPort);
            try
            {
                Handshake(client.GetStream(), destinationHost, destinationPort);
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        protected abstract void Handshake(NetworkStream stream, string destinationHost, int destinationPort);
    }

    public class Socks5ProxyClient : ProxyClient
    {
        public Socks5ProxyClient(string proxyHost, int proxyPort) : base(proxyHost, proxyPort)
        {
        }

        protected override void Handshake(NetworkStream stream, string destinationHost, int destinationPort)
        {
            // Greeting: version 5, one method offered: no authentication.
            stream.Write(new byte[] { 5, 1, 0 }, 0, 3);
            if (Read(stream, 2)[1] != 0)
            {
                throw new IOException("The SOCKS5 proxy accepts no connection without authentication.");
            }
            // CONNECT to the destination by name, port in network order.
            var name = Encoding.ASCII.GetBytes(destinationHost);
            var request = new List<byte> { 5, 1, 0, 3, (byte)name.Length };
            request.AddRange(name);
            request.Add((byte)(destinationPort >> 8));
            request.Add((byte)destinationPort);
            stream.Write(request.ToArray(), 0, request.Count);
            // Reply: version, status, reserved, address type, then the bound address and port.
            var reply = Read(stream, 5);
            if (reply[1] != 0)
            {
                throw new IOException($"The SOCKS5 proxy refused the connection to {destinationHost}:{destinationPort} (reply {reply[1]}).");
            }
            Read(stream, (reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : reply[4] + 1) - 1 + 2);
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
            {
                if ((n = stream.Read(buffer, done, count - done)) == 0)
                {
                    throw new IOException("The proxy closed the connection.");
                }
            }
            return buffer;
        }
    }

    public class HttpProxyClient : ProxyClient
    {
        public HttpProxyClient(string proxyHost, int proxyPort) : base(proxyHost, proxyPort)
        {
        }

        protected override void Handshake(NetworkStream stream, string destinationHost, int destinationPort)
        {
            var target = destinationHost + ":" + destinationPort;
            var request = Encoding.ASCII.GetBytes($"CONNECT {target} HTTP/1.0\r\nHost: {target}\r\n\r\n");
            stream.Write(request, 0, request.Length);
            // The response head is read a byte at a time so nothing of the tunnel is taken.
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The proxy closed the connection.");
                }
                head.Append((char)b);
            }
            var status = head.ToString().Split('\r')[0];
            if (status.Split(' ').Length < 2 || status.Split(' ')[1] != "200")
            {
                throw new IOException($"The HTTP proxy refused the connection to {target}: {status}");
            }
        }
    }
}
