/*
 * Imports the plugin list of an older installed client. IsInstallSjb2017 finds that client through
 * the uninstall entries in the registry and returns the config.db next to its executable.
 * GetCurrUserOldPlugins then looks up the current user's data directory in that database, reads
 * the plugin and group tables from its data.db, and returns them as JSON. A flag in the user
 * config records that the import is done, so later calls with the default argument return an empty
 * string at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BaseData;
using System.Data;
using Microsoft.Win32;

namespace BaseData
{
    public class OldPluginHandler
    {
        /// <summary>
        /// {0} is filled with the database file path for each query.
        /// </summary>
        private const string OldDbConnStr = "Data Source={0};Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=100;Password=YOUR_DB_PASSWORD";

        /// <summary>
        /// 是否安装了旧版客户端，并取得其配置库路径
        /// </summary>
        public static bool IsInstallSjb2017(ref string configdbpath)
        {
            string path = "";
            // The uninstall key is opened in the registry view that matches the operating system's
            // bitness, so 64-bit entries are found on 64-bit Windows.
            using (RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (registryKey != null)
                {
                    // The first entry whose display name contains the given text is used, and the
                    // loop stops there.
                    foreach (string subKeyName in registryKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = registryKey.OpenSubKey(subKeyName))
                        {
                            var name = subKey.GetValue("DisplayName");
                            if (name != null && name.ToString().Contains("迈迪万企链"))
                            {
                                // The icon value may be missing, quoted or end in ",index".
                                path = (subKey.GetValue("DisplayIcon")?.ToString() ?? "").Split(',')[0].Trim('"');
                                break;
                            }
                        }
                    }
                }
            }
            // configdbpath is set only when both the icon file and the config.db beside it exist.
            // An empty path fails File.Exists, and the method returns false with configdbpath
            // unchanged.
            if (File.Exists(path))
            {
                var configPath = Path.Combine(Path.GetDirectoryName(path), "config.db");
                if (File.Exists(configPath))
                {
                    configdbpath = configPath;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 读取当前账号下的老版本插件信息
        /// </summary>
        /// <param name="isNeedJudgeAsync">是否需要判断同步过</param>
        public static string GetCurrUserOldPlugins(bool isNeedJudgeAsync = true)
        {
            try
            {
                // Passing false for isNeedJudgeAsync ignores the saved flag, so the list can be
                // read again.
                if (isNeedJudgeAsync&&GlobalUser.userConfig.IsAsyncOldPlugin)
                {
                    return "";
                }
                // Marks the import as done and saves the user config. This runs on every path that
                // ends normally, including when nothing was found, so a missing old client is not
                // searched for again.
                Action SetNoAsyncOldPlugin = () =>
                 {
                     GlobalUser.userConfig.IsAsyncOldPlugin = true;
                     UserConfig.SaveConfig();
                 };
                string configDbPath = "";
                if (!IsInstallSjb2017(ref configDbPath))
                {
                    SetNoAsyncOldPlugin();
                    return "";
                }

                string mydb = "";
                string selectlogin = "select * from md_loginduser";
                var dsloginuser = SQLiteHelper.Query(string.Format(OldDbConnStr, configDbPath), selectlogin);
                // The md_loginduser row for the current UserID supplies the old data directory;
                // when there is no such row, there is nothing to import.
                DataRow[] rows = dsloginuser.Tables[0].Select("UserID=" + GlobalUser.UserInfo.UserID);
                if (rows == null || rows.Length == 0)
                {
                    SetNoAsyncOldPlugin();
                    return "";
                }
                mydb = MdConvert.ToString(rows[0]["DataPath"], "");
                if (string.IsNullOrEmpty(mydb))
                {
                    // An empty DataPath falls back to mdata\<Mdt> under the user's Documents
                    // folder.
                    mydb = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\mdata\" + MdConvert.ToString(rows[0]["Mdt"], "") + "\\";
                }
                mydb = Path.Combine(mydb, "data.db");
                if (!File.Exists(mydb))
                {
                    SetNoAsyncOldPlugin();
                    return "";
                }
                var dsplugin = SQLiteHelper.Query(string.Format(OldDbConnStr, mydb), "select * from md_plugin");
                var dsplugingroup = SQLiteHelper.Query(string.Format(OldDbConnStr, mydb), "select * from md_plugin_group");
                var dsuserconfig = SQLiteHelper.Query(string.Format(OldDbConnStr, mydb), "select * from md_userconfig");

                var plist = new List<object>();
                if (dsplugingroup.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow prow in dsplugingroup.Tables[0].Rows)
                    {
                        // A group is keyed by its GroupID, or by its ID when GroupID is zero or
                        // cannot be converted. Plugins are matched to the group through their own
                        // GroupID column.
                        var groupID = MdConvert.ToInt32(prow["GroupID"], 0) == 0 ? MdConvert.ToInt32(prow["ID"], 0) : MdConvert.ToInt32(prow["GroupID"], 0);
                        List<object> listPlugin = new List<object>();
                        dsplugin.Tables[0].Select("GroupID=" + groupID).ToList().ForEach(drow =>
                        {
                            bool isExists = false;
                            string pluginPath = "";
                            // The plugin root is the pluginpath from the first md_userconfig row
                            // when it is set; otherwise it is a Plugin folder next to config.db.
                            if (dsuserconfig.Tables[0].Rows.Count > 0 && !string.IsNullOrWhiteSpace(MdConvert.ToString(dsuserconfig.Tables[0].Rows[0]["pluginpath"], "")))
                            {
                                pluginPath = MdConvert.ToString(dsuserconfig.Tables[0].Rows[0]["pluginpath"], "");
                            }
                            else
                            {
                                pluginPath = Path.Combine(Path.GetDirectoryName(configDbPath), "Plugin");
                            }
                            // A plugin with a four-character GUID is started through pgrun.exe in
                            // its version folder; any other plugin uses the file name from its
                            // stored PluginPath. isExists reports whether that file is present,
                            // and the JSON carries the file's folder, not the file itself.
                            if (drow["GUID"].ToString().Length == 4)
                            {
                                pluginPath = Path.Combine(pluginPath, drow["GUID"].ToString(), MdConvert.ToString(drow["Version"], ""), "pgrun.exe");
                            }
                            else
                            {
                                pluginPath = Path.Combine(pluginPath, drow["GUID"].ToString(), MdConvert.ToString(drow["Version"], ""), Path.GetFileName(MdConvert.ToString(drow["PluginPath"], "")));
                            }
                            if (File.Exists(pluginPath))
                            {
                                isExists = true;
                            }
                            var jsonPlugin = new
                            {
                                guid = drow["GUID"],
                                softKey = drow["SoftID"],
                                softVer = drow["Version"],
                                pluginPath = Path.GetDirectoryName(pluginPath),
                                isExists = isExists
                            };
                            listPlugin.Add(jsonPlugin);
                        });
                        var jsonGroup = new
                        {
                            groupName = prow["GroupName"],
                            plugins = listPlugin
                        };
                        plist.Add(jsonGroup);
                    }
                }
                // The flag is set only after a complete read. An exception skips it and returns an
                // empty string, so the import is tried again next time.
                SetNoAsyncOldPlugin();
                return Newtonsoft.Json.JsonConvert.SerializeObject(plist);
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
