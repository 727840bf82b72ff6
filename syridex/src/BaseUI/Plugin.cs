using BaseData;
using System.Collections.Generic;
using System.Linq;

namespace BaseUI
{
    /// <summary>
    /// 本机插件记录，保存在程序目录的 Plugin.json
    /// </summary>
    public static class Plugin
    {
        private static string RecordFile => AppUtility.StartupPath + "Plugin.json";

        private static List<SysPluginModel> Records => JsonObj.Load<List<SysPluginModel>>(RecordFile);

        public static SysPluginModel QueryPlugin(string softKey)
        {
            return Records.FirstOrDefault(x => x.SoftKey == softKey);
        }

        public static void DeletePlugin(string softKey)
        {
            JsonObj.Save(RecordFile, Records.Where(x => x.SoftKey != softKey).ToList());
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
