using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Tests.Galdalia
{
    /// <summary>
    /// A fresh copy of the host as built beside these tests (same configuration), so its settings,
    /// disk and user files are one test's own. The browser it opens is a recorder.
    /// </summary>
    sealed class GaldaliaHost : IDisposable
    {
        static readonly string Built = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("GALDALIA.Main.Startup", "bin"));
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "galdalia-" + Guid.NewGuid().ToString("N"));

        /// <param name="disk">JSON merged into Disk.json.</param>
        /// <param name="settings">JSON merged into HostSettings.json.</param>
        public GaldaliaHost(string disk = null, string settings = null)
        {
            foreach (var file in Directory.GetFiles(Built, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Dir, file.Substring(Built.Length).TrimStart(Path.DirectorySeparatorChar));
                if (to.Contains($"{Path.DirectorySeparatorChar}Users{Path.DirectorySeparatorChar}") || to.Contains($"{Path.DirectorySeparatorChar}Logs{Path.DirectorySeparatorChar}"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            Patch("Disk.json", disk);
            Patch("HostSettings.json", settings);
            File.WriteAllText(Path.Combine(Dir, "browser.sh"), $"#!/bin/sh\necho \"$1\" >> '{Dir}/opened.txt'\n");
            Process.Start("chmod", $"+x '{Dir}/browser.sh'").WaitForExit();
        }

        public JObject Json(string file) => JObject.Parse(File.ReadAllText(Path.Combine(Dir, file)));

        /// <summary>Merges the JSON object into the file, writing it anew.</summary>
        public void Patch(string file, string json)
        {
            if (json == null)
                return;
            var path = Path.Combine(Dir, file);
            var config = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            config.Merge(JObject.Parse(json.Replace("TODAY", DateTime.Now.ToString("yyyy-MM-dd"))), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config.ToString());
        }

        /// <summary>A user config file of the disk's user.</summary>
        public string User(string file) => Path.Combine("Users", (string)Json("Disk.json")["DiskNo"], file);

        public string Log => string.Concat(Directory.GetFiles(Path.Combine(Dir, "Logs")).Select(File.ReadAllText));

        /// <summary>The URL the host opened in the browser, or null.</summary>
        public string Opened()
        {
            var path = Path.Combine(Dir, "opened.txt");
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(100);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        /// <summary>
        /// Starts the host and sends it the lines; a line "?text" waits for an output line starting
        /// with text. Returns the output lines once the input is closed and the host has ended.
        /// </summary>
        public List<string> Run(params string[] lines)
        {
            var start = new ProcessStartInfo("mono", "GALDALIA.Main.Startup.exe") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["BROWSER"] = Path.Combine(Dir, "browser.sh");
            // Xvfb now and then resets a client that connects right after another closed, as
            // libgdiplus does at start: a host that could not open the display starts again.
            for (int attempt = 1; ; attempt++)
            {
                var output = new List<string>();
                using (var host = Process.Start(start))
                {
                    try
                    {
                        var input = new StreamWriter(host.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
                        foreach (var line in lines)
                        {
                            if (!line.StartsWith("?"))
                                input.WriteLine(line);
                            else
                                for (string read = ""; read != null && !read.StartsWith(line.Substring(1));)
                                {
                                    var next = host.StandardOutput.ReadLineAsync();
                                    output.Add(read = next.Wait(30000) ? next.Result : null);
                                }
                        }
                        input.Close();
                    }
                    catch (IOException) when (attempt < 3)
                    {
                    }
                    for (string read; (read = host.StandardOutput.ReadLine()) != null;)
                        output.Add(read);
                    host.WaitForExit();
                    if (host.ExitCode == 0 || output.Any(l => l != null) || attempt == 3)
                        return output;
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
