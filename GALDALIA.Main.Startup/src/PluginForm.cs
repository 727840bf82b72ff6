using System;
using GALDALIA.Plugin.Core;
using Newtonsoft.Json;

namespace GALDALIA.Main.Startup
{
    /// <summary>
    /// The host window standing for the page: what a plug-in sends the page is printed as
    /// "callback &lt;name&gt; &lt;json&gt;".
    /// </summary>
    public class PluginForm : CefPluginForm
    {
        public override void CallBackJsFunction(string jsFunctionName, object data)
        {
            Console.WriteLine("callback " + jsFunctionName + " " + JsonConvert.SerializeObject(data));
        }
    }
}
