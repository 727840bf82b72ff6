/*
 * Builds one JSON list of the current user's installed plugins, each entry holding softKey,
 * softVer and softPath. Entries from the old client count only when their file exists. Plugins
 * found under this application's Plugin folder are added after them and replace any old entry with
 * the same softKey. Any error yields an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BaseData;

namespace BaseData
{
    public class PluginHandler
    {
        /// <summary>
        /// 获取当前账号存在的插件信息(老插件+新插件)
        /// </summary>
        public static string GetLocalExistPlugins()
        {
            try
            {
                //获取老插件信息
                var oldPluginStr = OldPluginHandler.GetCurrUserOldPlugins(false);
                var list1 = new List<object>();
                // Because false is passed, the already-imported flag is bypassed and old entries
                // appear on every call; only those with isExists true are kept.
                if (!string.IsNullOrWhiteSpace(oldPluginStr))
                {
                    var jarr = JsonObj.ParseArray(oldPluginStr);
                    foreach (var item1 in jarr)
                    {
                        var jobj = item1 as Dictionary<string, object>;
                        foreach (var item2 in jobj["plugins"] as ArrayList)
                        {
                            jobj = item2 as Dictionary<string, object>;
                            if (MdConvert.ToBoolean(jobj["isExists"], false))
                            {
                                var jsonPlugin = new
                                {
                                    softKey = jobj["softKey"],
                                    softVer = jobj["softVer"],
                                    softPath = jobj["pluginPath"]
                                };
                                list1.Add(jsonPlugin);
                            }
                        }
                    }
                }
                //获取新插件信息
                var dirBase = new DirectoryInfo(Path.Combine(AppUtility.StartupPath, "Plugin"));
                if (dirBase.Exists)
                {
                    // Each subfolder name is a softKey, and its own subfolders are versions. The
                    // newest version folder by creation time that directly holds at least one file
                    // is chosen. Example: with versions 1.0 and 2.0, where 2.0 is newer but empty,
                    // 1.0 is taken.
                    dirBase.GetDirectories().ToList().ForEach(dirChild =>
                   {
                       var listSort = dirChild.GetDirectories().OrderByDescending(x => x.CreationTime).ToList();
                       var dirName = "";
                       if (listSort != null && listSort.Count > 0)
                       {
                           listSort.RemoveAll(x => x.GetFiles().Length == 0);
                           if (listSort.Count > 0)
                           {
                               dirName = listSort[0].Name;
                           }
                       }
                       if (!string.IsNullOrWhiteSpace(dirName))
                       {
                           // A plugin from this folder wins over any old entry with the same
                           // softKey; that entry is removed before the new one is added.
                           if (list1.Exists(x => ((dynamic)x).softKey == dirChild.Name))
                           {
                               list1.RemoveAll(x => ((dynamic)x).softKey == dirChild.Name);
                           }
                           var jsonPlugin2 = new
                           {
                               softKey = dirChild.Name,
                               softVer = dirName,
                               softPath = Path.Combine(dirChild.FullName, dirName)
                           };
                           list1.Add(jsonPlugin2);
                       }
                   });
                }
                //返回插件信息
                return Newtonsoft.Json.JsonConvert.SerializeObject(list1);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
