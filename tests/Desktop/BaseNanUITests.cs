/*
 * xUnit tests that call the functions a BaseNanUI window registers on its page's global object,
 * the way page script would, and check the resulting windows, sent scripts, clipboard, files,
 * started processes and raised events. Ui.Run carries every step onto the UI thread, and Shell
 * records the commands that were started. Shared state such as SingleForm.MainFrom, dicForms,
 * GlobalUser, saved config and GlobalDelegate handlers is swapped in for a call and put back
 * afterwards. The "Desktop" collection keeps these tests from running in parallel with others that
 * share that state.
 */
using BaseControl;
using BaseData;
using CCP;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Microsoft.Win32;
using NetDimension.NanUI;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static Tests.Desktop.Ui;

namespace Tests.Desktop
{
    /// <summary>The page functions every window registers, called as the page would.</summary>
    [Collection("Desktop")]
    public class BaseNanUITests
    {
        /// <summary>
        /// One address for every test window. The openFrm tests add a suffix so the new window can
        /// be found by its Url.
        /// </summary>
        private const string Home = "http://page.example/";

        /// <summary>Its class name picks the main splash image.</summary>
        public class Main : BaseNanUI
        {
            public Main() : base(Home, true) { }

            /// <summary>
            /// Exposes Chromium, so tests can raise key events and read DevToolsShown.
            /// </summary>
            public BrowserCore Core => Chromium;
        }

        /// <summary>
        /// A second class name, used in the splash test to check that a window gets no splash
        /// image.
        /// </summary>
        public class MsgQuestion : BaseNanUI
        {
            public MsgQuestion() : base(Home, true) { }
        }

        /// <summary>
        /// Creates the form on the UI thread and shows it unless show is false.
        /// </summary>
        private static T Open<T>(Func<T> make, bool show = true) where T : Form => Ui.Run(() => { var f = make(); if (show) f.Show(); return f; });

        /// <summary>
        /// Not shown yet when show is false, so state changes can be made before showing.
        /// </summary>
        private static FrmCanResize Page(bool show = true) => Open(() => new FrmCanResize(Home, 300, 200), show);

        /// <summary>
        /// Calls the named page function on the UI thread and returns the page value.
        /// </summary>
        private static CfrV8Value Call(Formium f, string name, params CfrV8Value[] args) => Ui.Run(() => f.GlobalObject.Call(name, args));

        /// <summary>The page value as text: the object's named properties, or else the array's items.</summary>
        private static string Text(CfrV8Value v, params string[] keys) =>
            string.Join(" ", (keys.Length > 0 ? keys.Select(v.GetValue) : Enumerable.Range(0, v.ArrayLength).Select(v.GetValue)).Select(x => x.GetValue()));

        /// <summary>The scripts sent to the page, without the state reports.</summary>
        private static string[] Sent(Formium f) => f.ExecutedScripts.Where(s => !s.StartsWith("onChangeState")).ToArray();

        /// <summary>Runs the call from window "a" while it and the main window are registered.</summary>
        private static (Formium, Formium) Windows(Action<Formium> call)
        {
            // Keeps the real main form so it can be restored. Registering "a" in dicForms lets
            // name-addressed calls reach it.
            var (main, a, kept) = (Page(), Page(), SingleForm.MainFrom);
            SingleForm.MainFrom = main;
            SingleForm.dicForms["a"] = a;
            call(a);
            SingleForm.MainFrom = kept;
            SingleForm.dicForms.Remove("a");
            return (main, a);
        }

        /// <summary>Makes the call with only this handler on the GlobalDelegate event (the main window's own would end the process).</summary>
        private static void With(string name, Delegate handler, Action call)
        {
            // Replaces the private backing field of the event rather than adding a handler, so
            // only this handler runs. The earlier delegate is restored in finally, even if the
            // call throws.
            var field = typeof(GlobalDelegate).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            var kept = field.GetValue(GlobalDelegate.Instance);
            field.SetValue(GlobalDelegate.Instance, handler);
            try { call(); } finally { field.SetValue(GlobalDelegate.Instance, kept); }
        }

        /// <summary>
        /// A fresh Mdt gives a user with no config or data saved by earlier tests.
        /// </summary>
        private static void NewUser() => GlobalUser.UserInfo = new UserModel { UserID = 5, Mdt = Guid.NewGuid().ToString("N") };

        [Fact]
        public void WindowControl_SetsTheStateAndReportsIt()
        {
            // Xvfb has no window manager to change a shown window's state: it changes before showing, the resize done here.
            var f = Page(false);
            // Each row holds the function, the expected WindowState, the state name reported, and
            // the expected FormState. Minimizing leaves FormState at Maximized, the state before
            // it.
            foreach (var (call, state, js, kept) in new[] { ("maxFrm", FormWindowState.Maximized, "max", FormWindowState.Maximized),
                ("minFrm", FormWindowState.Minimized, "min", FormWindowState.Maximized), ("normalFrm", FormWindowState.Normal, "normal", FormWindowState.Normal) })
            {
                Call(f, call);
                Ui.Run(() => f.Width++);
                // The last script sent must be the report for this state.
                Assert.Equal(new object[] { state, $"onChangeState('{js}')", kept }, new object[] { f.WindowState, f.ExecutedScripts.Last(), f.FormState });
            }
            Ui.Run(() => f.Show());
            // hideFrm hides the window without disposing it and reports "hide".
            Call(f, "hideFrm");
            Assert.Equal(new object[] { false, "onChangeState('hide')" }, new object[] { f.Visible, f.ExecutedScripts.Last() });
            // With IsCanClose false, closeWindow only hides the window; with true, the same call
            // disposes it.
            Ui.Run(() => { f.Show(); f.IsCanClose = false; });
            Call(f, "closeWindow");
            Assert.False(f.Visible || f.IsDisposed);
            f.IsCanClose = true;
            Call(f, "closeWindow");
            Assert.True(f.IsDisposed);
        }

        [Theory]
        [InlineData(1, typeof(FrmCanResize))]
        [InlineData(0, typeof(FrmNoResize))]
        public void OpenFrm_OpensANewWindow(int canResize, Type type)
        {
            string url = Home + "new" + canResize;
            // The fourth argument picks the window type: 1 gives FrmCanResize, 0 gives
            // FrmNoResize. The new window is shown at the given size and starts with IsCanClose
            // false.
            Call(Page(), "openFrm", url, 420, 310, canResize, "", 0);
            var w = Ui.Run(() => Application.OpenForms.OfType<BaseNanUI>().Single(x => x.Url == url));
            Assert.Equal(new object[] { type, 420, 310, false, true }, new object[] { w.GetType(), w.Width, w.Height, w.IsCanClose, w.Visible });
        }

        [Fact]
        public void OpenFrm_NamedWindowsOpenOnce_SpecialOnesGoToTheMainWindow()
        {
            var f = Page();
            // A window named "one" opens once. A second call with the same name keeps the first
            // window, whose Url stays …one.
            Call(f, "openFrm", Home + "one", 400, 300, 1, "one", 1);
            var one = SingleForm.dicForms["one"];
            Call(f, "openFrm", Home + "two", 400, 300, 1, "one", 1);
            Assert.Equal(Home + "one", ((Formium)SingleForm.dicForms["one"]).Url);
            // Closing the window removes its name from dicForms, so the name can be used again.
            Ui.Run(() => one.Close());
            Assert.False(SingleForm.dicForms.ContainsKey("one"));

            object[] spec = null;
            // The name GlobalSetting opens nothing here and raises OpenSpecFrmEvent instead. The
            // event gets the lower-cased name as key and the last argument 1 as true.
            With("OpenSpecFrmEvent", (GlobalDelegate.OpenSpecFrmEventHandler)((u, w, hh, key, name, close) => spec = new object[] { u, w, hh, key.Key, name, close }),
                () => Call(f, "openFrm", Home + "set", 500, 400, 0, "GlobalSetting", 1));
            Assert.Equal(new object[] { Home + "set", 500, 400, "globalsetting", "GlobalSetting", true }, spec);

            // The name "main" with an empty url shows the existing hidden main form instead of
            // opening a new one.
            var (main, kept) = (Open(() => new Main(), false), SingleForm.MainFrom);
            SingleForm.MainFrom = main;
            Call(f, "openFrm", "", 0, 0, 0, "main", 0);
            SingleForm.MainFrom = kept;
            Assert.True(main.Visible);
        }

        [Theory]
        [InlineData("", "load('it\\'s')", "load('it\\'s')")]
        [InlineData("MAIN", "load('it\\'s')", null)]
        [InlineData("a,none", null, "load('it\\'s')")]
        public void ExecuteFun_CallsTheNamedWindows(string names, string toMain, string toA)
        {
            // A comma in names means passing them as a script array instead of a single string.
            var (main, a) = Windows(f => Call(f, "executeFun", names.Contains(",") ? Arr(names.Split(',')) : names, "load", "it's"));
            Assert.Equal(new[] { toMain, toA }, new[] { Sent(main).SingleOrDefault(), Sent(a).SingleOrDefault() });
        }

        [Fact]
        public void Emit_ReachesEveryWindow()
        {
            var (main, a) = Windows(f => { Call(f, "emit", "refresh", "c:\\it's\r\n2"); Call(f, "emit", "ping", ""); });
            // The data is sent inside single quotes with backslash, quote and line break escaped.
            // Empty data arrives as the text "" inside the quotes.
            var sent = new[] { @"onTaskTransfer('refresh','c:\\it\'s\r\n2')", "onTaskTransfer('ping','\"\"')" };
            // Both windows get the same two scripts in the order they were emitted.
            Assert.Equal(new[] { sent, sent }, new[] { Sent(main), Sent(a) });
        }

        [Fact]
        public void GetInfoAndGetOnline_DescribeTheUser()
        {
            GlobalUser.UserInfo = new UserModel { UserID = 7, Token = "tk", UserName = "zs", CompName = "c", VipState = 2, UserAuth = new ArrayList { "Plugin", "Drive" } };
            GlobalUser.IsOnline = true;
            var f = Page();
            var r = Call(f, "getInfo");
            // Expects ViewName to carry UserName and RanGuid to carry WebVer.
            Assert.Equal("7 tk zs c 2 " + GlobalUser.WebVer, Text(r, "UserID", "Token", "ViewName", "CompName", "VipState", "RanGuid"));
            // Auth lists the UserAuth entries, and GetOnline gives 1 while online and 0 otherwise.
            Assert.Equal("Plugin Drive 1", Text(r.GetValue("Auth")) + " " + Call(f, "GetOnline").IntValue);
            GlobalUser.IsOnline = false;
            Assert.Equal(0, Call(f, "GetOnline").IntValue);
        }

        [Fact]
        public void PersonalAndSysConfig_AreTheSavedSettings()
        {
            NewUser();
            // The saved config is read back as JSON through GetSysConfig, then reset before
            // asserting so no other test sees the proxy.
            SysConfig.SaveSysConfig(new SysConfigModel { ProxyAddress = "127.0.0.1:8888" });
            var f = Page();
            var sys = JsonObj.Parse(Call(f, "GetSysConfig").StringValue);
            SysConfig.SaveSysConfig(new SysConfigModel());
            Assert.Equal("127.0.0.1:8888", sys.Get("ProxyAddress"));
            // The unknown key Other is sent as well. Voice is not set here and reads back True for
            // this new user.
            Call(f, "SetPersonalConfig", Obj(("TopMost", true), ("OpenNewTab", 2), ("ChatFontStyle", "14,b"), ("Exittype", 1), ("EscShow", true), ("Other", 5)));
            GlobalUser.UserInfo = GlobalUser.UserInfo;
            var r = Call(f, "GetPersonalConfig");
            Assert.Equal("True 2 14,b 1 1 True", Text(r, "TopMost", "OpenNewTab", "ChatFontStyle", "Exittype", "EscShow", "Voice"));
        }

        [Fact]
        public void SetDebug_LetsF5Reload_F12ShowsTheTools()
        {
            // With debugging off, F5 (116) and F12 (123) do nothing. After SetDebug, F5 reloads
            // once and F12 shows the dev tools. IsCanDebug is switched off again afterwards for
            // later tests.
            GlobalUser.IsCanDebug = false;
            var f = Open(() => new Main());
            int loads = 0;
            f.LoadHandler.OnLoadStart += (s, e) => loads++;
            Ui.Run(() => { f.Core.KeyboardHandler.RaiseKeyEvent(116); f.Core.KeyboardHandler.RaiseKeyEvent(123); });
            Assert.Equal(new object[] { 0, false }, new object[] { loads, f.Core.DevToolsShown });
            Call(f, "SetDebug");
            Ui.Run(() => { f.Core.KeyboardHandler.RaiseKeyEvent(116); f.Core.KeyboardHandler.RaiseKeyEvent(123); });
            GlobalUser.IsCanDebug = false;
            Assert.Equal(new object[] { 1, true }, new object[] { loads, f.Core.DevToolsShown });
        }

        [Fact]
        public void Clipboard_TextAndFiles()
        {
            var f = Page();
            // PasteClipboard puts the text on the clipboard and returns 1 as its first item.
            Assert.Equal(new object[] { 1, "粘贴" }, new object[] { Call(f, "PasteClipboard", "粘贴").GetValue(0).IntValue, Ui.Run(() => Clipboard.GetText()) });
            Call(f, "SaveClipboard", "saved");
            Assert.Equal("saved", Ui.Run(() => Clipboard.GetText()));
            // With no file list the result is empty; two files give their paths joined by commas.
            Assert.Equal("", Call(f, "GetClipperPath").StringValue);
            Ui.Run(() => Clipboard.SetFileDropList(new StringCollection { "/tmp/a", "/tmp/b" }));
            Assert.Equal("/tmp/a,/tmp/b", Call(f, "GetClipperPath").StringValue);
        }

        [Fact]
        public void SelectFileAndDir_ReturnTheChoice()
        {
            var f = Page();
            string file = Shell.Script("chosen.txt");
            // When the dialog is answered with Open, SelectFile returns that file; with Cancel it
            // returns an empty string. SelectDir answered with OK returns the folder it was given.
            Assert.Equal(file, Ui.Run(() => { Ui.Answer("Open", _ => file); return f.GlobalObject.Call("SelectFile"); }).StringValue);
            Assert.Equal("", Ui.Run(() => { Ui.Answer("Cancel"); return f.GlobalObject.Call("SelectFile"); }).StringValue);
            Assert.Equal(Shell.Dir.TrimEnd('/'), Ui.Run(() => { Ui.Answer("OK"); return f.GlobalObject.Call("SelectDir", Shell.Dir.TrimEnd('/')); }).StringValue);
        }

        [Fact]
        public void ViewFile_OpensTheFileOrItsFolder()
        {
            var f = Page();
            string file = Shell.Dir + "doc.pdf", gone = Shell.Dir + "gone.pdf";
            File.WriteAllText(file, "");
            // The key containing a space is stored as given; IsDownLoadFile below finds it by its
            // URL-encoded form "k%201".
            FileRecord.AddRecord(new FileRecordModel { FileGuid = "k 1", FilePath = file });
            FileRecord.AddRecord(new FileRecordModel { FileGuid = "k2", FilePath = gone });
            // A missing file opens its folder instead, while an existing one, found by key, opens
            // the file itself.
            Call(f, "ViewFile", gone);
            Assert.True(Shell.Ran("xdg-open " + Shell.Dir.TrimEnd('/')));
            Call(f, "ViewFileByKey", "k 1");
            Assert.True(Shell.Ran("xdg-open " + file));
            // Gives 1 only for the key of an existing file. The key of a missing file and an
            // unknown key both give 0.
            Assert.Equal(new[] { 1, 0, 0 }, new[] { "k%201", "k2", Guid.NewGuid().ToString() }.Select(k => Call(f, "IsDownLoadFile", k).IntValue));
        }

        [Theory]
        [InlineData(null, "abc.png")]
        [InlineData("mine", "mine.png")]
        public void SaveAsFile_DownloadsWhereTheUserChose(string typed, string saved)
        {
            GlobalUser.UserInfo = new UserModel { Token = "tk" };
            var f = Page();
            using (var server = new LoopbackServer((r, b) => r.Headers["Token"] == "tk" ? "image" : null))
            {
                // The download must carry Token "tk" and request the URL's path. Afterwards the
                // target folder is opened.
                Ui.Run(() => { Ui.Answer("Save", name => Shell.Dir + (typed ?? name)); f.GlobalObject.Call("SaveAsFile", "a/b:c", "png", "http://files.example/img/1.png"); });
                Assert.True(Shell.Ran("xdg-open " + Shell.Dir.TrimEnd('/')));
                Assert.Equal("image", File.ReadAllText(Shell.Dir + saved));
                Assert.Contains("GET /img/1.png", server.Requests);
            }
        }

        [Fact]
        public void SendMsg_SendsThroughTheIMService()
        {
            var f = Page();
            // Sends from u1 to u2, then logs in as u2 and out again. After that, the message must
            // be in listOfflineMsg with the returned id and its UTF-8 text.
            CCPCall.instance.configInfo.username = "u1";
            CCPCall.instance.LoginCCP();
            var r = Call(f, "SendMsg", "u1", "你好", "u2", "t9");
            CCPCall.instance.configInfo.username = "u2";
            CCPCall.instance.LoginCCP();
            CCPCall.instance.LogOutCCP();
            string id = r.GetValue(1).StringValue;
            // Reply items are 1, the message id, the send time (within the last minute), and the
            // last argument t9 echoed back.
            Assert.Equal($"1 {id} {r.GetValue(2).StringValue} t9", Text(r));
            Assert.InRange(DateTime.Parse(r.GetValue(2).StringValue), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Contains(CCPCall.listOfflineMsg, m => m.msgId == id && Encoding.UTF8.GetString(m.msgContent) == "你好");
            // With an empty last argument, the first item is 0.
            Assert.Equal(0, Call(f, "SendMsg", "u1", "x", "u2", "").GetValue(0).IntValue);
        }

        [Theory]
        [InlineData(2000, 1)]
        [InlineData(2001, 0)]
        public void MsgIsCanSend_AllowsUpTo2000Bytes(int bytes, int expected)
        {
            Assert.Equal(expected, Call(Page(), "MsgIsCanSend", new string('a', bytes)).IntValue);
        }

        [Fact]
        public void ExitSys_SavesANormalExitAndAsksToExit()
        {
            NewUser();
            // Starts from FangShiYi. exitSys must save Normal and raise ExitSysEvent with true.
            GlobalUser.userConfig.Exittype = ExitType.FangShiYi;
            UserConfig.SaveConfig();
            bool? exit = null;
            var f = Page();
            With("ExitSysEvent", (GlobalDelegate.ExitSysEventHandler)(x => exit = x), () => Call(f, "exitSys"));
            Assert.Equal(new object[] { true, ExitType.Normal }, new object[] { exit, UserConfig.GetConfig().Exittype });
        }

        [Fact]
        public void AsyncOldPlugins_GivesTheOldClientsPluginsOnce()
        {
            NewUser();
            // An older install in a fresh folder: config.db maps user 5 to it, and data.db lists
            // abcd as bx 1.0 in group g, with no plugin folder made.
            string old = Directory.CreateDirectory(Shell.Dir + Guid.NewGuid().ToString("N")).FullName + "/";
            File.WriteAllText(old + "client.exe", "");
            Database.Execute(old + "config.db", "create table md_loginduser(UserID, DataPath); insert into md_loginduser values(5, @path)", old);
            SQLiteHelper.Query("Data Source=" + old + "data.db", "create table md_plugin(GroupID, GUID, SoftID, Version); insert into md_plugin values(1, 'abcd', 'bx', '1.0');"
                + "create table md_plugin_group(GroupID, GroupName); insert into md_plugin_group values(1, 'g'); create table md_userconfig(pluginpath); select 1");
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\desk5b";
            var uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(key);
            uninstall.SetValue("DisplayName", "迈迪万企链2017");
            uninstall.SetValue("DisplayIcon", old + "client.exe");
            try
            {
                var f = Page();
                var first = Call(f, "AsyncOldPlugins");
                var again = Call(f, "AsyncOldPlugins");
                // The first call returns 1 and the group JSON. The plugin path is under the old
                // folder's Plugin, with isExists false because nothing is there. The second call
                // returns 0 and an empty string.
                Assert.Equal($"1 [{{\"groupName\":\"g\",\"plugins\":[{{\"guid\":\"abcd\",\"softKey\":\"bx\",\"softVer\":\"1.0\",\"pluginPath\":\"{old}Plugin/abcd/1.0\",\"isExists\":false}}]}}] 0 ",
                    Text(first) + " " + Text(again));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Theory]
        [InlineData("cg", "3.0", 0)]
        [InlineData("cg", "2.0", 2)]
        [InlineData("zz", "3.0", 1)]
        public void GetLocalPluginAndOpenPlugin_CompareWithTheInstalledVersion(string softKey, string version, int expected)
        {
            NewUser();
            // Full path form, so it matches the softPath reported by GetLocalPlugin exactly.
            string dir = new DirectoryInfo(Path.Combine(AppUtility.StartupPath, "Plugin", "cg", "3.0")).FullName;
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "cg.exe"), "");
            SysPluginModel opened = null;
            var f = Page();
            string local = null;
            int open = 0;
            With("OpenPluginEvent", (GlobalDelegate.OpenPluginEventHandler)(p => opened = p),
                () => (local, open) = (Call(f, "GetLocalPlugin").StringValue, Call(f, "OpenPlugin", Obj(("BaseFile", "cg.exe"), ("SoftKey", softKey), ("Version", version))).IntValue));
            // Deleted before asserting, so a failed assertion leaves no plugin folder for other
            // tests.
            Directory.Delete(Path.Combine(AppUtility.StartupPath, "Plugin"), true);
            Assert.Equal($"[{{\"softKey\":\"cg\",\"softVer\":\"3.0\",\"softPath\":\"{dir}\"}}]", local);
            Assert.Equal(new object[] { expected, expected == 0 ? dir : null }, new object[] { open, opened?.SavePath });
        }

        [Fact]
        public void ViewImgDownloadPluginLocalPluginExists_AskTheMainWindow()
        {
            SysPluginModel got = null;
            object[] img = null;
            string asked = null;
            CfrV8Value r = null;
            var f = Page();
            // ViewImg passes all five arguments to ViewImgEvent, with the script array arriving as
            // a list.
            With("ViewImgEvent", (GlobalDelegate.ViewImgEventHandler)((u, s, i, m, l) => img = new object[] { u, s, i, m, string.Join(",", l) }),
                () => Call(f, "ViewImg", "http://img/1", "http://img/s", 1, 2, Arr("http://img/0", "http://img/1")));
            // The plugin object's fields arrive in the event as a SysPluginModel.
            With("DownloadPluginEvent", (GlobalDelegate.DownloadPluginEventHanlder)(p => got = p),
                () => Call(f, "downloadPlugin", Obj(("BaseFile", "cg.exe"), ("SoftKey", "cg"), ("Version", "3.0"), ("SavePath", "/p"))));
            // LocalPluginExists passes the key to the event and returns the two strings the
            // handler gives.
            With("LocalPluginExistsEvent", (GlobalDelegate.LocalPluginExistsEventHandler)(k => { asked = k; return new[] { "1", "/p/" + k }; }),
                () => r = Call(f, "LocalPluginExists", "cg"));
            Assert.Equal(new object[] { "http://img/1", "http://img/s", 1, 2, "http://img/0,http://img/1" }, img);
            Assert.Equal("cg.exe cg 3.0 /p", $"{got.BaseFile} {got.SoftKey} {got.Version} {got.SavePath}");
            Assert.Equal("cg 1 /p/cg", asked + " " + Text(r));
        }

        [Theory]
        [InlineData("tool.exe|-k cg", 1, "", "tool.exe -k cg")]
        [InlineData("tool.exe", 1, "", "tool.exe ")]
        [InlineData("none.exe|-k", 0, "文件不存在或已被删除.", null)]
        [InlineData("none.exe", 0, "文件不存在或已被删除.", null)]
        public void OpenLocalPlugin_StartsTheProgram(string arg, int ok, string error, string ran)
        {
            Shell.Script("tool.exe");
            var r = Call(Page(), "OpenLocalPlugin", Shell.Dir + arg);
            Assert.Equal(ok + " " + error, Text(r));
            Assert.True(ran == null || Shell.Ran(ran));
        }

        [Fact]
        public void Popups_OpenInTheSystemBrowser_DraggedFilesAreKept()
        {
            string page = "http://pages.example/popup?a=1&b=2";
            var f = Page();
            // The popup is handled (true) and its URL is opened with xdg-open, query string
            // intact.
            Assert.True(Ui.Run(() => f.LifeSpanHandler.RaiseBeforePopup(page)));
            Assert.True(Shell.Ran("xdg-open " + page));
            Ui.Run(() => f.DragHandler.RaiseDragEnter("/tmp/a.txt", "/tmp/b.txt"));
            // Dragged paths are returned once, and a second read is empty.
            Assert.Equal(new[] { "/tmp/a.txt", "/tmp/b.txt" }, Ui.Run(() => f.GetDragFiles()));
            Assert.Empty(Ui.Run(() => f.GetDragFiles()));
        }

        [Fact]
        public void Showing_SetsTheWaitBackgroundAndTheProxies()
        {
            // Station mode with a station address. Showing a window must set both the web API
            // proxy and the browser's socks5 proxy to that address.
            SysConfig.SaveSysConfig(new SysConfigModel { clientType = ClientType.UseStation, StationAddress = "127.0.0.1:1081" });
            var forms = Ui.Run(() => new BaseNanUI[] { new Main(), new MsgQuestion(), new FrmNoResize(Home, 300, 200) });
            Ui.Run(() => Array.ForEach(forms, x => x.Show()));
            // Captured here, before the config is reset and SetWebAPIProxy clears the web API
            // proxy.
            string proxy = WebAPI.CurrProxyClass?.ProxyHost + ":" + WebAPI.CurrProxyClass?.ProxyPort;
            Assert.Equal("socks5://127.0.0.1:1081", CfxRequestContext.GetGlobalContext().GetPreference("proxy").GetDictionary().GetString("server"));
            SysConfig.SaveSysConfig(new SysConfigModel());
            AppUtility.SetWebAPIProxy();
            // Main and FrmNoResize get a splash image, and MsgQuestion gets none.
            Assert.Equal(new[] { true, false, true }, forms.Select(x => x.SplashImage != null));
            Assert.Equal("127.0.0.1:1081", proxy);
            Assert.Null(WebAPI.CurrProxyClass);
        }
    }
}
