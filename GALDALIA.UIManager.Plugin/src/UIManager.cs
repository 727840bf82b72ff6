/*
 * Fetches UI element settings through the plugin's HTTP helper and groups them into a two-level
 * dictionary, keyed first by parent id and then by html id. Test calls GetUIElements with the
 * host's tax number and app name plus fixed channel values. Failures are logged rather than
 * thrown, so callers get an empty or partly filled dictionary.
 */
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Interface;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using System;
using System.Collections.Generic;


namespace GALDALIA.UIManager.Plugin
{
    /// <summary>
    /// 这是插件UIManager的主类
    /// </summary>
    [PluginExport(Name = "UIManager", Sort = 0, State = 0)]
    public class UIManager : CefPagePlugin, IUIManager
    {
        /// <summary>
        /// 插件测试方法
        /// </summary>
        public CefResponseMsg Test()
        {
            CefResponseMsg response = new CefResponseMsg();
            response.Success = true;
            // Success is set to true even when the lookup fails and the dictionary comes back
            // empty.
            response.Data = GetUIElements(this.Host.TaxNo, "cs", "123", this.Host.AppName);
            return response;
        }

        /// <summary>
        /// 获取一个UI操作元素列表
        /// </summary>
        public Dictionary<string, Dictionary<string, GALDALIA.Plugin.Entity.UIManager.UIElement>> GetUIElements(string taxNo, string channel, string channelcode, string productName)
        {
            Dictionary<string, Dictionary<string, GALDALIA.Plugin.Entity.UIManager.UIElement>> dict = new Dictionary<string, Dictionary<string, GALDALIA.Plugin.Entity.UIManager.UIElement>>();
            IHttpServerHelper helper = this.pluginDynamic.HttpServerHelper;
            // With no helper there is no request and no log entry, and the empty dictionary is
            // returned.
            if (null != helper)
            {
                try
                {
                    // A null channel or channel code is sent as an empty string.
                    var result = helper.GetUIElementsConfig(taxNo, string.IsNullOrEmpty(channel) ? "" : channel, string.IsNullOrEmpty(channelcode) ? "" : channelcode, productName);
                    if (result != null && result.Success)
                    {
                        // Only an object[] model is read; any other model type adds nothing and is
                        // not logged.
                        object[] list = result.Model as object[];
                        if (list != null)
                        {
                            foreach (var item in list)
                            {
                                // Items that are not string-keyed dictionaries are skipped
                                // silently.
                                System.Collections.Generic.Dictionary<string, object> entity = item as System.Collections.Generic.Dictionary<string, object>;
                                if (entity != null)
                                {
                                    var uiElement = new GALDALIA.Plugin.Entity.UIManager.UIElement();
                                    // A missing or null key becomes an empty string, so elements
                                    // without a parentId are grouped under the "" key.
                                    uiElement.CssID = entity.ContainsKey("cssId") && entity["cssId"] != null ? entity["cssId"].ToString() : string.Empty;
                                    uiElement.HtmlID = entity.ContainsKey("htmlId") && entity["htmlId"] != null ? entity["htmlId"].ToString() : string.Empty;
                                    uiElement.ImgUrl = entity.ContainsKey("imgUrl") && entity["imgUrl"] != null ? entity["imgUrl"].ToString() : string.Empty;
                                    uiElement.ParentID = entity.ContainsKey("parentId") && entity["parentId"] != null ? entity["parentId"].ToString() : string.Empty;
                                    uiElement.Text = entity.ContainsKey("text") && entity["text"] != null ? entity["text"].ToString() : string.Empty;
                                    uiElement.Visiability = entity.ContainsKey("visiability") && entity["visiability"] != null ? entity["visiability"].ToString() : string.Empty;
                                    if (!dict.ContainsKey(uiElement.ParentID))
                                    {
                                        dict.Add(uiElement.ParentID, new Dictionary<string, GALDALIA.Plugin.Entity.UIManager.UIElement>());
                                    }
                                    // Within one parent the first element for an html id wins: a
                                    // second "btnA" under "menu" is dropped.
                                    if (!dict[uiElement.ParentID].ContainsKey(uiElement.HtmlID))
                                    {
                                        dict[uiElement.ParentID].Add(uiElement.HtmlID, uiElement);
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // If result is null, the message ends at the colon because ErrorMessage
                        // reads as null.
                        this.Host.Logger?.Error("获取UI配置信息失败：" + result?.ErrorMessage);
                    }
                }
                catch (Exception ex)
                {
                    // Entries added before the exception stay in the dictionary that is returned.
                    this.Host.Logger?.Error("获取UI配置信息异常:", ex);
                }
            }

            return dict;
        }


        public UIManager()
        {

        }
    }
}
