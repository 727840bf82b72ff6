// Stands in for the UI-config server: holds the page's UI elements per tax number (loaded from
// UIConfig.json beside the host) and answers with those of the tax number asked for.
using System;
using System.Collections.Generic;
using System.IO;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.NetworkChannel;
using Newtonsoft.Json;

namespace GALDALIA.Stubs
{
    public class UIConfigServer : IHttpServerHelper
    {
        readonly Dictionary<string, Dictionary<string, object>[]> elements = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>[]>>(
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UIConfig.json")));

        public ResultModel GetUIElementsConfig(string taxNo, string channel, string channelcode, string productName)
        {
            if (!elements.TryGetValue(taxNo ?? "", out var list))
                return new ResultModel { ErrorMessage = "没有该税号的界面配置" };
            return new ResultModel { Success = true, Model = list };
        }
    }
}
