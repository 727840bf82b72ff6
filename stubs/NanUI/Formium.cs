// Stand-in for NanUI's Formium (a WinForms window that hosts a Chromium page) and its
// ControlExtensions. No page is rendered: the start URL and LoadUrl are kept, the load events fire
// once the form is shown, each script sent to the page is kept in order and written to the console,
// and the page's calls reach the handlers through GlobalObject.Call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;

namespace NetDimension.NanUI
{
    public class Formium : Form
    {
        private readonly List<string> scripts = new List<string>();
        private bool shown;

        public Formium() : this(null, false)
        {
        }

        public Formium(string url, bool isShowSplash)
        {
            Url = url;
            Chromium = new BrowserCore(LoadPage);
        }

        protected BrowserCore Chromium { get; }

        /// <summary>The page the form shows: the start URL or the last one given to LoadUrl.</summary>
        public string Url { get; private set; }

        public bool IsLoading { get; private set; }

        public JSObject GlobalObject { get; } = new JSObject();

        public CfxLoadHandler LoadHandler => Chromium.LoadHandler;

        public CfxLifeSpanHandler LifeSpanHandler { get; } = new CfxLifeSpanHandler();

        public CfxDragHandler DragHandler { get; } = new CfxDragHandler();

        public CfxRequestHandler RequestHandler { get; } = new CfxRequestHandler();

        public CfxContextMenuHandler ContextMenuHandler { get; } = new CfxContextMenuHandler();

        public Image SplashImage { get; set; }

        public ImageLayout SplashImageLayout { get; set; }

        public Color SplashBackColor { get; set; }

        public int BorderSize { get; set; }

        /// <summary>The scripts sent to the page so far, in order.</summary>
        public IReadOnlyList<string> ExecutedScripts
        {
            get { lock (scripts) return scripts.ToArray(); }
        }

        public bool ExecuteJavascript(string code)
        {
            lock (scripts)
            {
                scripts.Add(code);
            }
            Console.WriteLine("javascript " + code);
            return true;
        }

        public void LoadUrl(string url)
        {
            Url = url;
            LoadPage();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            shown = true;
            LoadPage();
        }

        /// <summary>Loads the page once the form is shown: OnLoadStart, then OnLoadEnd.</summary>
        private void LoadPage()
        {
            if (!shown)
            {
                return;
            }
            IsLoading = true;
            LoadHandler.RaiseLoadStart(new CfxOnLoadStartEventArgs());
            IsLoading = false;
            LoadHandler.RaiseLoadEnd(new CfxOnLoadEndEventArgs(Chromium.Browser));
        }
    }

    public static class ControlExtensions
    {
        public static void RequireUIThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
