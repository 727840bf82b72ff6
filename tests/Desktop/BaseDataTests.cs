/*
 * xUnit tests for the data-layer helpers. Login and rights calls go to a loopback HTTP server
 * whose handler answers only the expected path and Token header and returns null otherwise. Other
 * tests cover file sizes and names, temp and account folders, the workstation code, ports, the
 * saved-address order, text encoding, plugin discovery from an older install's databases and
 * uninstall entry, model reflection and screen scale. The "Desktop" collection keeps these tests
 * from running in parallel with others in it. This matters because they change GlobalUser, saved
 * config, the registry and shared folders.
 */
using BaseControl;
using BaseData;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests.Desktop
{
    [Collection("Desktop")]
    public class BaseDataTests
    {
        /// <summary>The sign-in reply: every field the client maps, numbers 7, texts their own name.</summary>
        private static string UserReply(string token) => "{\"State\":1,\"Data\":[{" + string.Join(",", typeof(UserModel).GetProperties()
            .Where(p => p.CanWrite && p.Name != "UserAuth")
            .Select(p => $"\"{(p.Name == "Email" ? "EMail" : p.Name)}\":\"{(p.PropertyType == typeof(int) ? "7" : p.Name == "Token" ? token : p.Name)}\"")) + "}]}";

        /// <summary>
        /// The path must match exactly, including the encoded space (%20) and ampersand (%26) from
        /// the credentials. The call must also carry the Token "old" already stored; on any
        /// mismatch the handler returns null, which makes Login fail.
        /// </summary>
        [Theory]
        [InlineData(false, "/api/v1/User/Login?userId=zs%20a&password=p%26w&loginType=9")]
        [InlineData(true, "/api/v1/User/LoginByToken?&loginType=9")]
        public void Login_ReturnsTheUser(bool byToken, string path)
        {
            GlobalUser.UserInfo = new UserModel { Token = "old" };
            // The reply carries Token "new", so the returned user must hold the new token.
            using (new LoopbackServer((r, b) => r.Url.PathAndQuery == path && r.Headers["Token"] == "old" ? UserReply("new") : null))
            {
                var user = ApiHelper.Login("zs a", "p&w", byToken);
                // Expects ViewName to carry the RealName value, Email to be read from the "EMail"
                // key, and UserID to be the number 7.
                Assert.Equal(new object[] { 7, "Mdt", "Email", "new", "RealName" }, new object[] { user.UserID, user.Mdt, user.Email, user.Token, user.ViewName });
            }
        }

        /// <summary>
        /// State 0 with an ErrorMessage must throw that message. State 0 without one, or no reply
        /// at all, must throw the fixed network-failure text.
        /// </summary>
        [Theory]
        [InlineData("{\"State\":0,\"Data\":null,\"ErrorMessage\":\"帐号不存在或密码不正确！\"}", "帐号不存在或密码不正确！")]
        [InlineData("{\"State\":0}", "访问网络失败")]
        [InlineData(null, "访问网络失败")]
        public void Login_Fails_WithTheServersMessage(string reply, string message)
        {
            using (new LoopbackServer((r, b) => reply))
            {
                Assert.Equal(message, Assert.Throws<Exception>(() => ApiHelper.Login("zs", "bad")).Message);
            }
        }

        [Fact]
        public void GetUserAuth_FillsTheRights()
        {
            GlobalUser.UserInfo = new UserModel { Token = "tk" };
            // Every request must carry Token "tk". GetUserAuth is answered with two rights, and
            // any other path with true.
            using (new LoopbackServer((r, b) => r.Headers["Token"] != "tk" ? null
                : r.Url.AbsolutePath == "/api/v1/User/GetUserAuth" ? "{\"State\":1,\"Data\":[\"Plugin\",\"Drive\"]}" : "{\"State\":1,\"Data\":true}"))
            {
                ApiHelper.GetUserAuth();
            }
            // Org is not in the rights reply, so it must come from the other request answered
            // true, and it is added after the two returned rights.
            Assert.Equal(new object[] { "Plugin", "Drive", "Org" }, GlobalUser.UserInfo.UserAuth.ToArray());
        }

        [Fact]
        public void AppUtility_NamesAndSizesFiles()
        {
            string dir = DirManage.Instance.GetTempDir();
            // 1536 bytes is 1.5 × 1024, giving "1.5kb". A missing file gives "0kb".
            File.WriteAllBytes(dir + "a.txt", new byte[1536]);
            File.WriteAllText(dir + "a(2).txt", "");
            Assert.Equal("1.5kb", (dir + "a.txt").GetFileSize());
            Assert.Equal("0kb", (dir + "b.txt").GetFileSize());
            // With a(2).txt present, NewFileName for a.txt returns "a(3)", without the extension.
            // b.txt has no copies, so it keeps its plain name.
            Assert.Equal("a(3)", AppUtility.NewFileName(dir + "a.txt"));
            Assert.Equal("b", AppUtility.NewFileName(dir + "b.txt"));
        }

        [Fact]
        public void GetWaitGif_WritesTheImageAtItsPath()
        {
            // Called twice, so the second call, with the file already written, must still give a
            // readable GIF at the returned path.
            for (int i = 0; i < 2; i++)
            {
                string path = AppUtility.GetWaitGif();
                // Reads the bytes first, so the image holds no open handle on the file while the
                // second call runs.
                using (var image = Image.FromStream(new MemoryStream(File.ReadAllBytes(path))))
                {
                    Assert.Equal(ImageFormat.Gif, image.RawFormat);
                }
            }
        }

        [Fact]
        public void DirManage_MakesAndEmptiesFolders()
        {
            string dir = DirManage.Instance.GetTempDir(), mdt = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir + "sub");
            File.WriteAllText(dir + "f.txt", "");
            // DelectDir must return true and empty the folder, subfolders included, but keep the
            // folder itself; otherwise GetFileSystemEntries below would throw.
            Assert.True(DirManage.Instance.DelectDir(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            // The millisecond timestamp chooses the year\month\day folder under AmrFile, and the
            // method creates that folder.
            string amr = DirManage.Instance.ReceiveAmrDir(mdt, "1577880000000");
            Assert.EndsWith(mdt + @"\AmrFile\2020\1\1\", amr);
            Assert.True(Directory.Exists(amr) && Directory.Exists(DirManage.Instance.ReceiveFileDir(mdt)));
            // Removes the per-account folder that these calls created under the Personal folder.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MdBoxData", mdt), true);
        }

        [Fact]
        public void IpAddressHandler_WorkstationCodeRoundTrips()
        {
            // Encoding this address gives a fixed code, and decoding it gives the address back.
            // Ports of four, three and five digits check that the port length survives the round
            // trip.
            Assert.Equal("C0A8-010A-0A50", IpAddressHandler.EncryptIP("192.168.1.10:1080"));
            Assert.Equal("192.168.1.10:1080", IpAddressHandler.DecrptyIP("C0A8-010A-0A50"));
            Assert.Equal(new[] { "10.0.0.1:8001", "10.0.0.1:801", "10.0.0.1:18080" }, new[] { "8001", "801", "18080" }.Select(p => IpAddressHandler.DecrptyIP(IpAddressHandler.EncryptIP("10.0.0.1:" + p))));
            // A code with only one group is rejected with the message asserted here.
            Assert.Equal("请输入正确的工作站服务器地址", Assert.Throws<Exception>(() => IpAddressHandler.DecrptyIP("C0A8")).Message);
        }

        [Fact]
        public void IpAddressHandler_FindsAFreePort()
        {
            // Port 0 lets the system pick a free port, which the listener then holds.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The held port must report as in use, and the next free port must be above it.
            Assert.True(IpAddressHandler.IsUsePort(port));
            Assert.True(IpAddressHandler.GetNoUsingPort(port) > port);
            listener.Stop();
        }

        [Fact]
        public void IpAddressHandler_OrdersAddressesSavedFirst()
        {
            // Saves an address, reads the ordered list, and resets the config before asserting, so
            // a failed assertion does not leave the address saved for other tests.
            SysConfig.SaveSysConfig(new SysConfigModel { LocalServerAddress = "127.0.0.9" });
            var (ips, saved) = (IpAddressHandler.GetOrderIp(), SysConfig.GetSysConfig().LocalServerAddress);
            SysConfig.SaveSysConfig(new SysConfigModel());
            // The saved address comes first with port 1080 added. Every entry ends in 1080, and
            // none repeats.
            Assert.Equal("127.0.0.9:1080", ips[0]);
            Assert.All(ips, ip => Assert.EndsWith(":1080", ip));
            Assert.Equal(ips.Count, ips.Distinct().Count());
            Assert.Equal("127.0.0.9:1080", saved);
        }

        [Fact]
        public void Encrypt_RoundTrips()
        {
            string code = Encrypt.Encode("万企链:1");
            Assert.NotEqual("万企链:1", code);
            Assert.Equal("万企链:1", Encrypt.Decode(code));
            // Input that cannot be decoded gives null, while a single space decodes to an empty
            // string.
            Assert.Null(Encrypt.Decode("%%"));
            Assert.Equal("", Encrypt.Decode(" "));
        }

        [Fact]
        public void PluginHandler_MergesOldClientAndNewPlugins()
        {
            // old holds an older install: plugin folders abcd/1.0 and efgh/2.0 with executables,
            // client.exe, and config.db mapping user 9 to this folder.
            string old = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), plugins = Path.Combine(AppUtility.StartupPath, "Plugin");
            Directory.CreateDirectory(Path.Combine(old, "plugins", "abcd", "1.0"));
            Directory.CreateDirectory(Path.Combine(old, "plugins", "efgh", "2.0"));
            File.WriteAllText(Path.Combine(old, "plugins", "abcd", "1.0", "pgrun.exe"), "");
            File.WriteAllText(Path.Combine(old, "plugins", "efgh", "2.0", "pgrun.exe"), "");
            File.WriteAllText(Path.Combine(old, "client.exe"), "");
            Database.Execute(Path.Combine(old, "config.db"), "create table md_loginduser(UserID int, DataPath text, Mdt text); insert into md_loginduser values(9, @path, 'm9')", old);
            // data.db lists abcd as bx 1.0, efgh as cg 2.0, and wxyz as zz 1.0; wxyz gets no
            // folder.
            Database.Execute(Path.Combine(old, "data.db"), "create table md_plugin(GroupID int, GUID text, SoftID text, Version text, PluginPath text);"
                + "insert into md_plugin values(1, 'abcd', 'bx', '1.0', ''), (1, 'efgh', 'cg', '2.0', ''), (1, 'wxyz', 'zz', '1.0', '');"
                + "create table md_plugin_group(GroupID int, ID int, GroupName text); insert into md_plugin_group values(0, 1, 'g');"
                + "create table md_userconfig(pluginpath text); insert into md_userconfig values(@path)", Path.Combine(old, "plugins"));
            // A newer cg 3.0 installed in this program's own Plugin folder.
            Directory.CreateDirectory(Path.Combine(plugins, "cg", "3.0"));
            File.WriteAllText(Path.Combine(plugins, "cg", "3.0", "cg.exe"), "");
            GlobalUser.UserInfo = new UserModel { UserID = 9, Mdt = "m9" };
            // The uninstall entry's DisplayIcon points at the old client.exe, which is how the
            // older install is located.
            var uninstall = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\desk5");
            try
            {
                uninstall.SetValue("DisplayName", "迈迪万企链2017");
                uninstall.SetValue("DisplayIcon", Path.Combine(old, "client.exe"));
                var found = JsonObj.ParseArray(PluginHandler.GetLocalExistPlugins()).Cast<Dictionary<string, object>>()
                    .Select(p => p["softKey"] + " " + p["softVer"] + " " + p["softPath"]);
                // Expected: bx from the old install, and cg only once, as the newer 3.0 from the
                // Plugin folder rather than the old 2.0. zz is absent because it has no folder.
                Assert.Equal(new[] { "bx 1.0 " + Path.Combine(old, "plugins", "abcd", "1.0"), "cg 3.0 " + Path.Combine(new DirectoryInfo(Path.Combine(plugins, "cg")).FullName, "3.0") }, found);
            }
            finally
            {
                // Runs in finally, so the registry key and both folders are removed even when an
                // assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\desk5");
                Directory.Delete(plugins, true);
                Directory.Delete(old, true);
            }
        }

        [Fact]
        public void OldPluginHandler_NoOldClientGivesNothingOnce()
        {
            // A fresh Mdt means an account with no older install. The call returns an empty string
            // and still marks the old-plugin sync as done in the user config.
            GlobalUser.UserInfo = new UserModel { UserID = 9, Mdt = Guid.NewGuid().ToString("N") };
            Assert.Equal("", OldPluginHandler.GetCurrUserOldPlugins(true));
            Assert.True(UserConfig.GetConfig().IsAsyncOldPlugin);
        }

        [Fact]
        public void ReflectPro_ListsSimpleProperties()
        {
            // Keeps simple properties such as Token and VipState and leaves out the UserAuth list.
            var names = ReflectPro.GetModelProperty(new UserModel());
            Assert.Contains("Token", names);
            Assert.Contains("VipState", names);
            Assert.DoesNotContain("UserAuth", names);
        }

        [Fact]
        public void ScaleInfo_IsTheScreenDpiOver96()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Expected scale is the screen's vertical DPI divided by 96; for example, 144 DPI
                // gives 1.5.
                Assert.Equal(graphics.DpiY / 96, ScaleInfo.getScaleInfo.ScaleY);
            }
        }
    }
}
