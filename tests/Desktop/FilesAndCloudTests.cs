/*
 * Drives the main window's page functions for uploading, opening, downloading and cancelling
 * files, the cloud drive, the workstation proxy, screen capture, image viewing and special
 * windows, calling them through w.Call or the form's GlobalObject as the page script would.
 * Outcomes are read back from the scripts the form executed (Got, Sent, Done), from requests a
 * LoopbackServer logged, from FileRecord and from files under Dir. Calls that raise a dialog run
 * inside Ui.Run after Ui.Answer is primed, so the dialog gets its reply on the UI thread. Slow
 * transfers are held by a ManualResetEventSlim that each test sets only after cancelling, so every
 * cancel lands while its request is still in flight.
 */
using BaseData;
using BaseUI;
using BaseUI.Forms;
using Chromium.Remote;
using Newtonsoft.Json.Linq;
using syridex.Forms;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Tests.Desktop.Ui;

namespace Tests.Desktop
{
    /// <summary>Main's file, capture, workstation and window functions and the cloud drive functions, called as the page would.</summary>
    [Collection("Desktop")]
    public class FilesAndCloudTests : IClassFixture<Shell>
    {
        /// <summary>
        /// Dir is shared with Shell, so files made here sit where the fixture looks. Id is a fresh
        /// hex Guid for each run, so the file guids built from it are unknown to FileRecord when a
        /// test starts.
        /// </summary>
        private static readonly string Dir = Shell.Dir, Id = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Bodies over 200 bytes block the server until release is set, so the 300-byte big.txt
        /// stays in flight, while the 3-byte a.txt is answered at once.
        /// </summary>
        [Fact]
        public void UploadFile_SendsTheChosenFileWithProgress_CancelStopsIt()
        {
            string file = NewFile("a.txt");
            var release = new ManualResetEventSlim();
            using (var server = new LoopbackServer((r, b) => { if (b.Length > 200) release.Wait(10000); return "{\"Id\":1}"; }))
            using (var w = new MainWindow())
            {
                // An empty path argument makes UploadFile ask through the Open dialog, answered
                // here with a.txt. The result array holds a status and a JSON model whose
                // TransGuid names the transfer in the later progress scripts.
                var r = Ui.Run(() => { Ui.Answer("Open", _ => file); return w.Form.GlobalObject.Call("UploadFile", "r9", 1, "", 0, ""); });
                var model = JObject.Parse(r.GetValue(1).StringValue);
                Assert.Equal(new object[] { 1, "r9", "a.txt", "onUploadProgress" }, new object[] { r.GetValue(0).IntValue, (string)model["ReceiveId"], (string)model["FileName"], (string)model["CallBack"] });
                // Progress 100 with state 1, and the server's reply passed through escaped inside
                // the script string.
                Assert.True(Got(w, $"onUploadProgress('{model["TransGuid"]}',100,1,'{{\\\"Id\\\":1}}')"));
                Assert.Contains("POST /api/v1/File/UploadFile", server.Requests);

                // A path given as the fifth argument skips the dialog.
                string guid = (string)JObject.Parse(w.Call("UploadFile", "r9", 1, "", 0, NewFile("big.txt", 300)).GetValue(1).StringValue)["TransGuid"];
                // Two requests mean the big upload has reached the server and is now held by
                // release.
                Assert.True(Ui.WaitFor(() => server.Requests.Count == 2));
                // Mode 0 with the TransGuid cancels the transfer, and the page is then told state
                // 2 for that guid.
                w.Call("UploadFile", "r9", 0, guid);
                Assert.True(Ui.WaitFor(() => Sent(w.Form, $"onUploadProgress('{guid}',").Any(s => s.Contains(",2,"))));
                // Set only after the cancel check, so the held request can finish and the server
                // can close without waiting out the 10 second timeout.
                release.Set();
            }
        }

        /// <summary>
        /// The ticket flag (fifth argument 1) returns a model without sending anything. The other
        /// calls are refused before any request, so the server must log nothing.
        /// </summary>
        [Fact]
        public void UploadFile_TicketsAndTooLargeOrMissingFiles_AreNotSent()
        {
            using (var server = new LoopbackServer((r, b) => ""))
            using (var w = new MainWindow())
            {
                // 50 MiB plus one byte, just over the size at which the untagged call is refused.
                string big = NewFile("large.bin", 50L * 1024 * 1024 + 1);
                var ticket = w.Call("UploadFile", "r", 1, "", 1, big);
                var large = w.Call("UploadFile", "r", 1, "", 0, big);
                var missing = w.Call("UploadFile", "r", 1, "", 0, Dir + "none.txt");
                // Cancelling the Open dialog returns undefined instead of an array.
                var cancelled = Ui.Run(() => { Ui.Answer("Cancel"); return w.Form.GlobalObject.Call("UploadFile", "r", 1, "", 0, ""); });
                Assert.Equal("large.bin", (string)JObject.Parse(ticket.GetValue(1).StringValue)["FileName"]);
                // Text joins the array items with spaces, so a refusal reads as status 0 followed
                // by its message.
                Assert.Equal(new[] { "1", "0 发送的文件不能超过500M，请重新选择文件！", "0 文件正被其它程序占用，请关闭后重新发送." },
                    new[] { ticket.GetValue(0).IntValue + "", Text(large), Text(missing) });
                Assert.True(cancelled.IsUndefined);
                // Gives any stray upload thread time to reach the server before the empty check.
                Thread.Sleep(300);
                Assert.Empty(server.Requests);
            }
        }

        /// <summary>
        /// Recorded guids open or save the local file without a request. Unknown ones download into
        /// user m71's receive folder and are then recorded and opened. A 404 reports state 3 and
        /// records nothing.
        /// </summary>
        [Fact]
        public void OpenFile_OpensOrSavesRecordedFiles_ElseDownloadsRecordsAndOpens()
        {
            string rec = NewFile("rec.doc");
            // The guid holds a space. The page passes it URL-encoded as g%201, and OpenFile must
            // decode that to find this record.
            FileRecord.AddRecord(new FileRecordModel { FileGuid = "g 1", FilePath = rec });
            // A folder path can be recorded too, and it is opened the same way as a file.
            FileRecord.AddRecord(new FileRecordModel { FileGuid = "d1", FilePath = Dir.TrimEnd('/') });
            // Queries containing none get no body. All others get the Shell.Logging text, which
            // the saved file is later compared against.
            using (var server = new LoopbackServer((r, b) => r.Url.Query.Contains("none") ? null : Shell.Logging))
            using (var w = new MainWindow(71))
            {
                string rd = DirManage.Instance.ReceiveFileDir("m71");
                try
                {
                    // Mode 0 opens the recorded file where it is.
                    w.Call("OpenFile", "g%201", 0, "x.doc", "t");
                    Assert.True(Shell.Ran("xdg-open " + rec));
                    File.WriteAllText(Dir + "copy.doc", "old");
                    // Mode 1 copies the recorded file to the path the Save dialog returns,
                    // replacing copy.doc's old content.
                    Ui.Run(() => { Ui.Answer("Save", _ => Dir + "copy.doc"); w.Form.GlobalObject.Call("OpenFile", "g 1", 1, "x.doc", "t"); });
                    Assert.Equal(File.ReadAllText(rec), File.ReadAllText(Dir + "copy.doc"));
                    w.Call("OpenFile", "d1", 0, "", "t");
                    Assert.True(Shell.Ran("xdg-open " + Dir.TrimEnd('/')));
                    // For the guid NW2, OpenFile returns the string 0.
                    Assert.Equal("0", w.Call("OpenFile", "NW2", 0, "n.txt", "t").StringValue);

                    // A name taken already gets the time in front.
                    File.WriteAllText(rd + "d.sh", "");
                    // The space in this guid reaches the query string and the progress scripts as
                    // +, as the asserts below show.
                    w.Call("OpenFile", "q " + Id, 0, "d.sh", "t2");
                    Assert.True(Got(w, $"onDownloadProgress('q+{Id}',100,2,'t2')"));
                    // The download reports 0 with state 0, then 100 with state 1, before the final
                    // state 2 seen above.
                    Assert.Equal(new[] { $"onDownloadProgress('q+{Id}',0,0,'t2')", $"onDownloadProgress('q+{Id}',100,1,'t2')" }, Sent(w.Form, $"onDownloadProgress('q+{Id}'").Take(2));
                    Assert.True(Shell.Ran("xdg-open " + FileRecord.GetRecord("q " + Id).Replace('\\', '/')));
                    // Proves the record does not point at the taken path.
                    Assert.NotEqual(rd + "d.sh", FileRecord.GetRecord("q " + Id));
                    Assert.Contains("GET /api/v1/File/DownLoadFile?filePath=q+" + Id, server.Requests);

                    // Mode 1 on an unrecorded guid downloads straight to the Save answer and
                    // records that path.
                    Ui.Run(() => { Ui.Answer("Save", _ => Dir + "saved.sh"); w.Form.GlobalObject.Call("OpenFile", "s" + Id, 1, "s.sh", "t3"); });
                    w.Call("OpenFile", "none4", 0, "f.txt", "t4");
                    Assert.True(Got(w, "onDownloadProgress('none4',0,3,'t4')"));
                    // The failed none4 download leaves its record empty.
                    Assert.Equal(new[] { Shell.Logging, Dir + "saved.sh", "" }, new[] { File.ReadAllText(Dir + "saved.sh"), FileRecord.GetRecord("s" + Id), FileRecord.GetRecord("none4") });
                }
                finally
                {
                    // Removes the receive folder so its files are gone before the next run.
                    Directory.Delete(rd, true);
                }
            }
        }

        /// <summary>
        /// Downloads run one at a time. While slow holds the only request, next is still queued,
        /// and cancelling it drops it without any request being made.
        /// </summary>
        [Fact]
        public void CancelDownFile_StopsTheDownloadOrTakesItOffTheQueue()
        {
            var release = new ManualResetEventSlim();
            using (var server = Server(release))
            using (var w = new MainWindow(72))
            {
                string rd = DirManage.Instance.ReceiveFileDir("m72");
                w.Call("OpenFile", "slow", 0, "a.txt", "");
                w.Call("OpenFile", "next", 0, "b.txt", "");
                // One request means slow is being served and next is still waiting.
                Assert.True(Ui.WaitFor(() => server.Requests.Count == 1));
                w.Call("CancelDownFile", "next");
                w.Call("CancelDownFile", "slow");
                // State 4 reports a cancel, for the queued download and the running one alike.
                Assert.True(Got(w, "onDownloadProgress('next',0,4,'')") && Got(w, "onDownloadProgress('slow',0,4,'')"));
                release.Set();
                // next never reached the server, even after slow was let go.
                Assert.Single(server.Requests);
                // The cancelled download left no partial file behind.
                Assert.Empty(Directory.GetFiles(rd));
                Directory.Delete(rd, true);
            }
        }

        /// <summary>
        /// Action 1 puts the recorded file on the clipboard and action 2 opens its folder. An
        /// unknown guid returns status 0 with a message.
        /// </summary>
        [Fact]
        public void AttachFileOp_CopiesTheFileOrShowsItInTheFolder()
        {
            string dir = DirManage.Instance.GetTempDir(), file = dir + "att.txt";
            File.WriteAllText(file, "");
            FileRecord.AddRecord(new FileRecordModel { FileGuid = "a 1", FilePath = file });
            using (var w = new MainWindow())
            {
                // The encoded guid a%201 is decoded to find the record, as with OpenFile.
                Assert.Equal("1", Text(w.Call("AttachFileOp", 1, "a%201")));
                // Clipboard access needs the UI thread, hence Ui.Run.
                Assert.Equal(new[] { file }, Ui.Run(() => Clipboard.GetFileDropList().Cast<string>().ToArray()));
                Assert.Equal("1", Text(w.Call("AttachFileOp", 2, "a 1")));
                // Slashes are normalized and the trailing one is trimmed, to match the command
                // Shell recorded.
                Assert.True(Shell.Ran("xdg-open " + dir.Replace('\\', '/').TrimEnd('/')));
                Assert.Equal("0 文件不存在或已被移除.", Text(w.Call("AttachFileOp", 1, "gone")));
            }
        }

        /// <summary>
        /// With a WorkStation config, the first GetStationConfig starts a SOCKS5 proxy on
        /// LocalServerAddress. Later calls hand out no addresses, and StartWorkStation stores the
        /// address it is given as StationAddress.
        /// </summary>
        [Fact]
        public void Workstation_StartsTheProxyOnceAndGivesItsAddressesEncrypted()
        {
            // The finally block resets the config and stops the proxy, since both outlive the
            // windows.
            SysConfig.SaveSysConfig(new SysConfigModel { clientType = ClientType.WorkStation, LocalServerAddress = "127.0.0.1:1080" });
            try
            {
                using (var server = new LoopbackServer((r, b) => "ok"))
                using (var w = new MainWindow())
                {
                    var r = w.Call("GetStationConfig");
                    // Index 0 is the status, index 1 the array of addresses that StartWorkStation
                    // takes back, and index 2 the plain local address.
                    Assert.Equal(new object[] { 1, "127.0.0.1:1080" }, new object[] { r.GetValue(0).IntValue, r.GetValue(2).StringValue });
                    // A SOCKS5 connection through port 1080 to the loopback server shows the proxy
                    // is listening and forwarding.
                    using (var c = new Starksoft.Aspen.Proxy.Socks5ProxyClient("127.0.0.1", 1080).CreateConnection("127.0.0.1", new Uri(server.BaseAddress).Port)) Assert.True(c.Connected);
                    // The second call finds the proxy already running and hands out no addresses.
                    Assert.Equal(0, w.Call("GetStationConfig").GetValue(1).ArrayLength);
                    w.Call("StartWorkStation", r.GetValue(1).GetValue(0).StringValue);
                    Assert.Equal("127.0.0.1:1080", SysConfig.GetSysConfig().StationAddress);
                }
                // Stopping the proxy frees port 1080 for the taken-port case.
                ProxyServerHandler.StopProxy();
                // The port is taken: the user is asked whether to stop its program and says no.
                var taken = new TcpListener(IPAddress.Loopback, 1080);
                taken.Start();
                using (var w = new MainWindow())
                {
                    // Answering No keeps the status at 1 but gives no addresses and an empty local
                    // address.
                    var r = Ui.Run(() => { Ui.Answer("No"); return w.Form.GlobalObject.Call("GetStationConfig"); });
                    Assert.Equal("1 0 ", r.GetValue(0).IntValue + " " + r.GetValue(1).ArrayLength + " " + r.GetValue(2).StringValue);
                }
                taken.Stop();
                // With a default config, which is not a workstation, the status is 0.
                SysConfig.SaveSysConfig(new SysConfigModel());
                using (var w = new MainWindow()) Assert.Equal("0 0 ", Text(w.Call("GetStationConfig")));
            }
            finally
            {
                ProxyServerHandler.StopProxy();
                SysConfig.SaveSysConfig(new SysConfigModel());
            }
        }

        /// <summary>
        /// A left drag from (10,10) to (30,20) pastes a 20 by 10 PNG as a data URL, since 30-10 is
        /// 20 and 20-10 is 10.
        /// </summary>
        [Fact]
        public void CaptrueImg_PastesTheChosenPartOfTheScreen()
        {
            using (var w = new MainWindow(73))
            {
                // Makes sure the window handle exists before the capture starts.
                Ui.Run(() => w.Form.Handle);
                // Starts with guide lines off, so the effect of the L key can be seen in the saved
                // config.
                GlobalUser.userConfig.CutImgLine = false;
                w.Call("CaptrueImg", 0);
                // OnMouseDown and OnMouseUp are protected, so Raise calls them through reflection
                // instead of sending real input.
                Capture(c => { Raise(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0)); Raise(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 30, 20, 0)); });
                Assert.True(Ui.WaitFor(() => Sent(w.Form, "onPasteImg").Any()));
                string data = Sent(w.Form, "onPasteImg").Single();
                Assert.StartsWith("onPasteImg('data:image/png;base64,", data);
                // The script's second comma-separated part is the base64 after the data URL
                // prefix, with the closing quote and parenthesis trimmed off. Base64 contains no
                // commas, so the split is exact.
                using (var img = Image.FromStream(new MemoryStream(Convert.FromBase64String(data.Split(',')[1].TrimEnd(')', '\''))))) Assert.Equal(new Size(20, 10), img.Size);
                // Escape gives nothing; the guide lines turned on with L are kept.
                w.Call("CaptrueImg", 0);
                Capture(c => { Raise(c, "OnKeyDown", new KeyEventArgs(Keys.L)); Raise(c, "OnKeyDown", new KeyEventArgs(Keys.Escape)); });
                // Waiting until no FrmCapture is open shows that Escape closed it.
                Assert.True(Ui.WaitFor(() => !Application.OpenForms.OfType<_SCREEN_CAPTURE.FrmCapture>().Any()));
                Assert.Single(Sent(w.Form, "onPasteImg"));
                // CutImgLine is read back from the stored config, so the L toggle was saved.
                Assert.True(UserConfig.GetConfig().CutImgLine);
            }
        }

        /// <summary>
        /// A second ViewImg reuses the single ViewPic, resizing it and sending the new list instead
        /// of opening another viewer.
        /// </summary>
        [Fact]
        public void ViewImg_ShowsThePictureInOneViewer()
        {
            using (var w = new MainWindow())
            {
                // The arguments are the page URL, the image shown, the width, the height and the
                // list of all images.
                w.Call("ViewImg", "http://page.example/view", "http://img.example/1.png", 700, 500, Arr("http://img.example/1.png", "http://img.example/2.png"));
                var v = Ui.Run(() => Application.OpenForms.OfType<ViewPic>().Single());
                Assert.True(Ui.WaitFor(() => v.ExecutedScripts.Contains("onReceiveImg('http://img.example/1.png','[\"http://img.example/1.png\",\"http://img.example/2.png\"]')")));
                w.Call("ViewImg", "http://page.example/view", "http://img.example/3.png", 720, 520, Arr("http://img.example/3.png"));
                Assert.Equal("onReceiveImg('http://img.example/3.png','[\"http://img.example/3.png\"]')", v.ExecutedScripts.Last());
                // Width 720 comes from the second call.
                Assert.Equal(new object[] { "http://page.example/view", true, 720, 1 }, Ui.Run(() => new object[] { v.Url, v.Visible, v.Width, Application.OpenForms.OfType<ViewPic>().Count() }));
                Ui.Run(() => v.Dispose());
            }
        }

        /// <summary>
        /// Opening the same special name twice must leave exactly one window of the mapped type,
        /// visible and at the given URL.
        /// </summary>
        [Theory]
        [InlineData("updatemyinfo", typeof(EditUserInfo))]
        [InlineData("uploadtools", typeof(ToolsUpload))]
        [InlineData("tool-add", typeof(ToolAdd))]
        public void OpenFrm_SpecialNamesOpenTheirOwnWindowOnce(string name, Type type)
        {
            using (var w = new MainWindow())
            {
                w.Call("openFrm", "http://page.example/" + name, 400, 300, 0, name, 1);
                w.Call("openFrm", "http://page.example/" + name, 400, 300, 0, name, 1);
                // type.IsInstanceOfType filters the open Formium windows down to the type expected
                // for name.
                var f = Ui.Run(() => Application.OpenForms.OfType<NetDimension.NanUI.Formium>().Where(type.IsInstanceOfType).ToArray());
                Assert.Equal(new object[] { 1, "http://page.example/" + name, true }, new object[] { f.Length, f[0].Url, Ui.Run(() => f[0].Visible) });
                Ui.Run(() => f[0].Close());
            }
        }

        /// <summary>
        /// Plugins requested before the downtips list is open wait in waitPluginList. Opening the
        /// list hands them over, and later requests go straight to the list.
        /// </summary>
        [Fact]
        public void OpenFrm_Downtips_ListsThePluginsWaitingForDownload()
        {
            using (var w = new MainWindow())
            {
                w.Call("openFrm", "http://page.example/down", 400, 300, 0, "downtips", 1);
                // The first downtips call, with nothing waiting, opens no list.
                Assert.Null(DownLoadList.Form());
                w.Call("downloadPlugin", Obj(("SoftKey", "cg")));
                // While no list is open, the main form itself reports the queued plugin through
                // onDownProgress.
                Assert.Equal(new[] { "cg" }, Plugins(w.Form));
                w.Call("openFrm", "http://page.example/down", 400, 300, 0, "downtips", 1);
                var list = DownLoadList.Form();
                w.Call("downloadPlugin", Obj(("SoftKey", "dx")));
                Assert.Equal(new[] { "cg", "dx" }, Plugins(list));
                // The queue was emptied when its plugins were handed to the list.
                Assert.Empty(w.Form.waitPluginList);
                Ui.Run(() => list.Close());
            }
        }

        /// <summary>
        /// Uses the same held-upload scheme as the UploadFile test, this time for the cloud drive.
        /// Folder 7 goes into the dirId query, and fileType is 1.
        /// </summary>
        [Fact]
        public void CloudUpload_SendsToTheFolderWithProgress_CancleUploadStopsIt()
        {
            var release = new ManualResetEventSlim();
            using (var server = new LoopbackServer((r, b) => { if (b.Length > 200) release.Wait(10000); return "done"; }))
            using (var w = new MainWindow())
            {
                // UploadCloudFile returns the JSON model directly, not inside an array.
                string guid = (string)JObject.Parse(w.Call("UploadCloudFile", NewFile("c.txt"), 7).StringValue)["TransGuid"];
                Assert.True(Got(w, $"onCloudFileProgress('{guid}',100,1,'done')"));
                Assert.Contains("POST /api/v1/DriveAttach/UploadDriveAttach?dirId=7&fileType=1", server.Requests);
                guid = (string)JObject.Parse(w.Call("UploadCloudFile", NewFile("c2.txt", 300), 7).StringValue)["TransGuid"];
                Assert.True(Ui.WaitFor(() => server.Requests.Count == 2));
                w.Call("CancleUpload", guid);
                Assert.True(Ui.WaitFor(() => Sent(w.Form, $"onCloudFileProgress('{guid}',").Any(s => s.Contains(",2,"))));
                release.Set();
            }
        }

        /// <summary>
        /// Saving onto an existing name inserts (1) before the extension. A cancel or a 404 leaves
        /// neither a file nor a record, and the 404 reports a message that starts with the
        /// server-reply text.
        /// </summary>
        [Fact]
        public void DownLoadFile_SavesBesideTakenNamesAndRecords_CancleDownDropsIt()
        {
            var release = new ManualResetEventSlim();
            using (var server = Server(release))
            using (var w = new MainWindow())
            {
                File.WriteAllText(Dir + "k.txt", "old");
                w.Call("DownLoadFile", "k1", Dir + "k.txt");
                Assert.True(Ui.WaitFor(() => Done(w, "onFileDownProgress").Any()));
                // k.txt already holds old, so the download lands in k(1).txt and the record points
                // there.
                Assert.Equal(new object[] { 100, "data", Dir + "k(1).txt" }, new object[] { (int)Done(w, "onFileDownProgress")[0]["Progress"], File.ReadAllText(Dir + "k(1).txt"), FileRecord.GetRecord("k1") });
                Assert.Contains("GET /api/v1/DriveAttach/DownLoadFile?filePath=k1", server.Requests);

                // Here the key that CancleDown takes is GUID, not TransGuid.
                string guid = (string)JObject.Parse(w.Call("DownLoadFile", "slow", Dir + "s.txt").StringValue)["GUID"];
                Assert.True(Ui.WaitFor(() => server.Requests.Count == 2));
                w.Call("CancleDown", guid);
                // A cancelled download still reports a finished progress model.
                Assert.True(Ui.WaitFor(() => Done(w, "onFileDownProgress").Length == 2));
                release.Set();
                w.Call("DownLoadFile", "none", Dir + "n.txt");
                Assert.True(Ui.WaitFor(() => Done(w, "onFileDownProgress").Length == 3));
                // Joining both records checks, in one assert, that neither of them holds a path
                // under Dir.
                Assert.DoesNotContain(Dir, FileRecord.GetRecord("slow") + FileRecord.GetRecord("none"));
                Assert.False(File.Exists(Dir + "s.txt") || File.Exists(Dir + "n.txt"));
                Assert.StartsWith("服务器返回：", (string)Done(w, "onFileDownProgress")[2]["DownDesc"]);
            }
        }

        /// <summary>
        /// SaveFile returns the path from the Save dialog, built here from the suggested name, or
        /// an empty string when the dialog is cancelled.
        /// </summary>
        [Fact]
        public void SaveFile_AsksWhereToSave()
        {
            using (var w = new MainWindow())
            {
                Assert.Equal(Dir + "r.pdf", Ui.Run(() => { Ui.Answer("Save", n => Dir + n); return w.Form.GlobalObject.Call("SaveFile", "r.pdf"); }).StringValue);
                Assert.Equal("", Ui.Run(() => { Ui.Answer("Cancel"); return w.Form.GlobalObject.Call("SaveFile", "r.pdf"); }).StringValue);
            }
        }

        /// <summary>
        /// A share name with leading ..\..\ keeps only its file name and lands in m74's receive
        /// folder. A bare .. returns null. Asking again for a share that is still downloading sends
        /// no new request.
        /// </summary>
        [Fact]
        public void DownloadShareFile_SavesInTheReceiveFolderOnly()
        {
            var release = new ManualResetEventSlim();
            using (var server = Server(release))
            using (var w = new MainWindow(74))
            {
                string rd = DirManage.Instance.ReceiveFileDir("m74");
                try
                {
                    w.Call("DownloadShareFile", "s1", "p1", @"..\..\up.txt", "u");
                    Assert.True(Ui.WaitFor(() => Done(w, "onShareDownProgress").Any()));
                    var done = Done(w, "onShareDownProgress")[0];
                    // The record uses forward slashes, while rd may hold backslashes.
                    Assert.Equal(new[] { "u", "data", rd.Replace('\\', '/') + "up.txt" }, new[] { (string)done["UserData"], File.ReadAllText(rd + "up.txt"), FileRecord.GetRecord("p1") });
                    // A name that is only .. has no file name, so nothing is started.
                    Assert.True(w.Call("DownloadShareFile", "s2", "p2", "..", "u").IsNull);
                    w.Call("DownloadShareFile", "s3", "slow", "a.txt", "u");
                    Assert.True(Ui.WaitFor(() => server.Requests.Count == 2));
                    // The same share is asked for while the first request is held. No second
                    // request follows, and only two completions are ever reported.
                    w.Call("DownloadShareFile", "s3", "slow", "a.txt", "u");
                    release.Set();
                    Assert.True(Ui.WaitFor(() => Done(w, "onShareDownProgress").Length == 2));
                    Assert.Equal(2, server.Requests.Count);
                }
                finally
                {
                    Directory.Delete(rd, true);
                }
            }
        }

        /// <summary>
        /// Both functions check dropped files the same way. A small file passes, one over 50 MiB
        /// fails with the size message, and a missing one fails as well. The list is cleared once
        /// it has been read.
        /// </summary>
        [Theory]
        [InlineData("GetCloudDragFile")]
        [InlineData("GetChatDragFile")]
        public void DragFiles_AreCheckedForSize(string function)
        {
            string small = NewFile("s.bin"), big = NewFile("b.bin", 50L * 1024 * 1024 + 1);
            using (var w = new MainWindow())
            {
                // RaiseDragEnter feeds the three paths in as a single drop.
                Ui.Run(() => w.Form.DragHandler.RaiseDragEnter(small, big, Dir + "gone.bin"));
                var files = JArray.Parse(w.Call(function).StringValue);
                // State 1 means accepted and 0 refused. FileName is the bare name without its
                // folder.
                Assert.Equal("1 0 0 s.bin", string.Join(" ", files.Select(f => f["State"])) + " " + files[0]["FileName"]);
                Assert.Equal(new[] { "", "文件大小不能超过50MB" }, files.Take(2).Select(f => (string)f["ErrorMessage"]));
                // A second read returns an empty list.
                Assert.Equal("[]", w.Call(function).StringValue);
            }
        }

        /// <summary>
        /// GetCloudFilePath returns a JSON list of the chosen files with state, path and name, or
        /// [] when the dialog is cancelled.
        /// </summary>
        [Fact]
        public void GetCloudFilePath_ChecksTheChosenFiles()
        {
            string file = NewFile("pick.txt");
            using (var w = new MainWindow())
            {
                var files = JArray.Parse(Ui.Run(() => { Ui.Answer("Open", _ => file); return w.Form.GlobalObject.Call("GetCloudFilePath"); }).StringValue);
                Assert.Equal($"1 {file} pick.txt", $"{files.Single()["State"]} {files[0]["FilePath"]} {files[0]["FileName"]}");
                Assert.Equal("[]", Ui.Run(() => { Ui.Answer("Cancel"); return w.Form.GlobalObject.Call("GetCloudFilePath"); }).StringValue);
            }
        }

        /// <summary>
        /// Waits up to 10 seconds for an exact script to have run on the main form.
        /// </summary>
        private static bool Got(MainWindow w, string script) => Ui.WaitFor(() => w.Form.ExecutedScripts.Contains(script), 10000);

        /// <summary>The finished downloads the function reported.</summary>
        private static JObject[] Done(MainWindow w, string function) =>
            Sent(w.Form, function + "(").Select(s => JObject.Parse(s.Substring(function.Length + 1).TrimEnd(')'))).Where(m => (bool)m["IsComplete"]).ToArray();

        /// <summary>
        /// Flattens a V8 array to space-joined text, skipping undefined items and writing
        /// non-strings as ints. For example, [0, "x"] gives "0 x".
        /// </summary>
        private static string Text(CfrV8Value v) => string.Join(" ", Enumerable.Range(0, v.ArrayLength).Select(i => v.GetValue(i)).Where(x => !x.IsUndefined).Select(x => x.IsString ? x.StringValue : x.IntValue + ""));

        /// <summary>
        /// 15 is the length of onDownProgress(, so what remains after it is the JSON model.
        /// </summary>
        private static string[] Plugins(NetDimension.NanUI.Formium f) =>
            f.ExecutedScripts.Where(s => s.StartsWith("onDownProgress(")).Select(s => (string)JObject.Parse(s.Substring(15).TrimEnd(')'))["SoftKey"]).ToArray();

        /// <summary>
        /// Creates, or truncates, a file of the given length under Dir, zero-filled through
        /// SetLength, and returns its path.
        /// </summary>
        private static string NewFile(string name, long size = 3)
        {
            using (var f = File.Create(Dir + name)) f.SetLength(size);
            return Dir + name;
        }

        /// <summary>A server that replies "data", nothing (404) to paths with "none" and, to paths with "slow", once released.</summary>
        private static LoopbackServer Server(ManualResetEventSlim release) =>
            new LoopbackServer((r, b) => { if (r.Url.Query.Contains("slow")) release.Wait(10000); return r.Url.Query.Contains("none") ? null : "data"; });

        /// <summary>Waits for the capture window and acts on it as the user would.</summary>
        private static void Capture(Action<Form> act)
        {
            // Waits because the capture window may not be open yet when CaptrueImg returns.
            Assert.True(Ui.WaitFor(() => Application.OpenForms.OfType<_SCREEN_CAPTURE.FrmCapture>().Any()));
            // Single fails if more than one capture window is open.
            Ui.Run(() => act(Application.OpenForms.OfType<_SCREEN_CAPTURE.FrmCapture>().Single()));
        }

        /// <summary>
        /// Looks up the non-public instance handler on Control by name and invokes it with e, so
        /// the form's overrides run just as they would for real input.
        /// </summary>
        private static void Raise(Control c, string handler, EventArgs e) =>
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
    }
}
