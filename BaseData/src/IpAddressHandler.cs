/*
 * Finds the machine's usable IPv4 addresses and which local ports are taken. From these it builds
 * the address:port list that the local workstation service should bind to. It also converts such
 * an address to and from a dash-grouped hex code. GetUsedIPEndPoint is the shared snapshot behind
 * every port check, and GetUsingPortProcss maps a busy port to its owning process by reading
 * netstat output. The port defaults to 1080 and can be overridden by the WorkStation app setting,
 * and GetOrderIp writes its first choice back into SysConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;
using System.Configuration;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace BaseData
{
    public class IpAddressHandler
    {
        /// <summary>
        /// 得到真是本地网络的IP地址
        /// </summary>
        public static List<string> getRealIp()
        {
            List<string> list = new List<string>();
            // Mono has no WMI: there the IPv4 addresses of the running adapters are read instead.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    .Select(a => a.Address.ToString()).ToList();
            }

            // On Windows each adapter configuration from WMI is checked. It must have IP enabled,
            // and its service name, compared in lower case, must contain none of the listed
            // substrings.
            ManagementClass networkAdapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection networkAdapterCollection = networkAdapterConfiguration.GetInstances();
            foreach (ManagementObject networkAdapter in networkAdapterCollection)
            {
                string serviceName = networkAdapter["ServiceName"] as string;
                if ((bool)networkAdapter["IPEnabled"] && (!serviceName.ToLower().Contains("vmnetadapter") && !serviceName.ToLower().Contains("ppoe") && !serviceName.ToLower().Contains("bthpan") && !serviceName.ToLower().Contains("tapvpn") && !serviceName.ToLower().Contains("ndisip") && !serviceName.ToLower().Contains("sinforvnic")))
                {
                    // IPAddress holds both IPv4 and IPv6 entries. The dot test drops the IPv6
                    // ones. The first-part test drops 0.x.x.x addresses and any first part that is
                    // not a number, because MdConvert falls back to 0 for it.
                    string[] addresses = networkAdapter["IPAddress"] as string[];
                    if (addresses != null)
                    {
                        foreach (string ip in addresses)
                        {
                            if (ip != "0.0.0.0" && ip.Contains('.') && MdConvert.ToInt32(ip.Split('.')[0], 0) > 0)
                            {
                                list.Add(ip);
                            }
                        }
                    }
                }
                // Each WMI object is disposed as soon as it has been read, and the collection and
                // the class are disposed after the loop.
                networkAdapter.Dispose();
            }
            networkAdapterCollection.Dispose();
            networkAdapterConfiguration.Dispose();
            return list;
        }

        /// <summary>
        /// Collects every local endpoint in use: TCP listeners, UDP listeners and the local side of
        /// active TCP connections. Duplicates are kept, and callers compare only Port, so the
        /// address part does not matter.
        /// </summary>
        static IList<IPEndPoint> GetUsedIPEndPoint()
        {
            IPGlobalProperties ip = IPGlobalProperties.GetIPGlobalProperties();
            //获取所有监听的tcp
            IPEndPoint[] iPEndPoint1 = ip.GetActiveTcpListeners();
            //获取所有udp监听
            IPEndPoint[] iPEndPoint2 = ip.GetActiveUdpListeners();
            //获取所有活动tcp连接
            TcpConnectionInformation[] activeTcpConnections = ip.GetActiveTcpConnections();
            IList<IPEndPoint> _usedEndPoints = new List<IPEndPoint>();

            foreach (var item in iPEndPoint1)
            {
                _usedEndPoints.Add(item);
            }
            foreach (var item in iPEndPoint2)
            {
                _usedEndPoints.Add(item);
            }

            foreach (var item in activeTcpConnections)
            {
                _usedEndPoints.Add(item.LocalEndPoint);
            }
            return _usedEndPoints;
        }

        /// <summary>
        /// 获取一个没有被使用的端口
        /// </summary>
        public static int GetNoUsingPort(int port)
        {
            var _usedEndPoints = GetUsedIPEndPoint();

            // The snapshot is taken once, and the port is raised by one until no endpoint uses it.
            // For example, with 1080 and 1081 busy, a call with 1080 returns 1082. A port taken
            // after the snapshot is not seen.
            while (_usedEndPoints.Any(ip => ip.Port == port))
            {
                port = port + 1;
            }

            return port;
        }

        /// <summary>
        /// 判断是否占用了端口，以及占用了端口的名字
        /// </summary>
        public static bool IsUseProxyPort(ref string processName)
        {
            // Uses 1080 unless the WorkStation setting converts to a non-zero number; an error
            // while reading the setting keeps 1080.
            int port = 1080;
            int port2 = 0;
            try
            {
                port2 = MdConvert.ToInt32(ConfigurationManager.AppSettings["WorkStation"], 0);
            }
            catch (Exception)
            {

            }
            if (port2 != 0)
            {
                port = port2;
            }
            var _usedEndPoints = GetUsedIPEndPoint();
            // A busy port returns true even when no owning process is found, in which case
            // processName becomes null. An error during the lookup sets a fixed text meaning
            // "another program" instead.
            if (_usedEndPoints.Any(x => x.Port == port))
            {
                try
                {
                    var process = GetUsingPortProcss(port);
                    processName = process?.ProcessName;
                }
                catch (Exception)
                {
                    processName = "其它程序";
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// 端口是否占用
        /// </summary>
        public static bool IsUsePort(int port)
        {
            // The same check as IsUseProxyPort, but for the given port and without looking up the
            // owner.
            var _usedEndPoints = GetUsedIPEndPoint();
            // 存在进程占用端口  使用其它端口
            if (_usedEndPoints.Any(x => x.Port == port))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取可以绑定的IP列表
        /// </summary>
        public static List<string> GetOrderIp()
        {
            // The port is resolved the same way as in IsUseProxyPort: 1080, or the non-zero
            // WorkStation setting.
            var sysConfig = SysConfig.GetSysConfig();

            int port = 1080;
            int port2 = 0;
            try
            {
                port2 = MdConvert.ToInt32(ConfigurationManager.AppSettings["WorkStation"], 0);
            }
            catch (Exception)
            {

            }
            if (port2 != 0)
            {
                port = port2;
            }
            // If a process already holds the port, the one found through netstat is terminated so
            // that the service can bind the port. When no process is found, nothing is killed.
            var _usedEndPoints = GetUsedIPEndPoint();
            // 存在进程占用端口  
            if (_usedEndPoints.Any(x => x.Port == port))
            {
                var process = GetUsingPortProcss(port);//释放被其它进程占用的端口
                process?.Kill();

            }

            List<string> alist1 = IpAddressHandler.getRealIp();
            List<string> ipList = new List<string>();

            ipList.AddRange(alist1.Where(ip=>ip.StartsWith("192.168.1")));
            ipList.AddRange(alist1.Where(ip => ip.StartsWith("192.168")));
            ipList.AddRange(alist1.Where(ip => ip.StartsWith("192")));
            ipList.AddRange(alist1.FindAll(x=>!x.StartsWith("192")));
            // The host of a saved LocalServerAddress goes to the front and outranks the ordering
            // above. Its stored port is dropped, and the current port is appended to it as to all
            // the others.
            if (!string.IsNullOrEmpty(sysConfig.LocalServerAddress))
            {
                ipList.Insert(0, sysConfig.LocalServerAddress.Split(':')[0]);
            }
            ipList = ipList.Distinct().Select(x => x + ":" + port).ToList();

            if (ipList.Count > 0 && sysConfig.LocalServerAddress != ipList[0])
            {
                sysConfig.LocalServerAddress = ipList[0];
                SysConfig.SaveSysConfig(sysConfig);
            }
            return ipList;
        }

        /// <summary>
        /// 获取占用了端口的进程
        /// </summary>
        public static Process GetUsingPortProcss(int port)
        {
            // Runs netstat -ano in a hidden cmd shell and reads the output line by line. The exit
            // command ends the shell, so ReadLine finally returns null.
            Process Pro = new Process();
            Pro.StartInfo.FileName = "cmd.exe";
            Pro.StartInfo.UseShellExecute = false;
            Pro.StartInfo.RedirectStandardInput = true;
            Pro.StartInfo.RedirectStandardOutput = true;
            Pro.StartInfo.RedirectStandardError = true;
            Pro.StartInfo.CreateNoWindow = true;
            Pro.Start();
            Pro.StandardInput.WriteLine("netstat -ano");
            Pro.StandardInput.WriteLine("exit");
            Regex reg = new Regex("\\s+", RegexOptions.Compiled);
            string line = null;
            while ((line = Pro.StandardOutput.ReadLine()) != null)
            {
                line = line.Trim();
                // Only TCP rows are checked. Once whitespace is collapsed to commas, a row reads:
                // protocol, local address, remote address, state, PID. So field 1 is the local
                // endpoint and field 4 is the owning process id. The first row whose local port
                // matches wins, and null means no TCP row matched.
                if (line.StartsWith("TCP", StringComparison.OrdinalIgnoreCase))
                {
                    line = reg.Replace(line, ",");
                    var temp = line.Split(',');
                    if (temp[1].EndsWith(string.Format(":{0}", port)))
                    {
                        var found = Process.GetProcessById(int.Parse(temp[4]));
                        Pro.Close();
                        return found;
                    }
                }
            }
            Pro.Close();
            return null;
        }


        public static string EncryptIP(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return "";
            }
            List<byte> list1 = new List<byte>();
            var ipArr = ipAddress.Split(':')[0].Split('.');
            for (int i = 0; i < ipArr.Length; i++)
            {
                list1.Add((byte)int.Parse(ipArr[i]));

            }

            GetPortSplit(ipAddress.Split(':')[1], ref list1);
            var sbip = new StringBuilder();
            foreach (byte var in list1)
            {
                sbip.AppendFormat("{0:X2}", var);
            }

            string addr = System.Text.RegularExpressions.Regex.Replace(sbip.ToString(), "(\\w{4})", "$1-").Trim('-');

            return addr;
        }

        /// <summary>
        /// The port goes in two-digit pieces, the last one or two digits; a two-digit piece that
        /// starts with 0 is stored plus 100, so that 8001 and 801 stay apart.
        /// </summary>
        static void GetPortSplit(string portstr, ref List<byte> list)
        {
            // Recursion peels two digits off the front while more than two remain. Examples:
            // "1080" gives 10 and 80; "8001" gives 80 and 101; "801" gives 80 and 1; "100" gives
            // 10 and 0.
            if (portstr.Length > 2)
            {
                string temp = portstr.Substring(0, 2);
                list.Add((byte)(int.Parse(temp) + (temp[0] == '0' ? 100 : 0)));
                portstr = portstr.Substring(2, portstr.Length - 2);
                GetPortSplit(portstr, ref list);

            }
            else
            {
                list.Add((byte)(int.Parse(portstr) + (portstr.Length == 2 && portstr[0] == '0' ? 100 : 0)));
            }
        }

        /// <summary>
        /// 解析IP工作站地址 为正常IP地址
        /// </summary>
        public static string DecrptyIP(string ipAddress)
        {
            try
            {
                ipAddress = ipAddress.Replace("-", "");
                byte[] array = new byte[ipAddress.Length / 2];
                string addr = "";
                for (int i = 0; i < array.Length; i++)
                {
                    int int1 = Convert.ToInt32(ipAddress.Substring(i * 2, 2), 16);
                    array[i] = (byte)int1;
                    if (i < 4)
                    {
                        if (i == 3)
                        {
                            addr = addr + int1 + ":";

                        }
                        else
                        {
                            addr = addr + int1 + ".";

                        }
                    }
                    else
                    {
                        addr = addr + (int1 >= 100 ? (int1 - 100).ToString("00") : int1.ToString());

                    }
                }
                // Fewer than four bytes leave no colon. That case, and any parsing error, end in
                // the same exception asking for a correct workstation address.
                if (!addr.Contains(":"))
                {
                    throw new Exception("请输入正确的工作站服务器地址");
                }
                return addr;

            }
            catch (Exception)
            {
                throw new Exception("请输入正确的工作站服务器地址");
            }
        }

    }
}
