// Stands in for the error-report service the client sends failed sign-ins to: each report is
// appended to PluginLog.log beside the program instead.
using System;
using System.IO;

namespace PluginLog
{
    public static class LogMethod
    {
        private static readonly object fileLock = new object();

        public static void Send(string title, string content)
        {
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginLog.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {title}{Environment.NewLine}{content}{Environment.NewLine}");
            }
        }
    }
}
