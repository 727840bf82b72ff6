using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Galdalia
{
    public class HostStartTests
    {
        /// <summary>The host as built beside these tests, in the same configuration.</summary>
        static readonly string HostDir = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("007_GALDALIAMainStartup", "bin"));

        [Fact]
        public void Start_AnswersPageCallsFromTheStandIns()
        {
            var start = new ProcessStartInfo("mono", "GALDALIA.Main.Startup.exe") { WorkingDirectory = HostDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            string[] lines;
            using (var host = Process.Start(start))
            {
                host.StandardInput.WriteLine("UIManager Test");
                host.StandardInput.WriteLine("BwCreditrating PageInfo");
                host.StandardInput.Close();
                lines = host.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }

            var taxNo = (string)JObject.Parse(File.ReadAllText(Path.Combine(HostDir, "Disk.json")))["TaxNo"];
            var held = JObject.Parse(File.ReadAllText(Path.Combine(HostDir, "UIConfig.json")))[taxNo];
            var groups = (JObject)JObject.Parse(lines[0])["Data"];
            Assert.Equal(held.Count(), groups.Properties().Sum(g => ((JObject)g.Value).Count));
            foreach (var element in held)
                Assert.Equal((string)element["text"], (string)groups[(string)element["parentId"]][(string)element["htmlId"]]["Text"]);

            // HostSettings.json names the channel "ws".
            var page = JObject.Parse(lines[1]);
            Assert.Equal("网商银行", (string)page["Data"]["title"]);
            Assert.Equal("此次上传数据仅用于网商贷额度评估，是否确认需要上传发票？", (string)page["Data"]["content"]);
        }
    }
}
