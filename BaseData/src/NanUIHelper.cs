using Chromium.Remote;
using Chromium.Remote.Event;
using System;
using System.Text.RegularExpressions;

namespace BaseData
{
    public static class NanUIHelper
    {
        /// <summary>
        /// 页面值转为 .NET 值：bool、int、uint、double 或 string；undefined、null、数组与对象为 null
        /// </summary>
        public static object GetValue(this CfrV8Value value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.IsBool)
            {
                return value.BoolValue;
            }
            if (value.IsInt)
            {
                return value.IntValue;
            }
            if (value.IsUint)
            {
                return value.UintValue;
            }
            if (value.IsDouble)
            {
                return value.DoubleValue;
            }
            if (value.IsString)
            {
                return value.StringValue;
            }
            return null;
        }
    }

    public static class NanUIData
    {
        /// <summary>
        /// 页面传来的插件 {BaseFile, SoftKey, Version, SavePath}
        /// </summary>
        public static SysPluginModel GetPlugin(CfrV8HandlerExecuteEventArgs e)
        {
            CfrV8Value value = e.Arguments[0];
            return new SysPluginModel
            {
                BaseFile = MdConvert.ToString(value.GetValue("BaseFile").GetValue(), ""),
                SoftKey = MdConvert.ToString(value.GetValue("SoftKey").GetValue(), ""),
                Version = MdConvert.ToString(value.GetValue("Version").GetValue(), ""),
                SavePath = MdConvert.ToString(value.GetValue("SavePath").GetValue(), "")
            };
        }
    }

    public static class HtmlHelper
    {
        /// <summary>
        /// 页面是否正常加载：有 body
        /// </summary>
        public static bool IsLoadNormal(string html)
        {
            return !string.IsNullOrWhiteSpace(html) && html.IndexOf("<body", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public static class SpecChar
    {
        /// <summary>
        /// 去掉文件名中不能有的字符
        /// </summary>
        public static string ReplaceSpecChar(string name)
        {
            return Regex.Replace(name ?? "", "[\\\\/:*?\"<>|\\x00-\\x1f]", "");
        }
    }
}
