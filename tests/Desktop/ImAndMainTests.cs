/*
 * Drives the main window's IM-facing page functions and the MessageHelper callbacks, and checks
 * what reaches the page through the scripts the form executed. Each test opens a MainWindow for
 * user 62, either shown so its page loads and signs in, or with only a handle when the page isn't
 * needed. The constructor and Dispose clear the NewMsgEvent and ConnError handlers and the static
 * heartbeat timer through reflection. These live on a singleton or in static fields, so without
 * the reset a previous window's handlers would carry into the next test. The constructor also
 * deletes the user's doc folder, so settings start empty.
 */
using BaseControl;
using BaseData;
using BaseUI;
using CCP;
using Chromium.Remote;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static Tests.Desktop.Ui;

namespace Tests.Desktop
{
    /// <summary>The IM service joined to the main window, and the main window's page functions, as the page calls them.</summary>
    [Collection("Desktop")]
    public class ImAndMainTests : IDisposable
    {
        /// <summary>
        /// The user every test signs in as, which makes SendMsg to 62 a message to oneself.
        /// </summary>
        private const int Me = 62;

        /// <summary>A user of its own whose settings start anew; no handlers of earlier windows on the IM events.</summary>
        public ImAndMainTests()
        {
            // Dispose runs first to clear whatever an earlier test or test class left behind.
            Dispose();
            Directory.Delete(DirManage.Instance.GetSysDocDir("m" + Me), true);
        }

        /// <summary>Also stops the heartbeat a shown window started, so the next one starts it anew.</summary>
        public void Dispose()
        {
            // Nulls the event fields on the singleton, dropping every subscriber at once.
            foreach (var name in new[] { "NewMsgEvent", "ConnError" })
                typeof(MessageHelper).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MessageHelper.Instance, null);
            // The timer is static, so it is disposed and set to null to let the next shown window
            // create it again.
            var beat = typeof(HeartBeatHandler).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static);
            ((IDisposable)beat.GetValue(null))?.Dispose();
            beat.SetValue(null, null);
        }

        /// <summary>The main window; shown, its page loads and it signs in to the IM service.</summary>
        private static MainWindow Open(bool show = true)
        {
            var w = new MainWindow(Me);
            // A shown window is waited on until onSwitchOnlineState(1) has run. A hidden one only
            // gets its handle created.
            if (show)
            {
                Ui.Run(() => w.Form.Show());
                Assert.True(Ui.WaitFor(() => w.Form.ExecutedScripts.Contains("onSwitchOnlineState(1)")));
            }
            else Ui.Run(() => w.Form.Handle);
            return w;
        }

        /// <summary>The messages shown in the window, [msg, selected], from each Session_ReceiveMsg.</summary>
        private static string[] Shown(Form f) => Sent(f, Pre).Select(s => JArray.Parse(s.Substring(Pre.Length, s.Length - Pre.Length - 2).Replace("\\'", "'").Replace("\\\\", "\\")))
            .Select(a => $"{a[0]["SendId"]}>{a[0]["ReceiveId"]} {a[0]["MsgId"]} {a[0]["MsgContent"]} {a[1]}").ToArray();

        /// <summary>
        /// The script prefix that comes before the JSON array. Shown strips it, drops the two
        /// trailing characters ') and undoes the escaping of ' and \.
        /// </summary>
        private const string Pre = "onTaskTransfer('Session_ReceiveMsg','";

        /// <summary>
        /// A message to oneself is shown in the main form and in every form held in
        /// SingleForm.dicForms, with selected 0, and it raises no failure.
        /// </summary>
        [Fact]
        public void SendMsg_ToTheSignedInUser_ReachesEveryWindow()
        {
            using (var w = Open())
            {
                var chat = Ui.Run(() => new FrmCanResize("http://page.example/", 300, 200));
                SingleForm.dicForms["chat"] = chat;
                try
                {
                    // The content holds an apostrophe and an escaped backslash and quote, to check
                    // that the escaping survives the trip to the page.
                    const string text = @"[0,""it's\\""]";
                    // Index 1 of the result is the message id, which appears in the shown text.
                    var r = w.Call("SendMsg", "62", text, "62", "t1");
                    Assert.True(Ui.WaitFor(() => Sent(chat, Pre).Length == 1));
                    var shown = new[] { $"62>62 {r.GetValue(1).StringValue} {text} 0" };
                    Assert.Equal(new[] { shown, shown }, new[] { Shown(w.Form), Shown(chat) });
                    Assert.Empty(Sent(w.Form, "onFailedMsg"));
                }
                finally
                {
                    // Removed in finally so the shared dictionary does not keep a disposed form.
                    SingleForm.dicForms.Remove("chat");
                    Ui.Run(() => chat.Dispose());
                }
            }
        }

        /// <summary>A message as the IM service hands it on: own and system messages and silenced groups are shown plainly; a shake restores the window unless shaking is off.</summary>
        [Theory]
        [InlineData("62", "[0,[[99]]]", 0, true, "0", false)]
        [InlineData("7", "[3,[[99]]]", 0, true, "0", false)]
        [InlineData("7", "[0,[[99]]]", 1, true, "0", false)]
        [InlineData("7", "[0,[[99]]]", 2, true, "1", true)]
        [InlineData("7", "[0,[[99]]]", 0, false, null, false)]
        [InlineData("7", "[0,[[1]]]", 0, true, "0", false)]
        [InlineData("7", "hello", 0, true, null, false)]
        public void ReceivedMessage_IsShownByKind(string from, string text, int group, bool shake, string selected, bool restored)
        {
            // With the silence list [g1, 5], group 1 (receiver g1) is silenced and group 2 (g2) is
            // not. Only the g2 row with shaking on shows selected 1 and restores the window. With
            // shaking off, that same message is not shown at all.
            using (var w = Open(false))
            {
                var ids = CfrV8Value.CreateArray(2);
                ids.SetValue(0, "g1");
                ids.SetValue(1, 5);
                // The ids are passed as a V8 array that mixes a string and an int.
                // SilenceGroupList keeps both as strings, as the last assert shows.
                w.Call("GroupMsgSilenceList", ids);
                GlobalUser.userConfig.Shake = shake;
                // Minimized first, so a restore to Normal can be observed.
                Ui.Run(() => w.Form.WindowState = FormWindowState.Minimized);
                var msg = new ECMessage { msgId = Guid.NewGuid().ToString("N"), sender = from, receiver = group > 0 ? "g" + group : "62", sessionType = group > 0 ? 1 : 0,
                    dateCreated = "1700000000000", msgContent = Encoding.UTF8.GetBytes(text) };
                // Added to the offline list so the test can see whether handling removes it. Every
                // row except the non-JSON hello does.
                CCPCall.listOfflineMsg.Add(msg);
                MessageHelper.Instance.onReceiveInstanceTextMessage(msg);
                // selected is the second element of the shown array, and a null row expects
                // nothing to be shown.
                Assert.Equal(selected == null ? new string[0] : new[] { $"{from}>{msg.receiver} {msg.msgId} {text} {selected}" }, Shown(w.Form));
                Assert.Equal(new object[] { restored, restored ? FormWindowState.Normal : FormWindowState.Minimized, text == "hello" },
                    new object[] { w.Form.Visible, w.Form.WindowState, CCPCall.listOfflineMsg.Contains(msg) });
                Assert.Equal(new[] { "g1", "5" }, GlobalUser.SilenceGroupList);
            }
        }

        /// <summary>A failed send: muted codes get their own text, others the code's text or the resend text; a sent message none.</summary>
        [Theory]
        [InlineData(580010, "你已经被管理员禁言！")]
        [InlineData(171102, "接收者为空")]
        [InlineData(999, "发送消息失败，点击重发！")]
        [InlineData(200, null)]
        public void SendReceipt_TellsThePageOfAFailure(int code, string error)
        {
            // Code 200 sends nothing. Every other code sends onFailedMsg with the message id, the
            // text and the receiver.
            using (var w = Open(false))
            {
                MessageHelper.Instance.onSendInstanceReportMessage(code, new ECMessage { msgId = "m1", receiver = "u9" });
                Assert.Equal(error == null ? new string[0] : new[] { $"onFailedMsg('m1','{error}','u9')" }, Sent(w.Form, "onFailedMsg"));
            }
        }

        [Fact]
        public void GroupNotices_ReachThePageWithTheirKind()
        {
            // Each notice callback reaches the page as onGroupNotice, with its kind numbered 1 to
            // 10 in the order called here, a space before the comma, and its fields as JSON in
            // single quotes.
            using (var w = Open(false))
            {
                var m = MessageHelper.Instance;
                // The declared text carries an apostrophe and quotes, to check the escaping.
                m.onEventGroupNoticeApplyJoin("g", "n", "d", "p", "it's \"ok\"");
                m.onEventGroupNoticeReplyApplyJoin("g", "n", "a", "m", 1);
                m.onEventGroupNoticeInviteJoin("g", "n", "a", 1, "x");
                m.onEventGroupNoticeRemoveMember("g", "n", "w", "d");
                m.onEventGroupNoticeQuitGroup("g", "n", "m");
                m.onEventGroupNoticeDismissGroup("g", "n");
                m.onEventGroupNoticeJoinedGroup("g", "n", "d", "p", "x");
                m.onEventGroupNoticeChangeMemberRole("d", "g", "n", "m", "k", 2, "s");
                m.onEventGroupNoticeChangeGroup("g", "n", "d", "m", "c");
                m.onEventGroupNoticeReplyInvoteJoin("g", "n", "d", "m", "a", "k");
                var g = "\"groupId\":\"g\",\"groupName\":\"n\"";
                // The apostrophe arrives as \' and each JSON-escaped quote has its backslash
                // doubled for the script string. Note that ChangeMemberRole's fields come out in a
                // different order from its arguments.
                Assert.Equal(new[] { $"{g},\"dateCreated\":\"d\",\"proposer\":\"p\",\"declared\":\"it\\'s \\\\\"ok\\\\\"\"", $"{g},\"admin\":\"a\",\"member\":\"m\"",
                    $"{g},\"admin\":\"a\",\"declared\":\"x\"", $"{g},\"who\":\"w\",\"dateCreated\":\"d\"", $"{g},\"member\":\"m\"", g,
                    $"{g},\"dateCreated\":\"d\",\"proposer\":\"p\"", $"{g},\"dateCreated\":\"d\",\"sender\":\"s\",\"member\":\"m\",\"role\":2",
                    $"{g},\"dateCreated\":\"d\",\"member\":\"m\"", $"{g},\"dateCreated\":\"d\",\"member\":\"m\",\"admin\":\"a\"" }
                    .Select((json, i) => $"onGroupNotice({i + 1} ,'{{{json}}}')"), Sent(w.Form, "onGroupNotice"));
            }
        }

        /// <summary>A sent message is marked read and recalled: the result and the recall notice reach the page; an unknown one is refused.</summary>
        [Fact]
        public void SetMsgReadAndWidthDrawMsg_GoThroughTheIMService()
        {
            using (var w = Open())
            {
                // Sends a message to oneself first, so the IM service knows the id.
                string id = w.Call("SendMsg", "62", "[0]", "62", "").GetValue(1).StringValue;
                // SetMsgRead returns 0 for the sent id and for an empty one, and 171103 for an
                // unknown id.
                Assert.Equal(new[] { 0, 171103, 0 }, new[] { id, "none", "" }.Select(x => w.Call("SetMsgRead", x).IntValue));
                // Index 0 is the status and index 1 the key that the later onWithDrawMsg script
                // carries.
                var r = w.Call("WidthDrawMsg", id);
                uint key = r.GetValue(1).UintValue;
                Assert.Equal(0, r.GetValue(0).IntValue);
                Assert.True(Ui.WaitFor(() => Sent(w.Form, "onReceiveOperateNoticeMsg").Length == 1));
                Assert.Equal($"onWithDrawMsg({key},1,'撤回消息失败')", Sent(w.Form, "onWithDrawMsg").Single());
                // The recall notice is JSON with SendId and ReceiveId 62, a Date made of digits,
                // dashes, colons and spaces, the message id, and MsgType 2 as its last field.
                Assert.Matches($"^onReceiveOperateNoticeMsg\\('{{\"SendId\":\"62\",\"ReceiveId\":\"62\",\"Date\":\"[-0-9: ]+\",\"MsgId\":\"{id}\",.*\"MsgType\":2}}'\\)$",
                    Sent(w.Form, "onReceiveOperateNoticeMsg").Single());
                // Recalling the same id again, or recalling an unknown id, returns 171103.
                Assert.Equal(new[] { 171103, 171103 }, new[] { id, "none" }.Select(x => w.Call("WidthDrawMsg", x).GetValue(0).IntValue));
                // Called directly, code 580033 gets its own longer text and any other code the
                // plain one, both with status 0.
                MessageHelper.Instance.onWithDrawMessage(7, 580033);
                MessageHelper.Instance.onWithDrawMessage(8, 500);
                Assert.Equal(new[] { "onWithDrawMsg(7,0,'撤回消息失败,只能撤回2分钟之内的消息')", "onWithDrawMsg(8,0,'撤回消息失败')" }, Sent(w.Form, "onWithDrawMsg").Skip(1));
            }
        }

        /// <summary>Losing the connection takes the user offline with the reason; being signed in elsewhere also shows the kick-off window, answered here.</summary>
        [Theory]
        [InlineData(ECConnectStateCode.AccountLogout, 0, "您的账号在其他地方已登录。", true)]
        [InlineData(ECConnectStateCode.ConnectFailed, 171101, "登录账号为空", false)]
        public void ConnectionLoss_GoesOffline(ECConnectStateCode code, int reason, string shown, bool kickOff)
        {
            // A UI-thread timer answers any KickOffMessage by clicking its accept button and
            // records whether it was shown modally. It has to exist before onConnectError is
            // called, because the modal window would hold that call until it is answered.
            using (var w = Open())
            {
                bool kicked = false;
                var answer = Ui.Run(() => new System.Windows.Forms.Timer { Interval = 20, Enabled = true });
                answer.Tick += (s, e) => Application.OpenForms.OfType<KickOffMessage>().ToList().ForEach(k => { kicked = k.Modal; k.AcceptButton.PerformClick(); });
                MessageHelper.Instance.onConnectError(new ECConnectState { code = code, reason = reason });
                // Disposed once onConnectError returns, so it acts on no later window.
                Ui.Run(() => answer.Dispose());
                Assert.Equal(new object[] { false, "onSwitchOnlineState(0)", $"onShowError('{shown}')", kickOff },
                    new object[] { GlobalUser.IsOnline, Sent(w.Form, "onSwitchOnlineState").Last(), Sent(w.Form, "onShowError").Single(), kicked });
            }
        }

        /// <summary>A voice is downloaded once and played to its end; a local one plays at once, and playing another or stopping ends it.</summary>
        [Fact]
        public void PlayVoice_DownloadsOnce_PlaysAndStops()
        {
            // Clears the day's voice folder so that a.amr must be downloaded.
            string dir = DirManage.Instance.ReceiveAmrDir("m62", "2024-01-02");
            Directory.Delete(dir, true);
            // Every request gets a short body that begins with the AMR header.
            using (var server = new LoopbackServer((r, b) => "#!AMR\nxx"))
            using (var w = Open(false))
            {
                w.Call("PlayVoice", "2024-01-02", "/v/a.amr", "v1", 1);
                // a.amr downloads and plays to its end, giving one stop for v1.
                Assert.True(Ui.WaitFor(() => Sent(w.Form, "onStopPlayVoice").Length == 1));
                // b.amr is placed locally, so it plays without a request. It is longer, so v3
                // interrupts v2.
                File.WriteAllText(DirManage.Instance.ReceiveAmrDir("m62", "2024-01-02") + "b.amr", "#!AMR\n" + new string('x', 1000));
                w.Call("PlayVoice", "2024-01-02", "/v/b.amr", "v2", 1);
                w.Call("PlayVoice", "2024-01-02", "/v/b.amr", "v3", 1);
                // Empty arguments with 0 stop playback, which ends v3.
                w.Call("PlayVoice", "", "", "", 0);
                Assert.True(Ui.WaitFor(() => Sent(w.Form, "onStopPlayVoice").Length == 3));
                Assert.Equal(new[] { "onStopPlayVoice('v1')", "onStopPlayVoice('v2')", "onStopPlayVoice('v3')" }, Sent(w.Form, "onStopPlayVoice"));
                // Only a.amr was fetched from the server.
                Assert.Equal(new[] { "GET /api/v1/File/DownLoadFile?filePath=/v/a.amr" }, server.Requests);
            }
        }

        /// <summary>Unread messages blink the tray and count on the ball; a hidden window shows (minimized: Xvfb has no window manager to keep that) with the count in its title, which goes when it is hidden again.</summary>
        [Fact]
        public void ShowMsgCounter_TellsTheUserOfUnreadMessages()
        {
            using (var w = Open(false))
            {
                // NotifyUtility's static timer is read through reflection to see whether the tray
                // is blinking.
                var blink = typeof(NotifyUtility).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static);
                var titles = new List<string>();
                // Titles are collected under a lock, because TextChanged fires on the UI thread
                // while the test reads from its own thread.
                Ui.Run(() => w.Form.TextChanged += (s, e) => { lock (titles) titles.Add(w.Form.Text); });
                w.Call("ShowMsgCounter", 120);
                w.Call("ShowQuestionCounter", 3);
                // 120 unread messages show as 99+ in the title, while the ball keeps the exact
                // counts.
                Assert.Equal(new object[] { true, "[99+条新消息]万企链", 120, 3 }, new object[] { w.Form.Visible, titles.FirstOrDefault(), BallForm.Instance.CommMsgCount, BallForm.Instance.QuestionMsgCount });
                w.Call("ShowMsgCounter", 5);
                Assert.True(((System.Windows.Forms.Timer)blink.GetValue(null)).Enabled);
                // A count of 0 stops the blink and clears the ball's count.
                w.Call("ShowMsgCounter", 0);
                Assert.Equal(new object[] { false, 0 }, new object[] { ((System.Windows.Forms.Timer)blink.GetValue(null)).Enabled, BallForm.Instance.CommMsgCount });
                Ui.Run(() => w.Form.Hide());
                // Once hidden, the title is back to the plain name.
                Assert.Equal("万企链", w.Form.Text);
            }
        }

        [Fact]
        public void SaveFontAndGetFont_KeepTheChatFont()
        {
            using (var w = Open(false))
            {
                // GetFont returns the size and the name, both empty before anything has been
                // saved.
                Func<string> font = () => { var r = w.Call("GetFont"); return r.GetValue(0).StringValue + "," + r.GetValue(1).StringValue; };
                Assert.Equal(",", font());
                w.Call("SaveFont", 14, "b");
                // Assigning UserInfo to itself runs its setter again before the font is read back.
                GlobalUser.UserInfo = GlobalUser.UserInfo;
                Assert.Equal("14,b", font());
            }
        }

        [Fact]
        public void SearchRecords_NewestFirst_OncePerResource()
        {
            using (var w = Open(false))
            {
                // Adding 3/12 again moves it to the front instead of adding a duplicate.
                w.Call("AddSearchRecord", 3, 12);
                w.Call("AddSearchRecord", 4, 7);
                w.Call("AddSearchRecord", 3, 12);
                Assert.Equal("3/12 4/7", string.Join(" ", JArray.Parse(w.Call("GetSearchRecord").StringValue).Select(x => x["ResType"] + "/" + x["SearchId"])));
            }
        }

        /// <summary>The account menu opens and closes from the page; new VIP flags of this user refresh its header.</summary>
        [Fact]
        public void ShowMenuAndSaveUserVip_DriveTheAccountMenu()
        {
            using (var w = Open())
            {
                var menu = w.Form.ContextMenuStrip;
                // Waits until the menu has been filled with its user items.
                Assert.True(Ui.WaitFor(() => menu.Items.Count > 2));
                // ShowMenu with 1 toggles the menu and with 0 hides it, so 1, 1, 1, 0 gives true,
                // false, true, false.
                Assert.Equal(new[] { true, false, true, false }, new[] { 1, 1, 1, 0 }.Select(show => { w.Call("ShowMenu", 100, show); return Ui.Run(() => menu.Visible); }));
                GlobalUser.UserInfo.RealName = "New";
                // 61 is not the signed-in user, so the header keeps Tester and VipState stays 0.
                w.Call("SaveUserVip", 61, 2, 1);
                Assert.Equal("Tester 0", ((UserInfoMenu)menu.Items[0]).UserName + " " + GlobalUser.UserInfo.VipState);
                // For 62 the flags are stored, and the header picks up the new RealName.
                w.Call("SaveUserVip", 62, 2, 1);
                Assert.Equal("New 2 1", ((UserInfoMenu)menu.Items[0]).UserName + " " + GlobalUser.UserInfo.VipState + " " + GlobalUser.UserInfo.CompVipState);
            }
        }

        [Fact]
        public void SetGlobalConfig_KeepsTheWindowOnTop()
        {
            using (var w = Open(false))
            {
                // The second argument sets TopMost both on the form and in the user config.
                w.Call("SetGlobalConfig", "", true);
                GlobalUser.UserInfo = GlobalUser.UserInfo;
                Assert.Equal(new[] { true, true }, new[] { w.Form.TopMost, GlobalUser.userConfig.TopMost });
                w.Call("SetGlobalConfig", "", false);
                // Read from the stored config, so false was saved as well.
                Assert.False(w.Form.TopMost || UserConfig.GetConfig().TopMost);
            }
        }
    }

    /// <summary>This machine has no sound card, and Mono's SoundPlayer then never ends, holding a pool thread for good (the IM callbacks wait): sounds go to ALSA's null device.</summary>
    static class NullSound
    {
        /// <summary>
        /// Runs once when the test module loads, before any test can play a sound.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Use()
        {
            string conf = Path.Combine(Path.GetTempPath(), "alsa-null.conf");
            // The config makes ALSA's default device a null sink.
            File.WriteAllText(conf, "pcm.!default { type null }\n");
            // An ALSA_CONFIG_PATH that is already set is left as it is.
            if (Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH") == null) Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", conf);
        }
    }
}
