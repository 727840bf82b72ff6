using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALDALIA.Plugin.Core
{
    public interface IConfigsManagerPlugin
    {
        T ReadConfigValueByPath<T>(string pluginName, string fileName, string jsonPath);
    }

    public interface IUserConfigsManagerPlugin
    {
        IPluginHost Host { get; }
        T ReadConfigValueByPath<T>(string pluginName, string fileName, string jsonPath, string diskNo);
        bool ReplaceByPath<T>(string pluginName, string fileName, string jsonPath, T value, string diskNo);
        T ReadPluginConfig<T>(string pluginName, string fileName, string diskNo);
        bool CreatePluginConfig<T>(string pluginName, string fileName, T config, string diskNo);
    }

    /// <summary>
    /// Reads and writes the plug-ins' JSON config files by JSON path: system files in
    /// Addins/&lt;plugin&gt;/ beside the host, user files in Users/&lt;disk number&gt;/&lt;plugin&gt;/.
    /// A missing file or value reads as default.
    /// </summary>
    public class ConfigsManager : IConfigsManagerPlugin, IUserConfigsManagerPlugin
    {
        static readonly string root = AppDomain.CurrentDomain.BaseDirectory;

        public ConfigsManager(IPluginHost host)
        {
            Host = host;
        }

        public IPluginHost Host { get; }

        public T ReadConfigValueByPath<T>(string pluginName, string fileName, string jsonPath)
        {
            return Read<T>(FilePath(pluginName, fileName, null), jsonPath);
        }

        public T ReadConfigValueByPath<T>(string pluginName, string fileName, string jsonPath, string diskNo)
        {
            return Read<T>(FilePath(pluginName, fileName, diskNo), jsonPath);
        }

        public T ReadPluginConfig<T>(string pluginName, string fileName, string diskNo)
        {
            var path = FilePath(pluginName, fileName, diskNo);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        public bool CreatePluginConfig<T>(string pluginName, string fileName, T config, string diskNo)
        {
            Write(FilePath(pluginName, fileName, diskNo), JToken.FromObject(config));
            return true;
        }

        /// <summary>
        /// Sets the value at jsonPath; a "$.name" missing from the file (or a missing file) is added.
        /// </summary>
        public bool ReplaceByPath<T>(string pluginName, string fileName, string jsonPath, T value, string diskNo)
        {
            var path = FilePath(pluginName, fileName, diskNo);
            var config = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            var token = config.SelectToken(jsonPath);
            if (token != null)
                token.Replace(JToken.FromObject(value));
            else
                config[jsonPath.Substring(2)] = JToken.FromObject(value);
            Write(path, config);
            return true;
        }

        static string FilePath(string pluginName, string fileName, string diskNo)
        {
            return diskNo == null ? Path.Combine(root, "Addins", pluginName, fileName) : Path.Combine(root, "Users", diskNo, pluginName, fileName);
        }

        static T Read<T>(string path, string jsonPath)
        {
            var token = File.Exists(path) ? JToken.Parse(File.ReadAllText(path)).SelectToken(jsonPath) : null;
            return token == null ? default(T) : token.ToObject<T>();
        }

        static void Write(string path, JToken config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config.ToString());
        }
    }
}
