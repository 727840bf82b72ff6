using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Galdalia
{
    public class HostStartTests
    {
        [Fact]
        public void UIManagerTest_GroupsTheTaxpayersElementsByParent()
        {
            using (var host = new GaldaliaHost())
            {
                var groups = (JObject)JObject.Parse(host.Run("UIManager Test")[0])["Data"];

                var held = host.Json("UIConfig.json")[(string)host.Json("Disk.json")["TaxNo"]];
                Assert.Equal(held.Count(), groups.Properties().Sum(g => ((JObject)g.Value).Count));
                foreach (var element in held)
                    Assert.Equal((string)element["text"], (string)groups[(string)element["parentId"]][(string)element["htmlId"]]["Text"]);
            }
        }

        [Fact]
        public void GetUIElements_KeepsTheFirstElementPerHtmlIdAndIsEmptyOnAFailedCall()
        {
            using (var host = new GaldaliaHost())
            {
                host.Patch("UIConfig.json", "{'T1':[{'htmlId':'a','parentId':'p','text':'first'},{'htmlId':'a','parentId':'p','text':'second'},{'htmlId':'a','parentId':'q','text':'other'},{'htmlId':'b'}]}");
                var lines = host.Run("UIManager GetUIElements [\"T1\",null,null,\"x\"]", "UIManager GetUIElements [\"T2\",\"cs\",\"1\",\"x\"]");

                var groups = JObject.Parse(lines[0]);
                Assert.Equal(new[] { "p", "q", "" }, groups.Properties().Select(p => p.Name));
                Assert.Equal("first", (string)groups["p"]["a"]["Text"]);
                Assert.Equal("other", (string)groups["q"]["a"]["Text"]);
                Assert.Equal("", (string)groups[""]["b"]["Text"]);
                Assert.Equal("{}", lines[1]);
            }
        }

        /// <summary>The start asks the update address for the download address, then downloads it.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Start_DownloadsTheUpdateTheSettingsName(bool offered)
        {
            Desktop.LoopbackServer server = null;
            using (server = new Desktop.LoopbackServer((r, b) => r.Url.AbsolutePath == "/update" ? (offered ? server.BaseAddress + "files/new.zip" : "") : "PK update"))
            using (var host = new GaldaliaHost(settings: $"{{'UpdateUrl':'{server.BaseAddress}update','UpdateFile':'new.zip'}}"))
            {
                host.Run();

                var asked = new[] { "GET /update?version=" + host.Json("HostSettings.json")["Version"], "GET /files/new.zip" };
                Assert.Equal(asked.Take(offered ? 2 : 1), server.Requests);
                var file = Path.Combine(host.Dir, "new.zip");
                Assert.Equal(offered ? "PK update" : null, File.Exists(file) ? File.ReadAllText(file) : null);
            }
        }
    }
}
