using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace GALDALIA.Main.Startup
{
    public static class Program
    {
        /// <summary>
        /// Starts the host, downloads the update when the settings name an update address, and
        /// serves page calls "&lt;PluginName&gt; &lt;Method&gt; [argument]", one per input line,
        /// printing each result as JSON.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
            var service = GlobalService.HostService;
            var host = service.Host;
            if (!string.IsNullOrEmpty(host.UpdateUrl))
                host.Logger.Info("下载更新：" + new HttpDownFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, host.UpdateFile), host.UpdateUrl, host.Version).DownProc());
            for (string line; (line = Console.ReadLine()) != null;)
                if (line.Trim() != "")
                    Serve(service, line);
        }

        static void Serve(PluginService service, string line)
        {
            try
            {
                Console.WriteLine(service.Call(line));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error " + (ex is TargetInvocationException ? ex.InnerException : ex).Message);
            }
        }
    }
}
