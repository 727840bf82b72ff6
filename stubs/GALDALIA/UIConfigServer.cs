// Stands in for the UI-config server: holds the page's UI elements per tax number (loaded from
// UIConfig.json beside the host) and answers with those of the tax number asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.NetworkChannel;
using Newtonsoft.Json;

namespace GALDALIA.Stubs
{
    public class UIConfigServer : IHttpServerHelper
    {
        readonly Dictionary<string, List<Dictionary<string, string>>> elements = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, string>>>>(
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UIConfig.json")));

        public ResultModel GetUIElementsConfig(string taxNo, string channel, string channelcode, string productName)
        {
            if (!elements.TryGetValue(taxNo ?? "", out var list))
                return new ResultModel { ErrorMessage = "没有该税号的界面配置" };
            return new ResultModel { Success = true, Model = list.Select(e => (object)e.ToDictionary(p => p.Key, p => (object)p.Value)).ToArray() };
        }
    }
}
