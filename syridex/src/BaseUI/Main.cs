/*
 * Hosts the application's main window, a NanUI browser form whose page drives almost everything
 * through functions registered on GlobalObject and through GlobalDelegate and MessageHelper
 * events. Each registered function receives arguments from the page and usually answers with a V8
 * value or array. Events from the messaging layer are pushed back into the page with
 * ExecuteJavascript. When the first page load ends, the handler starts the heartbeat, timers, hot
 * keys, the protocol pipe, the LAN and CCP logins and the blank form pool, and it does this only
 * once. Chat, screenshot, file transfer, plugin download, workstation proxy and exit handling
 * share a few fields: _isHideFrm links the capture request to its close handler, waitPluginList
 * queues plugins until the download list form exists, and IsStartProxy makes the proxy start only
 * once.
 */
using BaseControl;
using BaseData;
using CCP;
using CCP.FileHandle;
using CCPDemo_CSharp;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Microsoft.Win32;
using NetDimension.NanUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using syridex;
using syridex.Forms;

namespace BaseUI
{
    /// <summary>
    /// Main form; it registers itself as BaseData.SingleForm.MainFrom so that other code can reach
    /// it, for example SetGlobalConfigExcute sets TopMost through that reference.
    /// </summary>
    public class Main : BaseNanUI
    {
        /// <summary>
        /// Set by CaptrueImg when the page asks for the window to be hidden during a capture;
        /// M_capture_FormClosed reads it to decide whether to show the window again.
        /// </summary>
        private bool _isHideFrm;
        /// <summary>
        /// Serializes ReceiveMsg, so the list lookups, sound and window effects for concurrent
        /// incoming messages run one at a time.
        /// </summary>
        private readonly object _locknewmsg = new object();
        /// <summary>
        /// Guards OpenMsgTip so concurrent counter updates do not interleave title, window state
        /// and flashing changes.
        /// </summary>
        private readonly object _lockTip = new object();
        /// <summary>
        /// Plugins requested while no download list form exists; OpenDownList drains it into the
        /// new form and clears it.
        /// </summary>
        public List<SysPluginModel> waitPluginList = new List<SysPluginModel>();
        /// <summary>
        /// Becomes true on the first GetStationConfig call for a workstation client and is never
        /// reset here, so the port check and proxy start are tried at most once per run.
        /// </summary>
        private bool IsStartProxy = false;

        private ViewPic _frmViewImg;
        private HotKeyHelper _hotKey;
        private ContextMenuUtility _cxtMenu;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The base form is given WebAddress.ReleaseSite as the page to load; MainEvents gets this
        /// form and needs no stored reference here.
        /// </summary>
        public Main() : base(WebAddress.ReleaseSite, true)
        {
            this.Text = AppUtility.GetSoftName();
            // Published before InitializeComponent and RegisterEvents, so handlers that look up
            // the main form already find this instance.
            BaseData.SingleForm.MainFrom = this;
            InitializeComponent();
            // Runs after InitializeComponent, so its 960x670 size replaces the 1000x700 ClientSize
            // set by the designer code.
            this.MainFormSizeInit();
            // Handlers must be attached before the page finishes loading, or the first OnLoadEnd
            // and the page's calls to the registered functions would be missed.
            this.RegisterEvents();
            new syridex.UIHandler.MainEvents(this);
        }

        /// <summary>
        /// Attached nowhere in this class; the body is empty.
        /// </summary>
        private void LoadHandler_OnLoadError(object sender, CfxOnLoadErrorEventArgs e)
        {
        }

        /// <summary>
        /// Wires window events, messaging events and every function the page can call; each
        /// GlobalObject.AddFunction name is the exact name the page script uses.
        /// </summary>
        private void RegisterEvents()
        {
            // Form_Shown applies TopMost and starts the tray icon and the LAN client once the
            // window is first shown.
            Shown += Form_Shown;
            #region 窗体加载

            //加载完成
            LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            //退出系统
            GlobalDelegate.Instance.ExitSysEvent += ExitSys;
            // SysExit saves window state and logs out of CCP when the process reports that it has
            // exited.
            Process.GetCurrentProcess().Exited += SysExit;
            VisibleChanged += Main_VisibleChanged;
            SizeChanged += Main_SizeChanged;
            LocationChanged += Main_LocationChanged;
            FormClosing += Main_FormClosing;

            #endregion

            //打开指定窗体
            GlobalDelegate.Instance.OpenSpecFrmEvent += OpenSpecFrmEvent;

            //下载、打开、查找插件
            GlobalDelegate.Instance.DownloadPluginEvent += OpenDownLoadList;
            // Progress requests reuse the same path as a download request, casting the payload to
            // SysPluginModel.
            GlobalDelegate.Instance.ShowModelProgressEvent += m => OpenDownLoadList(m as SysPluginModel);
            // Starts the plugin's main file, built from its save folder and base file name, under
            // its soft key.
            GlobalDelegate.Instance.OpenPluginEvent += p => ContextMenuUtility.Run(Path.Combine(p.SavePath, p.BaseFile), p.SoftKey);
            // Answers with a two-item array: "1" or "0" for whether the plugin is installed
            // locally, then the model that LocalPluginExists filled in through ref, serialized as
            // JSON.
            GlobalDelegate.Instance.LocalPluginExistsEvent += k => { SysPluginModel m = null; return new[] { ContextMenuUtility.LocalPluginExists(k, ref m) ? "1" : "0", m.ObjectToJSON() }; };

            //完整设置消息免打扰群列表
            GlobalObject.AddFunction("GroupMsgSilenceList").Execute += GroupMsgSilenceList;

            //显示网络错误
            MessageHelper.Instance.ConnError += ConnError;

            //显示未读消息个数
            GlobalObject.AddFunction("ShowMsgCounter").Execute += ShowMsgCounter;

            //显示未读答疑解惑个数
            GlobalObject.AddFunction("ShowQuestionCounter").Execute += ShowQuestionCounter;

            //接受新消息
            MessageHelper.Instance.NewMsgEvent += ReceiveNewMsg;

            //消息已读
            GlobalObject.AddFunction("SetMsgRead").Execute += SetMsgRead;

            //撤回消息
            GlobalObject.AddFunction("WidthDrawMsg").Execute += WidthDrawMsg;

            //截图
            GlobalObject.AddFunction("CaptrueImg").Execute += CaptrueImg;

            //保存字号
            GlobalObject.AddFunction("SaveFont").Execute += SaveFont;

            //读取字号
            GlobalObject.AddFunction("GetFont").Execute += (s, e) =>
            {
                // Returns a two-item array [first, second] taken from ChatFontStyle, which
                // SaveFont stores as "first,second"; e.g. "A,B" gives ["A","B"], and a blank
                // setting gives ["",""].
                var font = CfrV8Value.CreateArray(2);
                if (!string.IsNullOrWhiteSpace(GlobalUser.userConfig.ChatFontStyle))
                {
                    // Index 1 of the split exists only when the stored value has a comma, which
                    // SaveFont always writes.
                    font.SetValue(0, GlobalUser.userConfig.ChatFontStyle.Split(new[] { ',' })[0]);
                    font.SetValue(1, GlobalUser.userConfig.ChatFontStyle.Split(new[] { ',' })[1]);
                }
                else
                {
                    font.SetValue(0, "");
                    font.SetValue(1, "");
                }
                e.SetReturnValue(font);
            };

            //播放语音
            GlobalObject.AddFunction("PlayVoice").Execute += PlayVoice;

            //点击停止语音
            GlobalDelegate.Instance.StopPlayVoiceEvent += (e) =>
            {
                // Tells the page which voice message stopped; the value from StopPlayVoiceEvent is
                // quoted into the call as is.
                ExecuteJavascript("onStopPlayVoice('" + e + "')");
            };

            //文件上传
            GlobalObject.AddFunction("UploadFile").Execute += UploadFile;

            //文件下载进度
            FileDownloadQueue.ProcessChanged += FileDownloadQueue_ProcessChanged;

            //取消文件下载
            GlobalObject.AddFunction("CancelDownFile").Execute += CancelDownFile;

            //打开文件
            GlobalObject.AddFunction("OpenFile").Execute += OpenFile;

            //附件操作
            GlobalObject.AddFunction("AttachFileOp").Execute += AttachFileOp;

            //查找逆向代理
            GlobalObject.AddFunction("GetStationConfig").Execute += GetStationConfig;

            //启动工作站
            GlobalObject.AddFunction("StartWorkStation").Execute += StartWorkStation;

            //检索记录
            GlobalObject.AddFunction("GetSearchRecord").Execute += GetSearchRecord;
            // Both search record functions read or write the same UserSearch store, so the page
            // can show a history of searched items.
            GlobalObject.AddFunction("AddSearchRecord").Execute += AddSearchRecord;

            //底部弹出菜单
            GlobalObject.AddFunction("ShowMenu").Execute += ShowMenu;

            //保存用户会员信息
            GlobalObject.AddFunction("SaveUserVip").Execute += SaveUserVip;

            //查看图片
            GlobalDelegate.Instance.ViewImgEvent += ViewImage;

            //设置全局配置
            GlobalObject.AddFunction("SetGlobalConfig").Execute += SetGlobalConfigExcute;
        }

        /// <summary>
        /// 撤回消息
        /// </summary>
        private void WidthDrawMsg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Argument 0 is the message id; the result array is [CCP return code, opCode filled in
            // by WithDrawMessage], so the page can act on both.
            var code = CCPCall.instance.WithDrawMessage(e.Arguments[0].StringValue, out var opCode);
            CfrV8Value info = CfrV8Value.CreateArray(2);
            info.SetValue(0, CfrV8Value.CreateInt(code));
            info.SetValue(1, CfrV8Value.CreateUint(opCode));

            e.SetReturnValue(info);
        }

        /// <summary>
        /// 主窗口初始化
        /// </summary>
        private void MainFormSizeInit()
        {
            // The window opens at 960x670 and can't be shrunk below 760x500.
            this.Width = 960;
            this.Height = 670;
            this.MinimumSize = new System.Drawing.Size(760, 500);
        }

        /// <summary>
        /// 显示窗体事件
        /// </summary>
        private void Form_Shown(object sender, EventArgs e)
        {
            // The TopMost preference is applied on first show; SetGlobalConfigExcute changes it
            // later at run time.
            this.TopMost=GlobalUser.userConfig.TopMost;

            //界面初始化完成
            NotifyUtility.InitializeNotify();
            // The LAN helper may not exist, so the call is skipped when Instance() returns null.
            LanMessageHelper.Instance()?.InitializeMain();
            // The floating ball window is shown only when the user enabled it.
            if (GlobalUser.userConfig.FloatIcon) BallForm.Instance.Show();
        }

        /// <summary>
        /// 加载完成
        /// </summary>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // OnLoadEnd can fire again when the page reloads or navigates, so everything after
            // this point runs only once.
            AppUtility.WriteLog("debug", "load end...");
            //加载右击菜单
            if (this.ContextMenuStrip != null)
            {
                // A context menu already exists, meaning setup has already run for an earlier
                // load.
                return;
            }
            // The menu is created here and not in the constructor, so _cxtMenu also serves as the
            // marker that startup has finished; ShowMenu and Main_LocationChanged do nothing while
            // it is null.
            _cxtMenu = new ContextMenuUtility(false);
            this.ContextMenuStrip = _cxtMenu.contextMenu;
            // Startup order: heartbeat, shared timer, hot keys, then the protocol pipe reader,
            // before any protocol parameters are handled.
            HeartBeatHandler.StartHeartBeart();
            BaseControl.TimerHelper.StartTimer();//开启公用定时器

            // Needs this.Handle, which exists by the time the page has loaded.
            RegisterHotKeys();//注册热键

            //开启协议数据接受线程
            syridex.Protocol.ProtocolServerHandler.Instance.StartPipeReceive();

            //处理协议数据
            ProtocolClientHandler.DealWithParams();

            // LAN configuration, CCP initialization and login, and the blank form pool are each
            // run on the UI thread through Invoke, one after another in this order.
            Invoke(new Action(() =>
            {
                LanMessageHelper.Instance()?.InitializeLanConfig(true);
            }));
            //登录服务器
            Invoke(new Action(() =>
            {
                MessageHelper.Instance.IntializeCCP();
                MessageHelper.Instance.LoginCCP(false);
            }));

            //准备空白表单
            Invoke(new Action(() =>
            {
                // Prepares two blank forms through PrepareBlankFrmHandler.
                PrepareBlankFrmHandler.PrepareBlankFrms(2);
            }));
        }

        #region 事件处理

        /// <summary>
        /// 退出系统方式(1:完全退出,2:最小化到系统托盘)
        /// </summary>
        private void ExitSys(bool isDirectExit)
        {
            // A non-direct exit, such as the close button, only hides the window unless the
            // configured exit type is FangShiYi; a direct exit always shuts the process down.
            if (!isDirectExit && GlobalUser.userConfig.Exittype != ExitType.FangShiYi)
            {
                this.Hide();
                return;
            }
            // Logs out of CCP and the LAN client, stops the proxy and tray icon, saves window
            // state and closes plugin programs before killing the process.
            try
            {
                CCPCall.instance.LogOutCCP();
                LanMessageHelper.Instance()?.ipmClient.OffLine();

                ProxyServerHandler.StopProxy();
                NotifyUtility.Hide();

                //保存窗体最后传状态
                GlobalUser.userConfig.FloatFrmSize = DefaultLoadForm.Instance.floatingFrm.Width + "," + DefaultLoadForm.Instance.floatingFrm.Height;
                // Sizes and locations are stored as "width,height" and "left,top" strings; e.g. a
                // 960x670 window gives "960,670".
                GlobalUser.userConfig.FloatFrmLocation = BallForm.Instance.Left + "," + BallForm.Instance.Top;
                // Size is saved only in the Normal state, so a maximized or minimized size never
                // overwrites the last normal size.
                if (this.WindowState == FormWindowState.Normal)
                {
                    GlobalUser.userConfig.MainFormSize = this.Width + "," + this.Height;
                }
                UserConfig.SaveConfig();

                //关闭程序中打开的插件程序
                ContextMenuUtility.CloseRunningPlugin();

                // Kill ends the process; the finally block still calls Environment.Exit if any
                // step before it throws.
                Process.GetCurrentProcess().Kill();
            }
            finally
            {
                Environment.Exit(Environment.ExitCode);
            }
        }

        /// <summary>
        /// 系统关机
        /// </summary>
        private void SysExit(object sender, EventArgs e)
        {
            //保存窗体最后传状态
            GlobalUser.userConfig.FloatFrmLocation = BallForm.Instance.Left + "," + BallForm.Instance.Top;
            // Same rule as in ExitSys: only a Normal-state size is saved.
            if (this.WindowState == FormWindowState.Normal)
            {
                GlobalUser.userConfig.MainFormSize = this.Width + "," + this.Height;
            }
            UserConfig.SaveConfig();

            // CCP logout comes after the config is saved, so the window state is written even if
            // logout fails.
            CCPCall.instance.LogOutCCP();
        }

        //窗口大小改变时候
        private void Main_SizeChanged(object sender, EventArgs e)
        {
            // Resizing or restoring the window clears the unread-message title and tray flashing
            // (see CloseMsgTip).
            CloseMsgTip();
        }

        /// <summary>
        /// 窗体可见性改变时
        /// </summary>
        private void Main_VisibleChanged(object sender, EventArgs e)
        {
            CloseMsgTip();
        }

        /// <summary>
        /// 窗体位置改变时隐藏菜单
        /// </summary>
        private void Main_LocationChanged(object sender, EventArgs e)
        {
            // Moving the window hides the bottom menu, because it was shown at a screen position
            // computed from the old window position.
            if (_cxtMenu != null)
            {
                _cxtMenu.contextMenu.Hide();
            }
        }

        /// <summary>
        /// 主窗体关闭最小化系统
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ExitSys either hides the window or ends the process; cancelling the close keeps the
            // form alive in the hide case, so it can be shown again from the tray.
            ExitSys(false);
            e.Cancel = true;
        }

        #endregion

        #region 创建窗体

        /// <summary>
        /// Picks the window to open from key.Key; unknown keys do nothing. The settings window
        /// ignores the url and size that the other cases pass through.
        /// </summary>
        private void OpenSpecFrmEvent(string url, int width, int height, SpecFrmModel key, string name, bool canclose)
        {
            switch (key.Key)
            {
                case "downtips": // 打开下载列表
                    OpenDownList(url, width, height, canclose);
                    break;
                case "globalsetting": // 用户设置
                    syridex.Wpf.SettingView.ShowInstance();
                    break;
                case "updatemyinfo":
                    Forms.EditUserInfo.ShowInstance(url, width, height, canclose);
                    break;
                case "uploadtools":
                    ToolsUpload.ShowInstance(url, width, height, canclose);
                    break;
                case "tool-add":
                    ToolAdd.ShowInstance(url, width, height, canclose);
                    break;
            }
        }

        /// <summary>
        /// 下载列表
        /// </summary>
        private void OpenDownList(string url, int width, int height, bool canclose)
        {
            // Nothing is queued, so no form is created.
            if (waitPluginList.Count <= 0) return;
            // The form is created with the first queued plugin; the rest are added only after the
            // form's page has loaded, since AddDownItem needs the loaded page.
            var wfrm = Forms.DownLoadList.CreateInstance(url, width, height, waitPluginList[0]);
            // The remainder is copied with ToList before the queue is cleared a few lines later,
            // so the deferred handlers still have their plugins.
            foreach (var plugin in waitPluginList.Skip(1).ToList()) wfrm.LoadHandler.OnLoadEnd += (s, e) => wfrm.AddDownItem(plugin);
            wfrm.IsCanClose = canclose;
            SingleForm.ShowActive(wfrm);
            // Clearing here means a later OpenDownLoadList call goes straight to the open form
            // instead of queueing.
            waitPluginList.Clear();
        }

        #endregion
        #region 工作群消息免打扰

        /// <summary>
        /// Replaces the silenced group list with the ids from argument 0; a non-array argument
        /// yields an empty list, which turns silencing off for all groups.
        /// </summary>
        private void GroupMsgSilenceList(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            var list = new List<string>();
            if (e.Arguments[0].IsArray)
            {
                for (var i = 0; i < e.Arguments[0].ArrayLength; i++)
                {
                    // Each element is turned to a string so it can be compared with
                    // MsgModel.ReceiveId in ReceiveMsg.
                    list.Add(e.Arguments[0].GetValue(i).GetValue().ToString());
                }
            }
            GlobalUser.SilenceGroupList = list;
        }

        #endregion

        #region 导航栏

        /// <summary>
        /// 服务器连接失败事件
        /// </summary>
        private void ConnError(object sender, EventArgs e)
        {
            // The messaging layer passes the error text as the sender; a null sender shows an
            // empty message.
            ShowInfo(MdConvert.ToString(sender, ""), InfoState.Error);
        }

        /// <summary>
        /// 显示消息气泡
        /// </summary>
        private void ShowMsgCounter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The unread total from the page is stored, drives tray flashing, opens the title tip
            // when above zero and is mirrored on the floating ball.
            int count = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0);
            MessageHelper.NoReadMsgCount = count;
            NotifyUtility.TwinkleNotify(count > 0);
            if (count > 0)
            {
                OpenMsgTip();
            }
            BallForm.Instance.CommMsgCount = count;
        }

        /// <summary>
        /// 显示问答解惑消息气泡
        /// </summary>
        private void ShowQuestionCounter(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only the floating ball shows this counter; there is no tray or title effect.
            int count = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0);
            BallForm.Instance.QuestionMsgCount = count;
        }

        #endregion

        #region 聊天消息

        /// <summary>
        /// 接受新消息
        /// </summary>
        private void ReceiveNewMsg(NewMsgType type, object msgModel, GroupNoticeType groupNoticeType)
        {
            // Sends each kind of messaging event to its page callback; GroupMsgCallBack is
            // accepted and ignored.
            switch (type)
            {
                case NewMsgType.NormalMsg:
                    {
                        ReceiveMsg(msgModel as MsgModel);
                        break;
                    }
                case NewMsgType.MsgFeedBack:
                    {
                        // The payload is a list of at least three items, quoted into onFailedMsg
                        // in order.
                        var lists = msgModel as List<object>;
                        ExecuteJavascript("onFailedMsg('" + lists[0] + "','" + lists[1] + "','" + lists[2] + "')");
                        break;
                    }
                case NewMsgType.GroupNotice:
                    {
                        // The notice type goes in as its integer value and the text is passed
                        // through TransferStr before being quoted into the script.
                        ExecuteJavascript("onGroupNotice(" + (int)groupNoticeType + " ,'" + msgModel.ToString().TransferStr() + "')");
                        break;
                    }
                case NewMsgType.GroupMsgCallBack:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// 接受信息
        /// </summary>
        private void ReceiveMsg(MsgModel msg)
        {
            // Checks run in a fixed order and each early return skips the later effects: empty
            // content, offline replay sound, own message, system notice, silenced group, shake,
            // then sound and flashing.
            lock (_locknewmsg)
            {
                // 解析通知类消息
                ArrayList notice = JsonObj.ParseArray(msg.MsgContent);
                // Content that does not parse to a non-empty array is dropped without reaching the
                // page.
                if (notice == null || notice.Count == 0)
                {
                    return;
                }
                //播放语音提示
                if (CCPCall.listOfflineMsg.FindIndex(x => x.msgId == msg.MsgId) > -1)
                {
                    CCPCall.listOfflineMsg.RemoveAll(x => x.msgId == msg.MsgId);
                    if (GlobalUser.userConfig.Voice)
                    {
                        PlaySoundHelper.PlayVoice();
                    }
                }

                // 我发送的消息
                if (msg.SendId == GlobalUser.UserInfo.UserID.ToString())
                {
                    ShowMsg(msg);
                    return;
                }

                // 系统消息，包含加好友，禁止发消息等通知
                if (MdConvert.ToInt32(notice[0], -1) != 0)
                {
                    ShowMsg(msg);
                    return;
                }

                // 工作群 - 免打扰
                if (msg.SessionType == 1 && GlobalUser.SilenceGroupList != null && GlobalUser.SilenceGroupList.Any(x => x == msg.ReceiveId))
                {
                    ShowMsg(msg);
                    return;
                }

                // 获取是否抖动的状态
                bool isShake;
                try
                {
                    // Shake is detected when notice[1][0][0] converts to 99; a missing level
                    // yields null through ?. and converts to 0, so any other shape counts as no
                    // shake.
                    isShake = MdConvert.ToInt32((((notice[1] as ArrayList)?[0] as ArrayList)?[0]), 0) == 99;
                }
                catch (Exception)
                {
                    isShake = false;
                }

                // 抖动窗体
                if (isShake)
                {
                    // With shaking turned off in settings, a shake message is dropped entirely and
                    // never shown.
                    if (!GlobalUser.userConfig.Shake)
                    {
                        return;
                    }
                    // Restores, shows and activates the window before shaking it, and runs on the
                    // UI thread because this handler may be called from the messaging thread.
                    Invoke(new Action(() =>
                    {
                        if (this.WindowState == FormWindowState.Minimized)
                        {
                            this.WindowState = FormWindowState.Normal;
                        }
                        this.Show();
                        this.Activate();
                        AppUtility.ShakeWindow(this);
                    }));
                    // isSelect=true is sent to the page as 1 in the payload.
                    ShowMsg(msg, true);
                    return;
                }

                // 音效 - 新消息提示音、消息撤回提示音
                string ignoreKey = "#WITHDRAW_MSGID_";//撤回前缀标识
                // Content containing the withdraw prefix is a withdrawal notice, so it gets no
                // sound and no flashing.
                if (GlobalUser.userConfig.Voice && msg.MsgContent.IndexOf(ignoreKey) == -1)
                {
                    PlaySoundHelper.PlayVoice();
                }

                // 闪动窗体
                Invoke(new Action(() =>
                {
                    // Flashes only when this window is not already the foreground window.
                    if (msg.MsgContent.IndexOf(ignoreKey) == -1 && this.Handle != BaseControl.Win32.GetForegroundWindow())
                    {
                        AppUtility.FlashWindow(this);
                    }
                    ShowMsg(msg);
                }));
            }
        }

        /// <summary>
        /// 消息已读
        /// </summary>
        private void SetMsgRead(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // An empty id is not sent to CCP and returns 0 to the page.
            var id = MdConvert.ToString(e.Arguments[0].GetValue(), "");
            if (!string.IsNullOrWhiteSpace(id))
            {
                int code = CCPCall.instance.SetMessageRead(id);
                e.SetReturnValue(CfrV8Value.CreateInt(code));
            }
            else
            {
                e.SetReturnValue(CfrV8Value.CreateInt(0));
            }
        }

        /// <summary>
        /// 保存字体
        /// </summary>
        private void SaveFont(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Stores the two values as "first,second", the format that the GetFont function
            // splits.
            var id = MdConvert.ToString(e.Arguments[0].GetValue(), "");
            var tag = MdConvert.ToString(e.Arguments[1].GetValue(), "");
            GlobalUser.userConfig.ChatFontStyle = id + "," + tag;
            UserConfig.SaveConfig();
        }

        /// <summary>
        /// Arguments are [time, path, msgId, play flag]; any current voice is stopped first, so
        /// only one plays at a time.
        /// </summary>
        private void PlayVoice(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            //停止播放语音
            CCPCall.instance.stopVoiceMsg();
            var time = MdConvert.ToString(e.Arguments[0].GetValue(), "");
            var path = MdConvert.ToString(e.Arguments[1].GetValue(), "");
            var msgId = MdConvert.ToString(e.Arguments[2].GetValue(), "");
            // A play flag of 0 or below just stops playback.
            if (MdConvert.ToInt32(e.Arguments[3].GetValue(), 0) > 0)
            {
                // The cached file is looked up under the per-user receive folder for that time,
                // using the file name from the path; e.g. path ".../x.amr" becomes dir + "x.amr".
                var dir = DirManage.Instance.ReceiveAmrDir(GlobalUser.UserInfo.Mdt, time);
                FileInfo file = new FileInfo(path);
                var filePath = dir + file.Name;
                //先判断本地文件是否存在
                if (File.Exists(filePath))
                {
                    CCPCall.instance.playVoiceMsg(filePath, msgId);
                }
                else
                {
                    // Missing files are handed to MessageHelper.PlayVoice on a background task so
                    // the page call returns at once.
                    Task.Factory.StartNew(() =>
                    {
                        MessageHelper.Instance.PlayVoice(time, path, msgId);
                    });
                }
            }
            else
            {
                CCPCall.instance.stopVoiceMsg();
            }
        }

        /// <summary>
        /// 显示聊天消息
        /// </summary>
        private void ShowMsg(MsgModel msg, bool isSelect = false)
        {
            // The page receives a JSON array [message, 0 or 1], where 1 means the session should
            // be selected.
            var msgJson = Newtonsoft.Json.JsonConvert.SerializeObject(new ArrayList() { msg, isSelect?1:0 });
            BaseFuncHandler.ExecuteFunc("Session_ReceiveMsg", msgJson);
        }

        /// <summary>
        /// 改变在线状态
        /// </summary>
        /// <param name="state"></param>
        public void SwitchOnlineState(int state)
        {
            // The state number is passed to the page unchanged.
            ExecuteJavascript("onSwitchOnlineState(" + state + ")");
        }

        #endregion

        #region 消息提示

        private void CloseMsgTip()
        {
            // While minimized the unread title stays, so the user still sees it in the taskbar.
            if (WindowState != FormWindowState.Minimized)
            {
                Text = AppUtility.GetSoftName();
                NotifyUtility.TwinkleNotify(false);
            }
        }

        /// <summary>
        /// 打开消息提示
        /// </summary>
        private void OpenMsgTip()
        {
            // Builds the title from the unread count, capped so that counts above 99 read "99+"
            // (e.g. 150 gives "99+", 7 gives "7").
            lock (_lockTip)
            {
                var msgTip = string.Format("[{0}条新消息]万企链", MessageHelper.NoReadMsgCount > 99 ? "99+" : MessageHelper.NoReadMsgCount.ToString());
                // A hidden window is shown minimized with the tip title and flashed, which puts it
                // in the taskbar without taking focus.
                if (!Visible)
                {
                    Text = msgTip;
                    WindowState = FormWindowState.Minimized;
                    this.Show();
                    AppUtility.FlashWindow(this);
                }
                else
                {
                    // A visible, non-minimized window is left as it is, because the user can
                    // already see the chat.
                    if (WindowState == FormWindowState.Minimized)
                    {
                        Text = msgTip;
                        AppUtility.FlashWindow(this);
                    }
                }
            }
        }

        #endregion

        #region 截图

        private void CaptrueImg(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Argument 0 above zero asks for the main window to be hidden during the capture;
                // the flag is read again when the capture form closes.
                _isHideFrm = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0) > 0;
                if (_isHideFrm) this.Hide();//最小化隐藏主窗体
                Task.Factory.StartNew(() =>
                {
                    // The 200 ms wait on a worker gives the hide time to take effect before the
                    // capture form is opened back on the UI thread.
                    Thread.Sleep(200);
                    this.RequireUIThread(CaptrueImage);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CC截图
        /// </summary>
        private void CaptrueImage()
        {
            // Starts a capture with the user's saved CutImgLine setting; the result is handled
            // when the capture form closes. Also reached through the registered hot key.
            _SCREEN_CAPTURE.FrmCapture m_capture = new _SCREEN_CAPTURE.FrmCapture();
            m_capture.CutImgLine = GlobalUser.userConfig.CutImgLine;
            m_capture.FormClosed += M_capture_FormClosed;
            m_capture.Show();
        }

        /// <summary>
        /// 截图窗口关闭
        /// </summary>
        private void M_capture_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                var m_capture = sender as _SCREEN_CAPTURE.FrmCapture;
                // Only an OK result reads the clipboard; the base64 PNG goes to the page's
                // onPasteImg when it is not empty.
                if (m_capture != null && m_capture.DialogResult == DialogResult.OK)
                {
                    var rel = ImgToBase64String();
                    if (!string.IsNullOrWhiteSpace(rel))
                    {
                        ExecuteJavascript("onPasteImg('" + rel + "')");
                    }
                }
                if (m_capture != null)
                {
                    // The setting the user chose in the capture form is saved, whatever the
                    // result.
                    GlobalUser.userConfig.CutImgLine = m_capture.CutImgLine;
                    UserConfig.SaveConfig();
                    // The window is brought back only if CaptrueImg hid it; a minimized window is
                    // restored first.
                    if (_isHideFrm)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            //延迟显示主窗体
                            Thread.Sleep(0);
                            this.RequireUIThread(() =>
                            {
                                if (WindowState == FormWindowState.Minimized)
                                    WindowState = FormWindowState.Normal;
                                Show();
                                this.Refresh();
                            });
                        });
                    }
                    // The handler is detached so the closed capture form holds no reference back
                    // to this window.
                    m_capture.FormClosed -= M_capture_FormClosed;
                }
            }catch(Exception)
            { }
        }

        /// <summary>
        /// 图片转base64
        /// </summary>
        private static string ImgToBase64String()
        {
            string strbaser64;
            try
            {
                // Reads the bitmap from the clipboard and returns it as a PNG data URI
                // ("data:image/png;base64,..."); no bitmap or any failure gives "".
                using (Bitmap bmp = (Bitmap)Clipboard.GetDataObject().GetData(typeof(Bitmap)))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, ImageFormat.Png);
                        byte[] arr = new byte[ms.Length];
                        ms.Position = 0;
                        // The stream is rewound before reading, since Save leaves the position at
                        // the end.
                        ms.Read(arr, 0, (int)ms.Length);
                        strbaser64 = Convert.ToBase64String(arr);
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            return "data:image/png;base64," + strbaser64;
        }

        #endregion

        #region 上传文件

        /// <summary>
        /// 上传文件
        /// </summary>
        private static void UploadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: [0] receiver id, [1] upload flag, [2] transfer guid to cancel, [3]
            // header-only flag, [4] file path. An upload flag of 0 or below cancels the given
            // transfer and returns nothing.
            var receiveId = MdConvert.ToString(e.Arguments[0].GetValue(), "");
            var isUpload = MdConvert.ToInt32(e.Arguments[1].GetValue(), 0);
            if (isUpload <= 0)
            {
                FileUploadHandler.CancleUpload(MdConvert.ToString(e.Arguments[2].GetValue(), ""));
                return;
            }

            var ticket = MdConvert.ToInt32(e.Arguments[3].GetValue(), 0) > 0;

            var filepath = MdConvert.ToString(e.Arguments[4].GetValue(), "");
            // With no path from the page the user picks a file; cancelling the dialog returns with
            // no value.
            if (string.IsNullOrEmpty(filepath))
            {
                filepath = SysDialog.SelectFile("选择文件", "所有文件(*.*)|*.*");
            }
            if (string.IsNullOrWhiteSpace(filepath))
            {
                return;
            }
            // The result is [status, text]: status 1 with the model JSON when the file is
            // accepted, otherwise 0 with a message.
            var value = CfrV8Value.CreateArray(2);

            try
            {
                // 超出文件大小限制
                var isTooLarge = ticket || !filepath.IsTooLarge(50, MdConvert.FileSize.MB);
                value.SetValue(0, CfrV8Value.CreateInt(isTooLarge ? 1 : 0));

                // A new dashless guid identifies this transfer; the page can later cancel it by
                // passing it as argument 2.
                var fileguid = Guid.NewGuid().ToString("N");
                var fileModel = new FileUploadModel()
                {
                    ReceiveId = receiveId,
                    TransGuid = fileguid,
                    FilePath = filepath,
                    FileName = Path.GetFileName(filepath),
                    FileSize = filepath.GetFileSize(),
                    ServerUrl = FileUploadHandler.ChatFile,
                    CallBack = "onUploadProgress"
                };
                value.SetValue(1, CfrV8Value.CreateString(fileModel.ObjectToJSON()));

                // 上传文件头
                if (ticket)
                {
                    e.SetReturnValue(value);
                    return;
                }

                // 普通文件
                if (isTooLarge)
                {
                    // Accepted files upload on a background task; progress goes to the page's
                    // onUploadProgress callback named in the model.
                    Task.Factory.StartNew(() => FileUploadHandler.UploadFile(fileModel));
                }
                else
                {
                    // The JSON in slot 1 is replaced by the rejection message, so the page gets
                    // [0, message].
                    value.SetValue(1, CfrV8Value.CreateString("发送的文件不能超过500M，请重新选择文件！"));
                }
            }
            catch (IOException)
            {
                // An IOException, such as a locked file, and any other error both return status 0
                // with a message.
                value.SetValue(0, CfrV8Value.CreateInt(0));
                value.SetValue(1, CfrV8Value.CreateString("文件正被其它程序占用，请关闭后重新发送."));
            }
            catch (Exception ex)
            {
                value.SetValue(0, CfrV8Value.CreateInt(0));
                value.SetValue(1, CfrV8Value.CreateString(ex.Message));
            }
            e.SetReturnValue(value);
        }

        #endregion

        #region 文件附件

        /// <summary>
        /// 附件操作
        /// </summary>
        private void AttachFileOp(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: [0] operation, [1] URL-encoded file guid, resolved through FileRecord to
            // the local path saved when the download finished.
            var opType = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0);//操作类型
            var filepath = FileRecord.GetRecord(HttpUtility.UrlDecode(MdConvert.ToString(e.Arguments[1].GetValue(), "")));//原始文件地址
            var rel = CfrV8Value.CreateArray(2);
            // Operation 1 puts the file on the clipboard as a file drop, 2 opens its location with
            // it selected; any other value only reports that the file exists.
            if (File.Exists(filepath) || Directory.Exists(filepath))
            {
                if (opType == 1)
                {
                    Clipboard.SetFileDropList(new StringCollection() { filepath });
                }
                else if (opType == 2)
                {
                    AppUtility.OpenSelFile(filepath);
                }
                rel.SetValue(0, CfrV8Value.CreateInt(1));
            }
            else
            {
                // On failure the result is [0, message]; on success only slot 0 is set.
                rel.SetValue(0, CfrV8Value.CreateInt(0));
                rel.SetValue(1, CfrV8Value.CreateString("文件不存在或已被移除."));
            }
            e.SetReturnValue(rel);
        }

        /// <summary>
        /// 取消下载文件
        /// </summary>
        private void CancelDownFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The guid arrives URL-encoded, matching the encoding used in onDownloadProgress.
            FileDownloadQueue.RemoveDownload(HttpUtility.UrlDecode(e.Arguments[0].GetValue().ToString()));
        }

        /// <summary>
        /// 文件下载进度
        /// </summary>
        private void FileDownloadQueue_ProcessChanged(object sender, FileDownloadQueue.DownProgressEventArgs e)
        {
            // Reports [guid, progress, status, transId] to the page; the guid is URL-encoded here
            // and decoded again by OpenFile, CancelDownFile and AttachFileOp.
            ExecuteJavascript("onDownloadProgress('" + HttpUtility.UrlEncode(e.MsgFileModel.Guid) + "'," + e.Progress + "," + (int)e.Status + ",'" + e.MsgFileModel.TransId + "')");
            // Only a successful, completed download is recorded, so FileRecord lookups find the
            // file later.
            if (e.IsComplete && e.Status == FileDownloadQueue.DownloadStatus.Success)
            {
                //记录已下载的文件信息
                FileRecord.AddRecord(new FileRecordModel
                {
                    FileGuid = e.MsgFileModel.Guid,
                    FilePath = e.MsgFileModel.FileFullName
                });
                //如果不是另存文件的操作,则自动打开文件
                if (!e.MsgFileModel.IsSaveAs)
                {
                    AppUtility.OpenFile(e.MsgFileModel.FileFullName);
                }
            }
        }

        /// <summary>
        /// 打开文件(isForward,true为另存为文件,false为直接打开文件)
        /// </summary>
        private void OpenFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: [0] URL-encoded guid, [1] 1 for save-as, [2] fallback file name, [3]
            // transfer id.
            var guid = HttpUtility.UrlDecode(e.Arguments[0].StringValue);
            var isForward = MdConvert.ToInt32(e.Arguments[1].GetValue(), 0) == 1;
            var filename = e.Arguments[2].GetValue().ToString();
            var transId = MdConvert.ToString(e.Arguments[3].GetValue(), "");
            var filepath = FileRecord.GetRecord(guid);//记录中的真实文件名称
            // A recorded path wins over the page's file name, so the dialog and the local name use
            // the real file name.
            if (!string.IsNullOrWhiteSpace(filepath))
            {
                filename = Path.GetFileName(filepath);
            }
            if (File.Exists(filepath))
            {
                if (isForward)
                {
                    var fileExt = Path.GetExtension(filename);
                    // The save filter follows the extension, e.g. ".pdf" gives "*.pdf|*.pdf"; with
                    // no extension every file type is offered.
                    var savefile = SysDialog.SelectSaveFile(filename, string.IsNullOrWhiteSpace(fileExt) ? "所有文件(*.*)|*.*" : "*" + fileExt + "|*" + fileExt);
                    if (!string.IsNullOrWhiteSpace(savefile))
                    {
                        // An existing target is overwritten.
                        File.Copy(filepath, savefile, true);
                    }
                }
                else
                {
                    AppUtility.OpenFile(filepath);
                }
            }
            else if (Directory.Exists(filepath))
            {
                //文件夹
                AppUtility.OpenDir(filepath);
            }
            else
            {
                // When nothing is on disk, guids starting with "NW" (any case) return "0" and no
                // download is queued; no other path sets a return value.
                if (guid.ToUpper().StartsWith("NW"))
                {
                    e.SetReturnValue(CfrV8Value.CreateString("0"));
                    return;
                }
                if (isForward)
                {
                    var fileExt = Path.GetExtension(filename);
                    var savefile = SysDialog.SelectSaveFile(filename, string.IsNullOrWhiteSpace(fileExt) ? "所有文件(*.*)|*.*" : "*" + fileExt + "|*" + fileExt);
                    if (!string.IsNullOrWhiteSpace(savefile))
                    {
                        // Save-as downloads go straight to the chosen path.
                        FileDownloadQueue.AddDownload(new FileDownloadQueue.MsgFileDownModel(guid, savefile,transId, isForward));
                    }
                }
                else
                {
                    var localName = Path.GetFileName(filename);
                    // Plain opens download into the user's receive folder under the file's name.
                    var fileMountPath = DirManage.Instance.ReceiveFileDir(GlobalUser.logUserModel.Mdt) + localName;
                    if (File.Exists(fileMountPath))
                    {
                        // On a name clash the current time in yyyyMMddHHmmss form is put in front
                        // of the name, so an existing file is never overwritten.
                        fileMountPath = DirManage.Instance.ReceiveFileDir(GlobalUser.logUserModel.Mdt) + DateTime.Now.ToString("yyyyMMddHHmmss") + localName;
                    }
                    FileDownloadQueue.AddDownload(new FileDownloadQueue.MsgFileDownModel(guid, fileMountPath, transId, isForward));
                }
            }
        }

        #endregion

        #region 用户信息

        /// <summary>
        /// 保存用户会员信息
        /// </summary>
        private void SaveUserVip(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Updates are ignored unless argument 0 matches the logged-in user's id.
            if (MdConvert.ToInt32(e.Arguments[0].GetValue(), 0) != GlobalUser.logUserModel.UserID)
            {
                return;
            }
            var vipState = MdConvert.ToInt32(e.Arguments[1].GetValue(), 0);
            var compvipState = MdConvert.ToInt32(e.Arguments[2].GetValue(), 0);
            // UpdateUserInfo is raised only when either VIP state actually changed.
            if (GlobalUser.UserInfo.VipState != vipState || GlobalUser.UserInfo.CompVipState != compvipState)
            {
                GlobalUser.UserInfo.VipState = vipState;
                GlobalUser.UserInfo.CompVipState = compvipState;
                //刷新用户信息
                GlobalDelegate.Instance.UpdateUserInfo();
            }
        }

        #endregion

        #region 工作站

        /// <summary>
        /// 启动或关闭工作站
        /// </summary>
        private void StartWorkStation(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The address comes from the page in encrypted form and is decrypted before being
            // saved to the system config.
            var address = MdConvert.ToString(e.Arguments[0].GetValue(), "");//启动时的地址
            var config = SysConfig.GetSysConfig();
            config.StationAddress = IpAddressHandler.DecrptyIP(address);
            SysConfig.SaveSysConfig(config);
        }

        /// <summary>
        /// 查询工作站配置
        /// </summary>
        private void GetStationConfig(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns [client type, encrypted IP list, proxy address]; the list stays empty and
            // the address "" unless this is a workstation whose proxy is being started now.
            var config = SysConfig.GetSysConfig();
            var value = CfrV8Value.CreateArray(3);
            value.SetValue(0, CfrV8Value.CreateInt((int)config.clientType));
            var ips = CfrV8Value.CreateArray(0);
            value.SetValue(1, ips);
            value.SetValue(2, CfrV8Value.CreateString(""));
            if (config.clientType == ClientType.WorkStation)
            {
                string proxyAddress = "";
                //工作站打开
                if (!IsStartProxy)
                {
                    // Set before the port check, so a declined or failed start is not retried on
                    // later calls.
                    IsStartProxy = true;
                    string portProgram = "";

                    bool isContinue = true;
                    // If the proxy port is in use, the user is asked to close the named program;
                    // when no name is known the start is abandoned with a notice.
                    if (IpAddressHandler.IsUseProxyPort(ref portProgram))
                    {
                        if (!string.IsNullOrEmpty(portProgram))
                        {
                            if (MessageBox.Show("工作站服务端口被“" + portProgram + "”占用，如果需要启用工作站必须将其关闭，否则将无法启用工作站，是否立即关闭？", "工作站配置", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                            != DialogResult.Yes)
                            {
                                isContinue = false;
                            }
                        }
                        else
                        {
                            isContinue = false;
                            MessageBox.Show("工作站服务端口被某个应用程序或服务占用，如果需要启用工作站必须将其关闭，关闭后请重启迈迪万企链."
                                , "工作站配置", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    if (isContinue)
                    {
                        //将ip地址加密后返回
                        var list = IpAddressHandler.GetOrderIp();
                        // Local IPs are returned in GetOrderIp order, each encrypted.
                        ips = CfrV8Value.CreateArray(list.Count);
                        for (int i = 0; i < list.Count; i++)
                        {
                            ips.SetValue(i, IpAddressHandler.EncryptIP(list[i]));
                        }
                        value.SetValue(1, ips);

                        // The proxy is started only after the IP list is built; its address is the
                        // third item of the result.
                        proxyAddress = ProxyServerHandler.StartProxy();
                        value.SetValue(2, proxyAddress);
                    }                    
                }
            }
            e.SetReturnValue(value);
        }

        #endregion

        /// <summary>
        /// 查看图片
        /// </summary>
        /// <param name="weburl">网站目录</param>
        /// <param name="imgurl">图片地址</param>
        /// <param name="width">宽</param>
        /// <param name="heigth">高</param>
        /// <param name="list">附件列表</param>
        private void ViewImage(string weburl, string imgurl, int width, int heigth, List<string> list)
        {
            // One image viewer is created on first use and reused; later calls only change its
            // image and list.
            if (_frmViewImg == null)
            {
                _frmViewImg = new ViewPic(weburl, width, heigth, list);
            }
            _frmViewImg.SetImgUrl(imgurl, width, heigth, list);
            SingleForm.ShowActive(_frmViewImg);
        }

        /// <summary>
        /// 注册组合快捷键
        /// </summary>
        private void RegisterHotKeys()
        {
            // The helper exists before registration, so WndProc can forward messages once the hot
            // key is live; the hot key opens the same capture as CaptrueImg.
            _hotKey = new HotKeyHelper();
            this.RequireUIThread(() =>
            {
                _hotKey.Regist(this.Handle, 3, Keys.A, CaptrueImage);
            });
        }

        /// <summary>
        /// 窗体消息处理
        /// </summary>
        /// <param name="m">消息</param>
        protected override void WndProc(ref Message m)
        {
            // Every message is offered to the hot key helper first and then passed on to the base
            // form; before RegisterHotKeys runs the helper is null and is skipped.
            _hotKey?.ProcessHotKey(m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// 显示菜单
        /// </summary>
        private void ShowMenu(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: [0] vertical offset from the window top, [1] show flag. Nothing happens
            // until OnLoadEnd has created the menu.
            var y = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0);
            var bShow = MdConvert.ToInt32(e.Arguments[1].GetValue(), 0) > 0;
            if (_cxtMenu == null)
            {
                return;
            }
            if (bShow)
            {
                // A show request while IsCheck is true closes the menu instead, so the same call
                // toggles it.
                if (_cxtMenu.IsCheck)
                {
                    _cxtMenu.contextMenu.Close();
                }
                else
                {
                    // Screen position is 56 pixels right of the window's left edge and the offset
                    // below its top; e.g. Top 100 and offset 400 give y 500.
                    y = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0) + this.Top;
                    var x = this.Left + 56;
                    _cxtMenu.contextMenu.Show(new Point(x, y));
                    _cxtMenu.IsCheck = true;
                }
            }
            else
            {
                _cxtMenu.contextMenu.Close();
            }
        }

        /// <summary>
        /// 打开指定主页
        /// </summary>
        public void OpenMainType(string type)
        {
            // Tells the page which tab to open, then brings the main window forward.
            ExecuteJavascript("onOpenTab('" + type + "')");
            BaseData.SingleForm.ShowMainFrm();
        }

        /// <summary>
        /// 打开我的信息
        /// </summary>
        public void OpenMyInfo()
        {
            ExecuteJavascript("onOpenMyInfo()");
        }

        public void OpenDownLoadList(SysPluginModel pluginModel)
        {
            // When the download list form exists the plugin is added to it directly; otherwise it
            // is queued and the page is told, and the queue is drained by OpenDownList.
            Forms.DownLoadList downList = Forms.DownLoadList.Form();
            if (downList != null)
            {
                SingleForm.ShowActive(downList);
                downList.AddDownItem(pluginModel);
                return;
            }
            waitPluginList.Add(pluginModel);
            ExecuteJavascript("onDownProgress(" + pluginModel.ObjectToJSON() + ")");
        }

        /// <summary>
        /// 添加检索历史记录
        /// </summary>
        private void AddSearchRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Arguments: [0] resource type, [1] id; each entry gets the current time.
            var restype = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0);
            var searchid = MdConvert.ToInt32(e.Arguments[1].GetValue(), 0);
            var searchtime = DateTime.Now;
            UserSearch.AddUserSearch(new UserSearchModel
            {
                ResType = (ResType)restype,
                SearchId = searchid,
                SearchTime = searchtime
            });
        }

        /// <summary>
        /// 获取检索历史记录
        /// </summary>
        private void GetSearchRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns the whole search history as one JSON string.
            var searchjson = UserSearch.GetUserSearchList().ObjectToJSON();
            e.SetReturnValue(CfrV8Value.CreateString(searchjson));
        }
        
        /// <summary>
        /// 激活窗体最前端
        /// </summary>
        private void ActiveMainWindow()
        {
            SingleForm.ShowActive(this);
        }
        /// <summary>
        /// 设置
        /// </summary>
        private void SetGlobalConfigExcute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Only argument 1 is read; TopMost is on only when its text is "true" in any case.
            GlobalUser.userConfig.TopMost = e.Arguments[1].GetValue().ToString().ToLower() == "true";

            // The change is applied to the live window before being saved.
            BaseData.SingleForm.MainFrom.TopMost = GlobalUser.userConfig.TopMost;
            BaseData.UserConfig.SaveConfig();
        }

        /// <summary>
        /// Releases the designer container, if any, before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup; its size and title are overridden in the constructor by
        /// MainFormSizeInit.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.SuspendLayout();
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "迈迪万企链";
            this.ResumeLayout(false);
        }
    }
}
