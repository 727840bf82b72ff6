/*
 * Hosts a NanUI/Chromium browser window and exposes a set of native functions to the page's
 * JavaScript through GlobalObject, so the page can drive the window, the clipboard, files,
 * dialogs, plugins, messages and the shared user state in GlobalUser and SysConfig. The
 * two-argument constructor wires everything: browser handlers for popups, drag, load, context menu
 * and keys, the script functions, and the form's close, resize and visibility events. Script calls
 * arrive as CfrV8HandlerExecuteEventArgs, whose arguments are converted with NanUIHelper.GetValue
 * and MdConvert and whose results go back through SetReturnValue, often as small arrays with a 1/0
 * flag first. In the other direction, window state changes and ShowInfo call page functions such
 * as onChangeState and onShowInfo through ExecuteJavascript, so pages must define them.
 */
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using NetDimension.NanUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace BaseControl
{
    /// <summary>
    /// 添加Nan
    /// </summary>
    public class BaseNanUI : Formium
    {
        bool isUseNanUI = false;
        bool isClose = false;
        bool isNeedReload = false;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// When true, the browser's right-click menu is emptied for every frame; sub-frames lose
        /// the menu regardless of this flag.
        /// </summary>
        public bool HideContextMenu
        {
            get;
            set;
        }

        /// <summary>
        /// Remembers the last window state other than Minimized, updated on every size change, so
        /// callers can tell whether a minimized window was normal or maximized before.
        /// </summary>
        public System.Windows.Forms.FormWindowState FormState { get; set; }
        /// <summary>
        /// When false, closing the window only hides it, and showing it again recenters it on the
        /// primary screen.
        /// </summary>
        public bool IsCanClose { get; set; } = true;

        /// <summary>
        /// Holds the file paths of the most recent drag that entered the browser; it is replaced on
        /// each drag enter and emptied after GetDragFiles reads it.
        /// </summary>
        private List<string> ListDragFiles { get; set; } = new List<string>();

        private string[] importantMimeType = new string[] { "text/html", "application/javascript" };

        /// <summary>
        /// Only this constructor registers the browser handlers, the script functions and the
        /// splash background; the designer setup must run before InitializeEvents, which hooks
        /// events on the base form.
        /// </summary>
        public BaseNanUI(string url, bool isenablednanui) : base(url, isenablednanui)
        {
            this.isUseNanUI = isenablednanui;
            InitializeComponent();
            InitializeEvents();
            base.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
            base.DragHandler.OnDragEnter += DragHandler_OnDragEnter;
            // The splash image is chosen on Load, when the form's Width is known, since SetWaitBg
            // compares it with the image width.
            this.Load += (s, e) =>
            {
                SetWaitBg();
            };
        }

        /// <summary>
        /// Runs only the designer setup; no browser handlers or script functions are registered on
        /// this path.
        /// </summary>
        public BaseNanUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs only the designer setup, like the parameterless constructor; the handlers and
        /// script functions are wired only by the (string, bool) constructor.
        /// </summary>
        public BaseNanUI(string initialUrl)
        {
            InitializeComponent();
        }

        /// <summary>
        /// A fresh list is assigned on every drag enter, so a drag without files leaves the list
        /// empty instead of keeping the previous drag's paths.
        /// </summary>
        private void DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs e)
        {
            ListDragFiles = new List<string>();
            if (e.DragData.IsFile)
            {
                e.DragData.GetFileNames(ListDragFiles);
            }
        }

        /// <summary>
        /// Returns a copy of the dragged file paths and then clears the stored list, so each drag's
        /// files are handed out once; a second call before the next drag returns an empty list.
        /// </summary>
        public List<string> GetDragFiles()
        {
            List<string> files = new List<string>();
            this.ListDragFiles.ForEach(file =>
            {
                files.Add(file);
            });
            this.ListDragFiles.Clear();
            return files;
        }


        /// <summary>
        /// Every popup, such as a link with target=_blank or window.open, is sent to
        /// AppUtility.OpenUrl, and returning true tells CEF to cancel creating its own popup
        /// window.
        /// </summary>
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            BaseData.AppUtility.OpenUrl(e.TargetUrl);
            e.SetReturnValue(true);
        }

        /// <summary>
        /// 显示背景图
        /// </summary>
        private void SetWaitBg()
        {
            // If FormWaitBg supplies a background for this form type it is used and the built-in
            // wait image is skipped.
            if (FormWaitBg.SetBg(this.GetType().Name, this, 1f, 1f))
            {
                return;
            }
            // Any failure while setting the splash image is swallowed, so the window still opens
            // without a background.
            try
            {
                // An image wider than the form is zoomed to fit; otherwise the designer's Center
                // layout stays.
                if (global::BaseControl.Properties.Resources.wait.Width > this.Width)
                {
                    this.SplashImageLayout = ImageLayout.Zoom;
                }
                if (SysConfig.GetSysConfig().SoftType == 0)
                {
                    this.SplashImage = global::BaseControl.Properties.Resources.wait;
                }
                else
                {
                    this.SplashImage = global::BaseControl.Properties.Resources.wait;
                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitializeEvents()
        {
            // Double buffering and user painting are enabled before the browser handlers are
            // hooked, to reduce flicker while the page draws.
            this.DoubleBuffered = true;
            base.SetStyle(
               ControlStyles.UserPaint |
               ControlStyles.AllPaintingInWmPaint |
                      ControlStyles.DoubleBuffer, true);
            base.UpdateStyles();
            base.LoadHandler.OnLoadStart += LoadHandler_OnLoadStart;
            base.RequestHandler.OnResourceLoadComplete += RequestHandler_OnResourceLoadComplete;
            base.Chromium.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            base.ContextMenuHandler.OnBeforeContextMenu += ContextMenuHandler_OnBeforeContextMenu;
            base.Chromium.KeyboardHandler.OnKeyEvent += KeyboardHandler_OnKeyEvent;
            // Each AddFunction call exposes a function of that name to the page's script; the
            // string is the name the page must call, and its handler runs in this form instance.
            base.GlobalObject.AddFunction("closeWindow").Execute += CloseForm;
            base.GlobalObject.AddFunction("openFrm").Execute += OpenForm;
            base.GlobalObject.AddFunction("exitSys").Execute += ExitSys;
            base.GlobalObject.AddFunction("hideFrm").Execute += HideFrm;
            base.GlobalObject.AddFunction("getInfo").Execute += GetInfo;
            base.GlobalObject.AddFunction("minFrm").Execute += MinFrm;
            base.GlobalObject.AddFunction("maxFrm").Execute += MaxFrm;
            base.GlobalObject.AddFunction("normalFrm").Execute += NormalFrm;
            base.GlobalObject.AddFunction("executeFun").Execute += ExecuteFrm;           
            base.GlobalObject.AddFunction("GetClipperPath").Execute += GetClipperPath;
            base.GlobalObject.AddFunction("emit").Execute += emit;
            // Returns 1 when GlobalUser.IsOnline is set and 0 otherwise, as an integer rather than
            // a boolean.
            base.GlobalObject.AddFunction("GetOnline").Execute += (s, e) =>
            {
                e.SetReturnValue(CfrV8Value.CreateInt(GlobalUser.IsOnline ? 1 : 0));
            };
            base.GlobalObject.AddFunction("PasteClipboard").Execute += PasteClipboard;
            base.GlobalObject.AddFunction("SaveClipboard").Execute += SaveClipboard;
            base.GlobalObject.AddFunction("GetPersonalConfig").Execute += GetPersonalConfig;
            base.GlobalObject.AddFunction("SetPersonalConfig").Execute += SetPersonalConfig;
            base.GlobalObject.AddFunction("SelectFile").Execute += SelectFile;
            base.GlobalObject.AddFunction("SelectDir").Execute += SelectDir;
            base.GlobalObject.AddFunction("ViewFile").Execute += ViewFile;
            base.GlobalObject.AddFunction("ViewFileByKey").Execute += ViewFileByKey;
            base.GlobalObject.AddFunction("SendMsg").Execute += SendMessage;
            base.GlobalObject.AddFunction("SaveAsFile").Execute += SaveAsFile;
            base.GlobalObject.AddFunction("MsgIsCanSend").Execute += MsgIsCanSend;
            base.GlobalObject.AddFunction("SetDebug").Execute += SetDebug;
            base.GlobalObject.AddFunction("ViewImg").Execute += ViewImage;
            base.GlobalObject.AddFunction("Rendered").Execute += Rendered;
            base.GlobalObject.AddFunction("AsyncOldPlugins").Execute += AsyncOldPlugins;
            this.GlobalObject.AddFunction("OpenPlugin").Execute += OpenPlugin;
            this.GlobalObject.AddFunction("downloadPlugin").Execute += downloadPlugin;
            this.GlobalObject.AddFunction("LocalPluginExists").Execute += LocalPluginExists;
            this.GlobalObject.AddFunction("OpenLocalPlugin").Execute += OpenLocalPlugin;
            this.GlobalObject.AddFunction("GetLocalPlugin").Execute += GetLocalPlugin;
            this.GlobalObject.AddFunction("IsDownLoadFile").Execute += IsDownLoadFile;
            // Closing, resizing and visibility changes are hooked here so the page is kept
            // informed of the window's state through onChangeState.
            this.FormClosing += BaseNanUI_FormClosing;
            this.SizeChanged += BaseNanUI_SizeChanged;
            this.VisibleChanged += BaseNanUI_VisibleChanged;
            base.GlobalObject.AddFunction("GetSysConfig").Execute += GetSysConfig;
            //cf直接粘贴
            GlobalObject.AddFunction("GetClipboardInfo").Execute += GetClipboardInfo;
        }

        /// <summary>
        /// Simulates Ctrl+V on the UI thread via Invoke, so whatever control has focus receives a
        /// paste; nothing is returned to the script.
        /// </summary>
        private void GetClipboardInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Invoke((Action)(() =>
            {
                SendKeys.SendWait("^v");
            }));
        }

        /// <summary>
        /// 系统配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetSysConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the whole SysConfig object serialized to JSON text, which the page has to
            // parse itself.
            e.SetReturnValue(JsonConvert.SerializeObject(SysConfig.GetSysConfig()));
        }

        private void IsDownLoadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The key from the page is URL-decoded before lookup; the result is 1 only when a
            // record exists and its file is still on disk, and 0 for a missing record or a deleted
            // file.
            string path = FileRecord.GetRecord(HttpUtility.UrlDecode(e.Arguments[0].StringValue));
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                e.SetReturnValue(CfrV8Value.CreateInt(1));
                return;
            }
            e.SetReturnValue(CfrV8Value.CreateInt(0));
        }

        /// <summary>
        /// 查看文件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // An existing file is opened; otherwise the path is handed to AppUtility.OpenSelFile.
            string path = e.Arguments[0].StringValue;
            if (File.Exists(path))
            {
                AppUtility.OpenFile(path);
            }
            else
            {
                AppUtility.OpenSelFile(path);
            }

        }
        /// <summary>
        /// 查看文件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewFileByKey(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Unlike IsDownLoadFile, the key is looked up as given without URL decoding; when no
            // record exists nothing happens and no value is returned.
            string path = FileRecord.GetRecord(e.Arguments[0].StringValue);
            if (!string.IsNullOrEmpty(path))
            {
                if (File.Exists(path))
                {
                    AppUtility.OpenFile(path);
                }
                else
                {
                    AppUtility.OpenSelFile(path);
                }
            }
        }

        private void RequestHandler_OnResourceLoadComplete(object sender, CfxOnResourceLoadCompleteEventArgs e)
        {
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the chosen path, or an empty string when the dialog is cancelled.
            OpenFileDialog open = new OpenFileDialog();
            string path = "";
            if (open.ShowDialog() == DialogResult.OK)
            {
                path = open.FileName;
            }
            e.SetReturnValue(CfrV8Value.CreateString(path));
        }

        private void SelectDir(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string path = "";
            // The optional first argument becomes the folder the dialog starts in; with no
            // argument an empty start path is passed.
            if (e.Arguments.Length > 0)
            {
                path = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            }
            path = SysDialog.SelectFolder("选择目录", path);
            e.SetReturnValue(CfrV8Value.CreateString(path));
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // Every finished load resets the zoom level to 0, CEF's default scale, so zoom never
            // carries over between pages.
            Chromium.BrowserHost.ZoomLevel = 0.0d;
            // A reload happens only when isNeedReload is set and RefreshCount is within
            // MaxRefreshCount; with the defaults 1 and 3, reloads can happen while the count is 1,
            // 2 and 3, so at most three, after which the flag is reset.
            if (isNeedReload && RefreshCount <= MaxRefreshCount)
            {
                e.Browser.Reload();
                RefreshCount++;
                isNeedReload = false;
            }
        }

        private void Vs_Visit(object sender, CfxStringVisitorVisitEventArgs e)
        {
            if (!HtmlHelper.IsLoadNormal(e.String))
            {
                base.Chromium.Browser.Reload();
            }
        }

        /// <summary>
        /// 复制到粘贴板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveClipboard(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Copies the first argument to the clipboard as text; unlike PasteClipboard, an
            // exception here is not caught.
            Clipboard.SetText(MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), ""));
        }

        /// <summary>
        /// 获取剪贴板复制的信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetClipperPath(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // When files are on the clipboard their paths are joined with commas, for example
            // "C:\a.txt,C:\b.txt"; otherwise an empty string is returned.
            if (Clipboard.ContainsFileDropList())
            {
                e.SetReturnValue(string.Join(",", Clipboard.GetFileDropList().Cast<string>()));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateString(""));
            }
        }

        /// <summary>
        /// 粘贴到剪贴板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasteClipboard(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns a two-slot array: [1] when the text was placed on the clipboard, or [0,
            // error message] when it failed; the second slot stays unset on success.
            CfrV8Value value = CfrV8Value.CreateArray(2);
            try
            {
                Clipboard.SetText(MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), ""));
                value.SetValue(0, CfrV8Value.CreateInt(1));
            }
            catch (Exception msg)
            {
                value.SetValue(0, CfrV8Value.CreateInt(0));
                value.SetValue(1, CfrV8Value.CreateString(msg.Message));
            }
            e.SetReturnValue(value);
        }

        /// <summary>
        /// 加载前处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadStart(object sender, CfxOnLoadStartEventArgs e)
        {
            // The web proxy and the Web API proxy are applied at the start of every page load,
            // before its requests go out.
            BaseData.AppUtility.SetWebProxy();
            //路由设置代理
            BaseData.AppUtility.SetWebAPIProxy();
        }

        /// <summary>
        /// 异步获取旧的插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AsyncOldPlugins(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns [0, ""] when there are no old plugins and [1, text] otherwise, so the page
            // can test the flag before using the text.
            string str = OldPluginHandler.GetCurrUserOldPlugins(true);
            CfrV8Value value = CfrV8Value.CreateArray(2);
            value.SetValue(0, CfrV8Value.CreateInt(string.IsNullOrEmpty(str) ? 0 : 1));
            value.SetValue(1, CfrV8Value.CreateString(str));
            e.SetReturnValue(value);
        }

        /// <summary>
        /// 设置个人配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetPersonalConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only keys whose names match properties of UserConfigModel are copied from the page's
            // object; other keys are ignored, and when none match the config is not updated at
            // all.
            CfrV8Value result = e.Arguments[0];
            Dictionary<string, object> dicInfo = new Dictionary<string, object>();
            ReflectPro.GetModelProperty<UserConfigModel>(new UserConfigModel()).ForEach(str =>
            {
                if (result.HasValue(str))
                {
                    dicInfo.Add(str, NanUIHelper.GetValue(result.GetValue(str)));
                }
            });
            if (dicInfo.Count > 0)
            {
                UserConfig.UpdateConfig(dicInfo);
            }
        }

        /// <summary>
        /// 获取个人配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetPersonalConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Builds a read-only object from the current user config; EscShow is sent as 1/0 while
            // TopMost, Twinkle, Voice, Shake and FloatIcon stay booleans, and Exittype is sent as
            // its enum integer.
            CfrV8Value ob = CfrV8Value.CreateObject(new CfrV8Accessor());
            ob.SetValue("Exittype", CfrV8Value.CreateInt((int)BaseData.GlobalUser.userConfig.Exittype), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("ChatFontStyle", CfrV8Value.CreateString(BaseData.GlobalUser.userConfig.ChatFontStyle), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("FloatFrmLocation", CfrV8Value.CreateString(BaseData.GlobalUser.userConfig.FloatFrmLocation), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("TopMost", CfrV8Value.CreateBool(BaseData.GlobalUser.userConfig.TopMost), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("Twinkle", CfrV8Value.CreateBool(BaseData.GlobalUser.userConfig.Twinkle), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("Voice", CfrV8Value.CreateBool(BaseData.GlobalUser.userConfig.Voice), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("Shake", CfrV8Value.CreateBool(BaseData.GlobalUser.userConfig.Shake), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("MainFormSize", CfrV8Value.CreateString(BaseData.GlobalUser.userConfig.MainFormSize), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("EscShow", CfrV8Value.CreateInt(BaseData.GlobalUser.userConfig.EscShow ? 1 : 0), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("OpenNewTab", CfrV8Value.CreateInt(BaseData.GlobalUser.userConfig.OpenNewTab), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("ResCompViewType", CfrV8Value.CreateInt(BaseData.GlobalUser.userConfig.ResCompViewType), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            ob.SetValue("FloatIcon", CfrV8Value.CreateBool(BaseData.GlobalUser.userConfig.FloatIcon), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            e.SetReturnValue(ob);
        }


        private void ViewImage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Expects five arguments: image URL, save URL, selected index, image count and an
            // array of image URLs; non-numeric index or count become 0.
            string url = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            string saveUrl = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            //当前的图片信息
            int SelIndex = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[2]), 0);
            int MaxImgCount = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[3]), 0);
            //图片信息数组
            List<string> photoList = new List<string>();
            // A fifth argument that is not an array gives an empty photo list instead of an error.
            if (e.Arguments[4].IsArray)
            {
                CfrV8Value photoListValue = e.Arguments[4];
                for (int i = 0; i < photoListValue.ArrayLength; i++)
                {
                    photoList.Add(MdConvert.ToString(NanUIHelper.GetValue(photoListValue.GetValue(i)), ""));

                }
            }
            GlobalDelegate.Instance.ViewImg(url,
                saveUrl,
                SelIndex,
                MaxImgCount, photoList);
        }

        private void SetDebug(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Sets the shared GlobalUser flag, which turns on the F12 and F5 keys in
            // KeyboardHandler_OnKeyEvent for every window, and it stays on.
            GlobalUser.IsCanDebug = true;
        }

        private void MsgIsCanSend(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string msg = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            //消息不能超过2K
            if (Encoding.Default.GetByteCount(msg) > 2000)
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
                return;
            }
            e.SetReturnValue(CfrV8Value.CreateInt(1));
        }

        private void BaseNanUI_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding the form tells the page through onChangeState('hide'), matching the states
            // sent from SizeChanged.
            if (!this.Visible)
            {
                //新增对隐藏窗体时触发事件
                ExecuteJavascript("onChangeState('hide')");
            }
            // A window that only hides on close is centered on the primary screen each time it
            // becomes visible; with a 1920x1040 working area and an 800x600 form, Left is 560 and
            // Top is 220.
            if (this.Visible && !IsCanClose)
            {
                Size size = Screen.PrimaryScreen.WorkingArea.Size;
                this.Left = (size.Width - this.Width) / 2;
                this.Top = (size.Height - this.Height) / 2;

            }
        }

        /// <summary>
        /// 图片另存为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveAsFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Special characters are replaced in the suggested name, and the second argument
            // becomes an extension with a leading dot, so "photo" and "png" suggest "photo.png".
            string filename = SpecChar.ReplaceSpecChar(MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), ""));
            string type = "." + MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            if (string.IsNullOrWhiteSpace(filename))
            {
                // A blank name falls back to a timestamped name, so the dialog always has a
                // suggestion.
                filename = "mdbox_" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }
            filename = filename + type;
            string url = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), "");
            // The user's choice replaces the suggested name; cancelling returns an empty name and
            // the method ends without downloading.
            filename = SysDialog.SelectSaveFile(filename, "所有文件(*.*)|*.*");
            if (string.IsNullOrWhiteSpace(filename))
            {
                return;
            }
            // If the chosen path has no extension, the type is appended again, so "C:\x\pic"
            // becomes "C:\x\pic.png".
            if (string.IsNullOrWhiteSpace(Path.GetExtension(filename)))
            {
                filename = filename + type;
            }
            if (!string.IsNullOrWhiteSpace(filename))
            {
                // The download runs on a background task, so the script call returns at once with
                // no result; when the file exists afterwards it is shown with
                // AppUtility.OpenSelFile, and any exception is swallowed.
                Task.Factory.StartNew(() =>
                 {
                     try
                     {
                         WebAPI.GetClient(1800000, true).DownloadFile(url, filename);
                         if (File.Exists(filename))
                         {
                             AppUtility.OpenSelFile(filename);
                         }
                     }
                     catch (Exception ex)
                     {
                     }
                 });
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string sendid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");//发送人
            string msg = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");//消息
            string toid = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), "");//接收人
            string temp = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[3]), "");//临时标记
            string backid = "";
            // backid is filled by the send call through ref and passed back to the page with the
            // outcome.
            bool iscanSend = CCP.CCPCall.instance.sendInstanceTextMessage(sendid, toid, msg, ref backid);
            // Returns [1 or 0 for sent, backid, send time as "yyyy-MM-dd HH:mm:ss", temp]; temp is
            // echoed unchanged so the page can match the reply to the message it sent.
            CfrV8Value value = CfrV8Value.CreateArray(4);
            value.SetValue(0, CfrV8Value.CreateInt(iscanSend ? 1 : 0));
            value.SetValue(1, CfrV8Value.CreateString(backid));
            value.SetValue(2, CfrV8Value.CreateString(TimerHelper.GetTime.ToString("yyyy-MM-dd HH:mm:ss")));
            value.SetValue(3, CfrV8Value.CreateString(temp));
            e.SetReturnValue(value);
        }

        /// <summary>
        /// State状态发生更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseNanUI_SizeChanged(object sender, EventArgs e)
        {
            // Minimized is not stored, so FormState keeps the state to restore to, either Normal
            // or Maximized.
            if (this.WindowState != FormWindowState.Minimized)
            {
                FormState = this.WindowState;
            }
            // Each state maps to one onChangeState call in the page; any other state sends
            // nothing.
            switch (this.WindowState)
            {
                case FormWindowState.Normal:
                    ExecuteJavascript("onChangeState('normal')");
                    break;
                case FormWindowState.Minimized:
                    ExecuteJavascript("onChangeState('min')");
                    break;
                case FormWindowState.Maximized:
                    ExecuteJavascript("onChangeState('max')");
                    break;
            }
        }


        private void BaseNanUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When IsCanClose is false the close is cancelled and the form only hides, so it keeps
            // its page and state and can be shown again; this also applies to the page's
            // closeWindow call.
            isClose = true;
            if (!IsCanClose)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        private void emit(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Passes the type and message strings straight to BaseFuncHandler.ExecuteFunc with no
            // third argument.
            string type = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            string msg = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            BaseFuncHandler.ExecuteFunc(type, msg, null);
        }

        private void ExecuteFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            List<string> funcs = new List<string>();
            // The first argument may be one function name or an array of names; either way a list
            // is built, so ExecuteFormJs always receives a list.
            if (e.Arguments[0].IsArray)
            {
                CfrV8Value funcArrValue = e.Arguments[0];
                for (int i = 0; i < funcArrValue.ArrayLength; i++)
                {
                    CfrV8Value value = funcArrValue.GetValue(i);
                    funcs.Add(MdConvert.ToString(NanUIHelper.GetValue(value), ""));
                }
            }
            else
            {
                funcs.Add(MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), ""));
            }
            string msg = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            string args = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[2]), "");
            BaseFuncHandler.ExecuteFormJs(msg, args, funcs);
        }
        /// <summary>
        /// NormalFrm, MaxFrm and MinFrm set the window state, which raises SizeChanged and thus
        /// sends onChangeState back to the page.
        /// </summary>
        private void NormalFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
        }

        private void MaxFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.WindowState = FormWindowState.Maximized;
        }

        private void MinFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void GetInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            // Builds a read-only object of the logged-in user's fields for the page; RanGuid is
            // filled from GlobalUser.WebVer, not from UserInfo.
            CfrV8Value value = CfrV8Value.CreateObject(new CfrV8Accessor());
            value.SetValue("UserID", CfrV8Value.CreateInt(GlobalUser.UserInfo.UserID), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("Token", CfrV8Value.CreateString(GlobalUser.UserInfo.Token), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompID", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompID), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("ViewName", CfrV8Value.CreateString(GlobalUser.UserInfo.ViewName), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("RealName", CfrV8Value.CreateString(GlobalUser.UserInfo.RealName), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("UserName", CfrV8Value.CreateString(GlobalUser.UserInfo.UserName), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("Mdt", CfrV8Value.CreateString(GlobalUser.UserInfo.Mdt), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompName", CfrV8Value.CreateString(GlobalUser.UserInfo.CompName), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("UserType", CfrV8Value.CreateInt(GlobalUser.UserInfo.UserType), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("Signature", CfrV8Value.CreateString(GlobalUser.UserInfo.Signature), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompMdt", CfrV8Value.CreateString(GlobalUser.UserInfo.CompMdt), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("Phone", CfrV8Value.CreateString(GlobalUser.UserInfo.Phone), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("Email", CfrV8Value.CreateString(GlobalUser.UserInfo.Email), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("RanGuid", CfrV8Value.CreateString(GlobalUser.WebVer), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("VipState", CfrV8Value.CreateInt(GlobalUser.UserInfo.VipState), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompJoinLevel", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompJoinLevel), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompAuthState", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompAuthState), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("AuthState", CfrV8Value.CreateInt(GlobalUser.UserInfo.AuthState), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            // The Auth array has one string per entry of UserAuth, so an empty UserAuth gives an
            // empty array.
            CfrV8Value auth = CfrV8Value.CreateArray(GlobalUser.UserInfo.UserAuth.Count);
            for (int i = 0; i < GlobalUser.UserInfo.UserAuth.Count; i++)
            {
                auth.SetValue(i, CfrV8Value.CreateString(MdConvert.ToString(GlobalUser.UserInfo.UserAuth[i], "")));
            }
            value.SetValue("Auth", auth, CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            value.SetValue("CompVipState", CfrV8Value.CreateInt(GlobalUser.UserInfo.CompVipState), CfxV8PropertyAttribute.CefV8PropertyAttributeReadonly);
            e.SetReturnValue(value);
        }

        private void HideFrm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Hide();
        }

        private void ExitSys(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The exit type is set to Normal and saved before ExitSys is raised, so the saved
            // config records a normal exit.
            GlobalUser.userConfig.Exittype = ExitType.Normal;
            BaseData.UserConfig.SaveConfig();
            GlobalDelegate.Instance.ExitSys(true);
        }

        private void OpenForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Expects six arguments: URL, width, height, resizable flag, window name and closable
            // flag; the flags count as true only when they convert to a number above 0.
            string url = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            int width = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[1]), 0);
            int heigth = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[2]), 0);
            bool canresize = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[3]), 0) > 0;
            string name = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[4]), "");
            bool canclose = MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[5]), 0) > 0;
            // Builds but does not show a new window; the resizable flag chooses FrmCanResize or
            // FrmNoResize.
            Func<BaseNanUI> funcAddFrm = () =>
            {
                BaseNanUI frm = null;
                if (canresize)
                {
                    frm = new FrmCanResize(url, width, heigth);
                }
                else
                {
                    frm = new FrmNoResize(url, width, heigth);
                }
                // If the new window is still loading its initial page, the target URL is loaded
                // after that first load ends; the handler removes itself so it runs only once.
                if (frm.IsLoading)
                {
                    CfxOnLoadEndEventHandler loadEnd = null;
                    loadEnd = (s1, e1) =>
                    {
                        frm.LoadHandler.OnLoadEnd -= loadEnd;
                        frm.LoadUrl(url);
                    };
                    frm.LoadHandler.OnLoadEnd += loadEnd;
                }
                else
                {
                    frm.LoadUrl(url);
                }
                frm.Width = width;
                frm.Height = heigth;
                frm.IsCanClose = canclose;
                frm.Tag = name;
                return frm;
            };
            // Named windows are single-instance: "main" in any letter case shows the main window,
            // special names go to OpenSpecFrm, and other names open a new window only when none of
            // that name is open. Unnamed windows are created and shown on every call.
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (name.ToLower() == "main")
                {
                    SingleForm.ShowMainFrm();
                }
                else if (SingleForm.IsSpecFrm(name) != null)
                {
                    GlobalDelegate.Instance.OpenSpecFrm(url, width, heigth, SingleForm.IsSpecFrm(name), name, canclose);
                }
                else
                {
                    if (!SingleForm.IsOpened(name))
                    {
                        BaseNanUI frm = funcAddFrm();
                        SingleForm.AddSingleFrm(name, frm);
                    }

                }
            }
            else
            {
                funcAddFrm().Show();
            }
        }
        /// <summary>
        /// 渲染完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rendered(object sender, CfrV8HandlerExecuteEventArgs e)
        {
        }

        private void CloseForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 调试快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyboardHandler_OnKeyEvent(object sender, CfxOnKeyEventEventArgs e)
        {
            // The debug keys work only after SetDebug has been called or while a debugger is
            // attached.
            if (BaseData.GlobalUser.IsCanDebug || Debugger.IsAttached)
            {
                if (e.Event.WindowsKeyCode == (int)Keys.F12)
                {
                    //显示调试页面
                    base.Chromium.ShowDevTools();
                }
                // F5 reloads the page, which runs the load start and load end handlers again.
                if (e.Event.WindowsKeyCode == (int)Keys.F5)
                {
                    //刷新页面
                    base.Chromium.Browser.Reload();
                }
            }
        }

        /// <summary>
        /// 禁用右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuHandler_OnBeforeContextMenu(object sender, CfxOnBeforeContextMenuEventArgs e)
        {
            if (HideContextMenu)
            {
                e.Model.Clear();
            }
            // Sub-frames always get an empty menu, even when HideContextMenu is false.
            if (!e.Frame.IsMain)
            {
                e.Model.Clear();
            }
        }

        /// <summary>
        /// 窗体提示信息
        /// </summary>
        /// <param name="info"></param>
        /// <param name="state"></param>
        public void ShowInfo(string info, InfoState state)
        {
            // The text is escaped for a JavaScript string literal before being placed inside
            // single quotes, so "it's" becomes "it\'s" and cannot end the string early.
            info = HttpUtility.JavaScriptStringEncode(info);
            // Each state calls its own page function; an unknown state sends nothing.
            switch (state)
            {
                case InfoState.Info:
                    ExecuteJavascript("onShowInfo('" + info + "')");
                    break;
                case InfoState.Error:
                    ExecuteJavascript("onShowError('" + info + "')");
                    break;
                case InfoState.Success:
                    ExecuteJavascript("onShowSuccess('" + info + "')");
                    break;
                case InfoState.Warning:
                    ExecuteJavascript("onShowWarning('" + info + "')");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Counts reloads made in LoadHandler_OnLoadEnd; it starts at 1 and only this class can
        /// change it.
        /// </summary>
        public int RefreshCount { get; private set; } = 1;
        /// <summary>
        /// Upper limit for RefreshCount in LoadHandler_OnLoadEnd; with the start value 1 it allows
        /// three reloads.
        /// </summary>
        public int MaxRefreshCount { get; set; } = 3;
        /// <summary>
        /// Chooses which page function ShowInfo calls: onShowInfo, onShowError, onShowSuccess or
        /// onShowWarning.
        /// </summary>
        public enum InfoState
        {
            Info = 0,
            Error = 1,
            Success = 2,
            Warning = 3
        }

        /// <summary>
        /// 获取本地插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetLocalPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the local plugin list as the text from PluginHandler, which OpenPlugin
            // parses as a JSON array.
            e.SetReturnValue(CfrV8Value.CreateString(PluginHandler.GetLocalExistPlugins()));
        }

        /// <summary>
        /// 打开插件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The page passes an object with BaseFile, SoftKey and Version; these fields are read
            // with ToString.
            CfrV8Value value = e.Arguments[0];
            SysPluginModel plugin = new SysPluginModel
            {
                BaseFile = NanUIHelper.GetValue(value.GetValue("BaseFile")).ToString(),
                SoftKey = NanUIHelper.GetValue(value.GetValue("SoftKey")).ToString(),
                Version = NanUIHelper.GetValue(value.GetValue("Version")).ToString()
            };
            ArrayList list = JsonObj.ParseArray(PluginHandler.GetLocalExistPlugins());
            // Result codes: 1 when no local plugin has this SoftKey, 2 when it is installed in
            // another version, 0 when the versions match; the first matching key ends the search.
            int i = 1;
            foreach (object obj in list)
            {
                Dictionary<string, object> dic = obj as Dictionary<string, object>;
                if (MdConvert.ToString(dic["softKey"], "").Equals(plugin.SoftKey))
                {
                    i = 2;
                    if (MdConvert.ToString(dic["softVer"], "").Equals(plugin.Version))
                    {
                        i = 0;
                    }
                    // The local path is kept whether or not the versions match, but the plugin is
                    // opened only for code 0.
                    plugin.SavePath = dic["softPath"].ToString();
                    break;
                }
            }
            // The result is set before the plugin is opened, so the page gets the code even for
            // code 0.
            e.SetReturnValue(CfrV8Value.CreateInt(i));
            if (i == 0)
            {
                GlobalDelegate.Instance.OpenPlugin(plugin);
            }
        }

        /// <summary>
        /// 远程下载插件 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downloadPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // NanUIData.GetPlugin builds the plugin model from the call's arguments, and
            // downloading is left to GlobalDelegate.
            SysPluginModel plugin = NanUIData.GetPlugin(e);
            GlobalDelegate.Instance.DownloadPlugin(plugin);
        }

        /// <summary>
        /// 本地判断插件文件是否存在 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalPluginExists(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string arg = NanUIHelper.GetValue(e.Arguments[0]).ToString();
            // The delegate returns two strings: the first is sent as an integer (0 if it is not
            // numeric), the second as text.
            string[] objs = GlobalDelegate.Instance.LocalPluginExists(arg);

            CfrV8Value value = CfrV8Value.CreateArray(2);
            value.SetValue(0, CfrV8Value.CreateInt(MdConvert.ToInt32(objs[0], 0)));
            value.SetValue(1, CfrV8Value.CreateString(objs[1]));
            e.SetReturnValue(value);
        }

        private void OpenLocalPlugin(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string arg = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[0]), "");
            CfrV8Value value = CfrV8Value.CreateArray(2);
            // An argument of the form "path|packs" runs the program at path with packs as its
            // arguments, for example "C:\p\app.exe|-x"; only the first two parts are used. Without
            // "|" the whole argument is opened as a file.
            if (arg.Contains("|"))
            {
                string path = arg.Split('|')[0];
                string packs = arg.Split('|')[1];
                //执行客户端
                if (File.Exists(path))
                {
                    AppUtility.OpenExe(path, packs);
                    // Both branches return [1, ""] on success and [0, message] when the file is
                    // missing.
                    value.SetValue(0, CfrV8Value.CreateInt(1));
                    value.SetValue(1, CfrV8Value.CreateString(""));
                }
                else
                {
                    value.SetValue(0, CfrV8Value.CreateInt(0));
                    value.SetValue(1, CfrV8Value.CreateString("文件不存在或已被删除."));
                }
            }
            else
            {
                if (File.Exists(arg))
                {
                    AppUtility.OpenFile(arg);
                    value.SetValue(0, CfrV8Value.CreateInt(1));
                    value.SetValue(1, CfrV8Value.CreateString(""));
                }
                else
                {
                    value.SetValue(0, CfrV8Value.CreateInt(0));
                    value.SetValue(1, CfrV8Value.CreateString("文件不存在或已被删除."));
                }
            }
            e.SetReturnValue(value);
        }

        #region InitializeComponent
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on an explicit dispose and only
            // if it was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base class is always disposed, so the browser resources held by Formium are
            // released as well.
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseNanUI));
            this.SuspendLayout();
            // 
            // BaseNanUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderSize = 0;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "BaseNanUI";
            this.SplashBackColor = System.Drawing.Color.White;
            this.SplashImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Text = "BaseNanUI";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
