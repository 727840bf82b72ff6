using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GALDALIA.Plugin.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALDALIA.Main.Startup
{
    /// <summary>
    /// Starts the host window on its own UI thread, creates the [PluginExport] classes of the
    /// *.Plugin.dll assemblies beside the host, hands each its host and serves the page's calls.
    /// </summary>
    public class PluginService
    {
        readonly Dictionary<string, object> plugins = new Dictionary<string, object>();

        public PluginService()
        {
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Form = new PluginForm { Text = Host.AppName };
                var handle = Form.Handle;
                ready.Set();
                Application.Run(Form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.Plugin.dll"))
                foreach (var type in Assembly.LoadFrom(file).GetTypes())
                {
                    var export = type.GetCustomAttribute<PluginExportAttribute>();
                    if (export == null)
                        continue;
                    var plugin = Activator.CreateInstance(type);
                    // Set through dynamic so that a plug-in declaring its own Host gets that one.
                    ((dynamic)plugin).Host = Host;
                    if (plugin is CefPagePlugin page)
                    {
                        page.pluginDynamic = Host;
                        page.PluginForm = Form;
                    }
                    plugins[export.Name] = plugin;
                }
        }

        public PluginHost Host { get; } = new PluginHost();

        public PluginForm Form { get; private set; }

        /// <summary>
        /// Calls "&lt;PluginName&gt; &lt;Method&gt; [argument]": the argument goes as it is to a string
        /// parameter and as JSON to any other; a method of several parameters takes a JSON array of
        /// them. The result comes back as JSON.
        /// </summary>
        public string Call(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3);
            var plugin = plugins[words[0]];
            var method = plugin.GetType().GetMethod(words[1]) ?? throw new MissingMethodException(words[0], words[1]);
            var ps = method.GetParameters();
            var args = words.Length < 3 ? new object[ps.Length]
                : ps.Length > 1 ? JArray.Parse(words[2]).Select((a, i) => a.ToObject(ps[i].ParameterType)).ToArray()
                : ps.Select(p => p.ParameterType == typeof(string) ? words[2] : JsonConvert.DeserializeObject(words[2], p.ParameterType)).ToArray();
            return JsonConvert.SerializeObject(method.Invoke(plugin, args));
        }
    }
}
