/*
 * Shows the plug-in download list and hands plug-ins to its page as JSON through onDownProgress:
 * the one given at creation once the page loads, later ones through AddDownItem on the form Form()
 * returns, which is the last one created until a form closes.
 */
using BaseControl;
using BaseData;

namespace BaseUI.Forms
{
    /// <summary>
    /// 插件下载列表：要下载的插件经页面函数 onDownProgress 交给页面
    /// </summary>
    public class DownLoadList : FrmNoResize
    {
        private static DownLoadList frm;

        private DownLoadList(string url, int width, int height, SysPluginModel plugin) : base(url, width, height)
        {
            LoadHandler.OnLoadEnd += (s, e) => AddDownItem(plugin);
            FormClosed += (s, e) => frm = null;
        }

        public static DownLoadList CreateInstance(string url, int width, int height, SysPluginModel plugin)
        {
            return frm = new DownLoadList(url, width, height, plugin);
        }

        /// <summary>
        /// 已打开的下载列表，没有时为 null
        /// </summary>
        public static DownLoadList Form()
        {
            return frm;
        }

        public void AddDownItem(SysPluginModel plugin)
        {
            ExecuteJavascript("onDownProgress(" + plugin.ObjectToJSON() + ")");
        }
    }
}
