using BaseData;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BaseUI
{
    /// <summary>
    /// 本机插件记录，保存在程序目录的 Plugin.json
    /// </summary>
    public static class Plugin
    {
        private static string RecordFile => AppUtility.StartupPath + "Plugin.json";

        private static List<SysPluginModel> Records => File.Exists(RecordFile) ? JsonConvert.DeserializeObject<List<SysPluginModel>>(File.ReadAllText(RecordFile)) : new List<SysPluginModel>();

        public static SysPluginModel QueryPlugin(string softKey)
        {
            return Records.FirstOrDefault(x => x.SoftKey == softKey);
        }

        public static void DeletePlugin(string softKey)
        {
            File.WriteAllText(RecordFile, JsonConvert.SerializeObject(Records.Where(x => x.SoftKey != softKey)));
        }
    }

    public static class PluginOperatorMethod
    {
        /// <summary>
        /// 插件存放的根目录（带分隔符）：插件在其下的 SavePath\插件标识\版本\ 中
        /// </summary>
        public static string SavePluginBasePath = AppUtility.StartupPath;
    }
}
