/*
 * Drives the BwCreditrating plug-in through GaldaliaHost, which runs a list of commands and
 * returns their output lines, mostly JSON answers with Success, CustomMsg and Data. The settings
 * channel, the disk data's InvoiceCount and the patched per-user files set the state:
 * creditConfig.json holds the daily quota and the JXTokenPlugin sysConfig.json holds stored
 * passwords. Tests read the state back from the answers, the host log, the opened address and the
 * files left behind. Order matters within one host, because AskForAuth changes what a later
 * CheckStatus or DataUploadStatus reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GALDALIA.BwCreditrating.Plugin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Galdalia
{
    public class BwCreditratingTests
    {
        /// <summary>
        /// Parses every line and takes its Data member, so it only suits runs in which every
        /// command prints JSON.
        /// </summary>
        static JToken[] Data(System.Collections.Generic.List<string> lines) => lines.Select(l => JObject.Parse(l)["Data"]).ToArray();

        [Fact]
        public void AskForAuth_AuthorisesTheTaxpayerCheckStatusReports()
        {
            using (var host = new GaldaliaHost())
            {
                // CheckStatus runs before and after AskForAuth; data[1] is AskForAuth's own answer
                // and is not checked.
                var data = Data(host.Run("BwCreditrating CheckStatus", "BwCreditrating AskForAuth", "BwCreditrating CheckStatus"));

                var disk = host.Json("Disk.json");
                // Before authorisation the credit code is the tax number, both statuses are "0"
                // and the protocol is hidden.
                Assert.Equal(((string)disk["TaxNo"], "0", "0", false), ((string)data[0]["creditCode"], (string)data[0]["authStatus"], (string)data[0]["upUploadStatus"], (bool)data[0]["protocolShow"]));
                Assert.Equal(((string)disk["CompanyName"], "1"), ((string)data[2]["corpName"], (string)data[2]["authStatus"]));
            }
        }

        [Fact]
        public void Notices_ReachTheFinanceServer()
        {
            using (var host = new GaldaliaHost())
            {
                // Only the first three answers are checked for Success; FinishDataUpload is
                // checked through its log line instead.
                var lines = host.Run("BwCreditrating NotifyAuthorizationStatus x", "BwCreditrating NoticeAboutSelling", "BwCreditrating NoticeAboutBuyer", "BwCreditrating FinishDataUpload");

                Assert.All(lines.Take(3), l => Assert.True((bool)JObject.Parse(l)["Success"]));
                Assert.Contains("INFO 通知金融发票完成上传", host.Log);
            }
        }

        /// <summary>A taxpayer the finance server does not know: every call reports its refusal.</summary>
        [Fact]
        public void FinanceCalls_ReportTheServersRefusal()
        {
            // An empty tax number makes every finance call fail.
            using (var host = new GaldaliaHost("{'TaxNo':''}"))
            {
                var lines = host.Run("BwCreditrating CheckStatus", "BwCreditrating NotifyAuthorizationStatus x", "BwCreditrating AskForAuth", "BwCreditrating NoticeAboutSelling", "BwCreditrating NoticeAboutBuyer", "BwCreditrating FinishDataUpload");

                // The first five answers refuse with the same missing-tax-number message, yet
                // CheckStatus still returns Data with authStatus "0".
                Assert.All(lines.Take(5).Select(JObject.Parse), r => Assert.Equal((false, "缺少企业税号"), ((bool)r["Success"], (string)r["CustomMsg"])));
                Assert.Equal("0", (string)JObject.Parse(lines[0])["Data"]["authStatus"]);
                Assert.Contains("通知金融发票完成上传失败，失败原因缺少企业税号", host.Log);
            }
        }

        /// <summary>
        /// Without AskForAuth no sync runs and both fields are empty. After it, 0 invoices give
        /// 100% and 0 minutes, while 12119 invoices give 0% and 101 minutes.
        /// </summary>
        [Theory]
        [InlineData(240, false, "", "")]
        [InlineData(0, true, "100%", "0分钟")]
        [InlineData(12119, true, "0%", "101分钟")]
        public void DataUploadStatus_ReportsTheSyncsRateAndRestTime(int invoices, bool sync, string rate, string restTime)
        {
            using (var host = new GaldaliaHost($"{{'InvoiceCount':{invoices}}}"))
            {
                var status = "BwCreditrating DataUploadStatus";
                var data = Data(sync ? host.Run("BwCreditrating AskForAuth", status) : host.Run(status)).Last();

                Assert.Equal((rate, restTime), ((string)data["rate"], (string)data["restTime"]));
                // The finish notice is logged exactly when the rate reaches 100%.
                Assert.Equal(rate == "100%", host.Log.Contains("通知金融发票完成上传"));
            }
        }

        /// <summary>
        /// The channel picks which SysConfig.json entry is opened: ws gives AboutProduct and Bx
        /// gives AboutBXProduct.
        /// </summary>
        [Theory]
        [InlineData("ws", "AboutProduct")]
        [InlineData("Bx", "AboutBXProduct")]
        public void GotoProtocol_OpensTheChannelsProtocol(string channel, string setting)
        {
            using (var host = new GaldaliaHost(settings: $"{{'Channel':'{channel}'}}"))
            {
                Assert.True((bool)JObject.Parse(host.Run("BwCreditrating GotoProtocol")[0])["Success"]);
                Assert.Equal((string)host.Json("Addins/BwCreditrating/SysConfig.json")[setting], host.Opened());
            }
        }

        /// <summary>
        /// The ws channel has its own title and image on both parts. The bX and cs channels share
        /// the bottom title and image, but bX keeps its own page title.
        /// </summary>
        [Theory]
        [InlineData("ws", "网商银行", "网商银行", "wsbank.png")]
        [InlineData("bX", "票信宝", "示例金融", "xwjk.png")]
        [InlineData("cs", "示例金融", "示例金融", "xwjk.png")]
        public void PageInfoAndBottomInfo_FollowTheChannel(string channel, string title, string bottomTitle, string image)
        {
            using (var host = new GaldaliaHost(settings: $"{{'Channel':'{channel}'}}"))
            {
                var data = Data(host.Run("BwCreditrating PageInfo", "BwCreditrating GetBottomProductInfo"));

                Assert.Equal(title, (string)data[0]["title"]);
                Assert.Equal(bottomTitle, (string)data[1]["title"]);
                // img is the Base64 of the image file under Addins/BwCreditrating/Third.
                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(host.Dir, "Addins/BwCreditrating/Third", image))), (string)data[1]["img"]);
            }
        }

        /// <summary>The daily quota (creditConfig.json) and the stored passwords (JXTokenPlugin sysConfig.json).</summary>
        [Theory]
        [InlineData(null, null, true, "0", "", "")]
        [InlineData("{'useDate':'TODAY','useCount':'6'}", "{'keyPwd':'k1','platPwd':'p1'}", false, "6", "k1", "p1")]
        [InlineData("{'useDate':'2000-01-01','useCount':'6'}", null, true, "0", "", "")]
        public void SellingLoading_ShowsTheQuotaAndStoredPasswords(string quota, string stored, bool enabled, string count, string keyPwd, string platPwd)
        {
            // Cases: with no quota file the button is enabled with a count of 0; six uses dated
            // TODAY disable it; six uses on an old date are reset to 0. Passwords are empty unless
            // stored.
            using (var host = new GaldaliaHost())
            {
                host.Patch(host.User("BwCreditrating/creditConfig.json"), quota);
                host.Patch(host.User("JXTokenPlugin/sysConfig.json"), stored);
                var data = Data(host.Run("BwCreditrating SellingLoading"))[0];

                Assert.Equal((enabled, keyPwd, platPwd), ((bool)data["btnEnable"], (string)data["passwordKey"], (string)data["platPwd"]));
                // The count is read from the file afterwards, so SellingLoading has to write the
                // reset value back.
                Assert.Equal(count, (string)host.Json(host.User("BwCreditrating/creditConfig.json"))["useCount"]);
            }
        }

        /// <summary>
        /// The identity check runs in the background and reports to the page by callback; a failed
        /// one counts against the daily quota.
        /// </summary>
        [Theory]
        [InlineData("{'platPwd':'plat1234'}", null, "", "1", "0", "plat1234")]
        [InlineData("{'platPwd':'wrong'}", null, "", "0", "1", "")]
        [InlineData("{'keyPwd':'bad','platPwd':'plat1234'}", null, "证书口令错误；该操作有锁盘风险，请核对密码后重新输入", null, "0", "")]
        [InlineData("{'platPwd':'plat1234'}", "{'useDate':'TODAY','useCount':'6'}", "服务调用次数已经超限，请您明天再试", null, "6", "")]
        public void CheckPassword_ChecksTheBuyerInTheBackground(string pwd, string quota, string refusal, string review, string count, string platPwd)
        {
            using (var host = new GaldaliaHost())
            {
                host.Patch(host.User("BwCreditrating/creditConfig.json"), quota);
                // The password JSON is passed with double quotes. The third entry is "?callback"
                // when a review callback is expected and "?" otherwise, and a final SellingLoading
                // reads back the stored passwords.
                var lines = host.Run("BwCreditrating SellingLoading", "BwCreditrating CheckPassword " + pwd.Replace('\'', '"'), review == null ? "?" : "?callback", "BwCreditrating SellingLoading");

                // Index 1 among JSON lines is CheckPassword's answer, because SellingLoading's
                // comes first and callback lines do not start with "{".
                var answer = JObject.Parse(lines.Where(l => l.StartsWith("{")).ElementAt(1));
                Assert.Equal((refusal == "", refusal), ((bool)answer["Success"], (string)answer["CustomMsg"] ?? ""));
                // The right platform password yields upUploadStatus "1" and a wrong one "0";
                // refused checks produce no callback line.
                Assert.Equal(review == null ? null : "callback BwCreditrating_ReviewResult {\"Success\":true,\"ErrorCode\":0,\"CustomMsg\":null,\"Data\":{\"upUploadStatus\":\"" + review + "\"}}", lines.FirstOrDefault(l => l.StartsWith("callback")));
                // Only a successful check stores the platform password.
                Assert.Equal(platPwd, (string)JObject.Parse(lines.Last())["Data"]["platPwd"]);
                // A wrong password raises the count from 0 to 1; at a quota of 6 the call is
                // refused without counting.
                Assert.Equal(count, (string)host.Json(host.User("BwCreditrating/creditConfig.json"))["useCount"]);
            }
        }

        [Fact]
        public void Notice_OpensWithItsMessage()
        {
            // The form is built and shown on the UI thread. DoEvents lets it handle pending
            // messages, and the message text is returned only if the form is visible with its icon
            // and close picture loaded; otherwise null is returned.
            var text = Desktop.Ui.Run(() =>
            {
                using (var notice = new Frm_Notice { Msg = "服务器异常，请稍后再试" })
                {
                    notice.Show();
                    Application.DoEvents();
                    return notice.Visible && notice.Icon != null && ((PictureBox)notice.Controls.Find("pic_shut", true)[0]).Image != null ? notice.Controls.Find("tbox_Msg", true)[0].Text : null;
                }
            });
            Assert.Equal("服务器异常，请稍后再试", text);
        }
    }
}
