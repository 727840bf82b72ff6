/*
 * Defines the machine-wide and per-user settings models, and the static stores that load and save
 * them as JSON through JsonObj. SysConfig keeps one file in the program folder and calls
 * JsonObj.Load on every GetSysConfig. UserConfig's file lives in the logged-in user's folder, so
 * GlobalUser.UserInfo must be set before it is used. UpdateConfig changes GlobalUser.userConfig in
 * place by property name, then writes the whole model back.
 */
using System;
using System.Collections.Generic;

namespace BaseData
{
    /// <summary>
    /// 客户端类型：直连，本机为工作站，经工作站上网，管理端（即时通讯经工作站）
    /// </summary>
    public enum ClientType
    {
        Normal = 0,
        WorkStation = 1,
        UseStation = 2,
        manager = 3
    }

    /// <summary>
    /// 代理类型；SOCKS5 与 Sock 同为 SOCKS5 代理
    /// </summary>
    public enum ProxyType
    {
        Sock = 0,
        Http = 1,
        /// <summary>
        /// SOCKS5 and Sock share the value 0, so a comparison against either matches. WebClient
        /// treats every type except Http as SOCKS5.
        /// </summary>
        SOCKS5 = Sock
    }

    /// <summary>
    /// 退出方式(1:完全退出,其它:最小化到系统托盘)
    /// </summary>
    public enum ExitType
    {
        Normal = 0,
        FangShiYi = 1
    }

    /// <summary>
    /// 本机配置
    /// </summary>
    public class SysConfigModel
    {
        /// <summary>
        /// Key into AppUtility.SoftNames, where only 0 and 1 have names.
        /// </summary>
        public int SoftType { get; set; }

        public ClientType clientType { get; set; }

        /// <summary>工作站地址 host:port</summary>
        public string StationAddress { get; set; } = "";

        /// <summary>本机作为工作站时绑定的地址 ip:port</summary>
        public string LocalServerAddress { get; set; } = "";

        public bool ClearCache { get; set; }

        public ProxyType Proxytype { get; set; }

        /// <summary>代理地址 host:port</summary>
        public string ProxyAddress { get; set; } = "";

        public bool AutoLogin { get; set; }
    }

    /// <summary>
    /// 本机配置，保存在程序目录的 SysConfig.json
    /// </summary>
    public static class SysConfig
    {
        private static string ConfigFile => AppUtility.StartupPath + "SysConfig.json";

        public static SysConfigModel GetSysConfig()
        {
            return JsonObj.Load<SysConfigModel>(ConfigFile);
        }

        public static bool SaveSysConfig(SysConfigModel model)
        {
            return JsonObj.Save(ConfigFile, model);
        }
    }

    /// <summary>
    /// 个人配置
    /// </summary>
    public class UserConfigModel
    {
        public ExitType Exittype { get; set; }

        /// <summary>聊天字体 字号,样式</summary>
        public string ChatFontStyle { get; set; } = "";

        /// <summary>悬浮窗位置 x,y</summary>
        public string FloatFrmLocation { get; set; } = "";

        /// <summary>悬浮窗大小 w,h</summary>
        public string FloatFrmSize { get; set; } = "";

        public bool TopMost { get; set; }

        public bool Twinkle { get; set; } = true;

        public bool Voice { get; set; } = true;

        public bool Shake { get; set; } = true;

        /// <summary>主窗体大小 w,h</summary>
        public string MainFormSize { get; set; } = "";

        public bool EscShow { get; set; }

        public int OpenNewTab { get; set; }

        public int ResCompViewType { get; set; }

        public bool FloatIcon { get; set; } = true;

        public bool CutImgLine { get; set; }

        /// <summary>是否已同步过旧版客户端的插件</summary>
        public bool IsAsyncOldPlugin { get; set; }
    }

    /// <summary>
    /// 当前用户的个人配置，按用户保存在 LantaLioData\User\&lt;Mdt&gt;\UserConfig.json
    /// </summary>
    public static class UserConfig
    {
        /// <summary>
        /// Resolved on each access, which also creates the user's folder. Reading it with no
        /// logged-in user throws.
        /// </summary>
        private static string ConfigFile => DirManage.Instance.GetSysDocDir(GlobalUser.UserInfo.Mdt) + "UserConfig.json";

        public static UserConfigModel GetConfig()
        {
            return JsonObj.Load<UserConfigModel>(ConfigFile);
        }

        public static void SaveConfig()
        {
            JsonObj.Save(ConfigFile, GlobalUser.userConfig);
        }

        /// <summary>
        /// 按属性名更新配置并保存；值转换为属性的类型，转换不了的保留原值
        /// </summary>
        public static void UpdateConfig(Dictionary<string, object> values)
        {
            UserConfigModel config = GlobalUser.userConfig;
            foreach (var item in values)
            {
                // Keys must be exact property names, case included; otherwise GetProperty yields
                // null and the loop throws.
                var property = typeof(UserConfigModel).GetProperty(item.Key);
                object old = property.GetValue(config, null);
                Type type = property.PropertyType;
                object value;
                // bool and string values go through their MdConvert helpers, with the current
                // value as the fallback. Every other property goes through ToInt32, and enums are
                // rebuilt with Enum.ToObject. For example, Exittype given 1 becomes
                // ExitType.FangShiYi.
                if (type == typeof(bool))
                {
                    value = MdConvert.ToBoolean(item.Value, (bool)old);
                }
                else if (type == typeof(string))
                {
                    value = MdConvert.ToString(item.Value, (string)old);
                }
                else
                {
                    int number = MdConvert.ToInt32(item.Value, Convert.ToInt32(old));
                    value = type.IsEnum ? Enum.ToObject(type, number) : number;
                }
                property.SetValue(config, value, null);
            }
            // Saved once after all keys are applied. A key that throws leaves the earlier ones
            // changed in memory but unsaved.
            SaveConfig();
        }
    }
}
