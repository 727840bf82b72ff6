/*
 * Shows images in a hosted web page. The form keeps the current image URL and a list of URLs and
 * passes both to the page's onReceiveImg script function, once when the page finishes loading and
 * again on each SetImgUrl after that. The list travels as a JSON string.
 */
using BaseControl;
using BaseData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace syridex.Forms
{
    public partial class ViewPic : FrmCanResize
    {
        private bool isLoaded;

        public string imgUrl { get; set; }
        public List<string> listUrl { get; set; }

        public ViewPic(string url, int width, int heigth, List<string> list) : base(url, width, heigth)
        {
            this.listUrl = list;
            InitializeComponent();

            this.LoadHandler.OnLoadEnd += new Chromium.Event.CfxOnLoadEndEventHandler(this.LoadHandler_OnLoadEnd);
            this.IsCanClose = false;
            this.MinimumSize = new Size(580, 430);

            // The maximum size is the working area of the screen the form is on at construction.
            var r = Screen.GetWorkingArea(this);
            this.MaximumSize = new Size(r.Width, r.Height);
        }

        /// <summary>
        /// 加载结束后动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            this.isLoaded = true;
            this.ExecuteJavascript("onReceiveImg('" + EscapeJs(imgUrl) + "','" + EscapeJs(JsonObj.Obj2Json(this.listUrl)) + "')");
        }

        public void SetImgUrl(string imgurl, int width, int heigth, List<string> list)
        {
            this.listUrl = list;
            imgUrl = imgurl;
            // Leaving the maximized state first lets the new width and height take effect. Before
            // loading ends only the fields change, and OnLoadEnd delivers them later.
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Width = width;
            this.Height = heigth;
            if (this.isLoaded)
            {
                this.ExecuteJavascript("onReceiveImg('" + EscapeJs(imgurl) + "','" + EscapeJs(JsonObj.Obj2Json<List<string>>(this.listUrl)) + "')");
            }
        }

        private static string EscapeJs(string value)
        {
            if (value == null) return "";
            // Backslashes are doubled first so the escapes added next are not doubled again, e.g.
            // it's becomes it\'s inside the single-quoted script literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
