/*
 * A small HTTP/1.1 client over a raw TcpClient, optionally tunnelled through an HTTP or SOCKS5
 * proxy. Downloads and uploads can report byte-level progress and be cancelled by closing the
 * socket. Every public method goes through Send, which connects, writes the request and any body,
 * reads the status and headers, and stores Content-Length and chunking in fields. Receive then
 * reads the body according to those fields, with Copy moving the bytes and raising progress. The
 * socket and those fields belong to the instance, so one WebClient serves one request at a time,
 * and each request closes its connection in finally.
 */
using Starksoft.Aspen.Proxy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BaseData.HttpProc
{
    public delegate void WebClientDownloadEvent(object sender, DownloadEventArgs e);

    public delegate void WebClientUploadEvent(object sender, UploadEventArgs e);

    /// <summary>
    /// Passed by value to DownloadProgressChanged after every block copied.
    /// </summary>
    public struct DownloadEventArgs
    {
        public long totalBytes;
        public long bytesReceived;
        /// <summary>0..1</summary>
        public double ReceiveProgress;
        /// <summary>字节/秒</summary>
        public double receiveSpeed;
    }

    public struct UploadEventArgs
    {
        public long totalBytes;
        public long bytesSent;
        /// <summary>0..1</summary>
        public double sendProgress;
    }

    /// <summary>
    /// HTTP 客户端：自己的连接，可经 WebAPI.CurrProxyClass 的代理；收发时报告进度，可取消。
    /// 地址的主机换为 WebAPI.ServiceHost。
    /// </summary>
    public class WebClient
    {
        private readonly bool useToken;
        private TcpClient client;
        /// <summary>
        /// volatile, so a flag set by Cancel on another thread is seen by DownloadFile's exception
        /// filter.
        /// </summary>
        private volatile bool cancelled;
        private long contentLength;
        private bool chunked;

        /// <param name="useToken">请求带上登录用户的 Token</param>
        public WebClient(bool useToken)
        {
            this.useToken = useToken;
        }

        /// <summary>超时，毫秒</summary>
        public int Timeout { get; set; } = 100000;

        public event WebClientDownloadEvent DownloadProgressChanged;

        public event WebClientUploadEvent UploadProgressChanged;

        /// <summary>
        /// 取消：正在下载的 DownloadFile 就此返回
        /// </summary>
        public void Cancel()
        {
            cancelled = true;
            // Closing the socket makes the blocked read throw, which ends the transfer.
            client?.Close();
        }

        /// <summary>
        /// Cancellation is silent: the exception that follows Cancel is swallowed by the filter and
        /// leaves a partial file. Any other failure propagates to the caller.
        /// </summary>
        public void DownloadFile(string url, string fileName)
        {
            try
            {
                Stream net = Send("GET", url, null, 0, null);
                using (var file = File.Create(fileName))
                {
                    Receive(net, file);
                }
            }
            catch (Exception) when (cancelled)
            {
            }
            finally
            {
                client?.Close();
            }
        }

        /// <summary>
        /// Buffers the whole body in memory and rewinds it before returning. Errors propagate after
        /// the socket is closed.
        /// </summary>
        public Stream DownloadData(string url)
        {
            var data = new MemoryStream();
            try
            {
                Receive(Send("GET", url, null, 0, null), data);
            }
            finally
            {
                client?.Close();
            }
            data.Position = 0;
            return data;
        }

        /// <summary>
        /// Decodes the body as UTF-8 regardless of any charset the server names.
        /// </summary>
        public string DownloadString(string url)
        {
            using (var reader = new StreamReader(DownloadData(url), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 以表单上传文件，返回服务器的回复
        /// </summary>
        /// <param name="fileField">表单字段=文件路径</param>
        public string UploadFile(string url, string fileField)
        {
            // fileField is split at the first "=": "upload=photos\a.png" sends form field "upload"
            // with filename "a.png".
            int split = fileField.IndexOf('=');
            string path = fileField.Substring(split + 1);
            string boundary = "----" + Guid.NewGuid().ToString("N");
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField.Substring(0, split)
                + "\"; filename=\"" + Path.GetFileName(path) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            var data = new MemoryStream();
            try
            {
                using (var file = File.OpenRead(path))
                {
                    // The declared length is head plus file plus tail, and it must equal exactly
                    // what the body callback writes.
                    Stream net = Send("POST", url, "multipart/form-data; boundary=" + boundary, head.Length + file.Length + tail.Length, body =>
                    {
                        body.Write(head, 0, head.Length);
                        // Progress counts only file bytes, not the multipart head and tail; an
                        // empty file reports 1.
                        Copy(file, body, file.Length, (sent, speed) => UploadProgressChanged?.Invoke(this, new UploadEventArgs
                        {
                            totalBytes = file.Length,
                            bytesSent = sent,
                            sendProgress = file.Length > 0 ? (double)sent / file.Length : 1
                        }));
                        body.Write(tail, 0, tail.Length);
                    });
                    // The server's reply is collected into data and returned as UTF-8 text.
                    Receive(net, data);
                }
            }
            finally
            {
                client?.Close();
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }

        /// <summary>
        /// 发出请求并读完回复头，返回读回复体的流；回复不是 2xx 时抛出 WebException
        /// </summary>
        private Stream Send(string method, string url, string contentType, long length, Action<Stream> body)
        {
            var uri = new Uri(WebAPI.MapUrl(url));
            ProxyClass proxy = WebAPI.CurrProxyClass;
            if (proxy == null)
            {
                client = new TcpClient(uri.Host, uri.Port);
            }
            else
            {
                // ProxyType.Http selects an HTTP proxy; anything else, including Sock and SOCKS5,
                // selects a SOCKS5 proxy.
                IProxyClient proxyClient = proxy.ProxyType == ProxyType.Http ? new HttpProxyClient(proxy.ProxyHost, proxy.ProxyPort) : new Socks5ProxyClient(proxy.ProxyHost, proxy.ProxyPort);
                client = proxyClient.CreateConnection(uri.Host, uri.Port);
            }
            // Timeout applies to each send and receive on the socket, not to the request as a
            // whole.
            client.SendTimeout = client.ReceiveTimeout = Timeout;
            Stream net = client.GetStream();
            // Connection: close makes the server end the connection after its reply. That is how a
            // body without Content-Length or chunking is known to be complete.
            var head = new StringBuilder(method + " " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority + "\r\nConnection: close\r\n");
            // The Token header is added only when this client was built with useToken and the
            // logged-in user has a token.
            if (useToken && !string.IsNullOrEmpty(GlobalUser.UserInfo?.Token))
            {
                head.Append("Token: " + GlobalUser.UserInfo.Token + "\r\n");
            }
            if (body != null)
            {
                head.Append("Content-Type: " + contentType + "\r\nContent-Length: " + length + "\r\n");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(head.Append("\r\n").ToString());
            net.Write(bytes, 0, bytes.Length);
            // The body is written straight to the socket after the headers, before any reply is
            // read.
            body?.Invoke(net);
            // Header lines are read byte by byte, so nothing past the blank line is consumed and
            // the body stays in the stream for Receive.
            string status = ReadLine(net);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Header names match case-insensitively, and a repeated header keeps its last value.
            for (string line = ReadLine(net); line != ""; line = ReadLine(net))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }
            // The second token of the status line must start with 2: "HTTP/1.1 204 No Content"
            // passes, while "HTTP/1.1 404 Not Found" or a line without a code throws WebException.
            if (status.Split(' ').ElementAtOrDefault(1)?.StartsWith("2") != true)
            {
                throw new WebException("服务器返回：" + status);
            }
            string value;
            // -1 marks an unknown length, which Receive reads until the connection closes.
            contentLength = headers.TryGetValue("Content-Length", out value) ? long.Parse(value) : -1;
            chunked = headers.TryGetValue("Transfer-Encoding", out value) && value.Contains("chunked");
            return net;
        }

        /// <summary>
        /// 读回复体，按 Content-Length、分块或读到连接关闭
        /// </summary>
        private void Receive(Stream net, Stream output)
        {
            // total stays 0 for chunked or unknown-length replies, so their progress fraction
            // reports 0 while the byte counts still grow.
            long total = Math.Max(contentLength, 0), received = 0;
            // The loop runs once for plain replies. For chunked replies, the line read after each
            // chunk's data consumes its CRLF, and another chunk follows only when that line is
            // empty.
            do
            {
                // A chunk size line is hexadecimal, with any ";" extensions dropped: "1a;x=y"
                // means 26 bytes. For plain replies the single pass uses contentLength, where -1
                // copies to the end of the stream.
                long size = chunked ? Convert.ToInt64(ReadLine(net).Split(';')[0], 16) : contentLength;
                // A zero-size chunk ends a chunked body, and a Content-Length of 0 means there is
                // no body.
                if (size == 0)
                {
                    break;
                }
                // received sums the finished chunks, so progress within a chunk is added on top of
                // it.
                received += Copy(net, output, size, (count, speed) => DownloadProgressChanged?.Invoke(this, new DownloadEventArgs
                {
                    totalBytes = total,
                    bytesReceived = received + count,
                    ReceiveProgress = total > 0 ? (double)(received + count) / total : 0,
                    receiveSpeed = speed
                }));
            }
            while (chunked && ReadLine(net) == "");
        }

        /// <summary>
        /// 复制 length 个字节（小于 0 时复制到流尽），每块报告已复制的字节数与速度
        /// </summary>
        private static long Copy(Stream from, Stream to, long length, Action<long, double> progress)
        {
            var buffer = new byte[8192];
            var watch = Stopwatch.StartNew();
            long copied = 0;
            while (length < 0 || copied < length)
            {
                // Never asks for more than remains, so a fixed-length copy stops exactly at length
                // and leaves later bytes, such as the CRLF after a chunk, unread. The int cast is
                // bounded by the 8192-byte buffer.
                int count = from.Read(buffer, 0, (int)(length < 0 ? buffer.Length : Math.Min(buffer.Length, length - copied)));
                // End of stream is normal when copying to close. Short of a fixed length, it means
                // the connection dropped.
                if (count == 0)
                {
                    if (length < 0)
                    {
                        break;
                    }
                    throw new IOException("连接已断开");
                }
                to.Write(buffer, 0, count);
                copied += count;
                // Average bytes per second since the copy began, with elapsed time floored at 1 ms
                // to avoid dividing by zero. For example, 8192 bytes after 0.5 s gives 16384 B/s.
                progress(copied, copied / Math.Max(watch.Elapsed.TotalSeconds, 0.001));
            }
            return copied;
        }

        /// <summary>
        /// Reads one line byte by byte up to LF, dropping every CR, and decodes it as UTF-8. It
        /// throws if the connection ends before the LF.
        /// </summary>
        private static string ReadLine(Stream net)
        {
            var line = new List<byte>();
            for (int b = net.ReadByte(); b != '\n'; b = net.ReadByte())
            {
                if (b < 0)
                {
                    throw new IOException("连接已断开");
                }
                if (b != '\r')
                {
                    line.Add((byte)b);
                }
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }
    }
}
