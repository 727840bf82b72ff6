/*
 * Tests that start a GaldaliaHost, run commands through it and check its output lines and files.
 * The UIManager tests compare the grouped elements with the config read back through host.Json,
 * and the start tests answer update requests from loopback servers, then check which requests
 * arrived and which file was left.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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

                // held is the element array in UIConfig.json under the TaxNo from Disk.json;
                // comparing its count with the sum of all groups shows no element was dropped or
                // doubled.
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
                // Two elements share htmlId 'a' under parent 'p', so only the first should stay;
                // 'b' has no parentId or text and is expected under the empty key with empty Text.
                host.Patch("UIConfig.json", "{'T1':[{'htmlId':'a','parentId':'p','text':'first'},{'htmlId':'a','parentId':'p','text':'second'},{'htmlId':'a','parentId':'q','text':'other'},{'htmlId':'b'}]}");
                // The patched config has no T2, so the second call's line is expected to be an
                // empty object.
                var lines = host.Run("UIManager GetUIElements [\"T1\",null,null,\"x\"]", "UIManager GetUIElements [\"T2\",\"cs\",\"1\",\"x\"]");

                var groups = JObject.Parse(lines[0]);
                // Groups follow first appearance: p, q, then the empty parent of 'b'.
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
            // server is declared before the using so the handler can read its BaseAddress when a
            // request arrives.
            Desktop.LoopbackServer server = null;
            // /update returns the download address only when offered; any other path is answered
            // with "PK update".
            using (server = new Desktop.LoopbackServer((r, b) => r.Url.AbsolutePath == "/update" ? (offered ? server.BaseAddress + "files/new.zip" : "") : "PK update"))
            using (var host = new GaldaliaHost(settings: $"{{'UpdateUrl':'{server.BaseAddress}update','UpdateFile':'new.zip'}}"))
            {
                host.Run();

                var asked = new[] { "GET /update?version=" + host.Json("HostSettings.json")["Version"], "GET /files/new.zip" };
                // Without an offer only the version request is expected, and no file is written.
                Assert.Equal(asked.Take(offered ? 2 : 1), server.Requests);
                var file = Path.Combine(host.Dir, "new.zip");
                Assert.Equal(offered ? "PK update" : null, File.Exists(file) ? File.ReadAllText(file) : null);
            }
        }

        /// <summary>A download that breaks off after it began leaves the file that was there.</summary>
        [Fact]
        public void Start_KeepsTheOldFileWhenTheDownloadBreaks()
        {
            var broken = new TcpListener(IPAddress.Loopback, 0);
            broken.Start();
            var served = Task.Run(() =>
            {
                using (var client = broken.AcceptTcpClient())
                {
                    var s = client.GetStream();
                    s.Read(new byte[4096], 0, 4096);
                    // The reply sends one 6-byte chunk and then "ZZ", which is no valid chunk
                    // size, so the download breaks after it began.
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n6\r\nPK par\r\nZZ\r\n");
                    s.Write(reply, 0, reply.Length);
                }
            });
            using (var server = new Desktop.LoopbackServer((r, b) => $"http://127.0.0.1:{((IPEndPoint)broken.LocalEndpoint).Port}/new.zip"))
            using (var host = new GaldaliaHost(settings: $"{{'UpdateUrl':'{server.BaseAddress}update','UpdateFile':'new.zip'}}"))
            {
                File.WriteAllText(Path.Combine(host.Dir, "new.zip"), "old");
                host.Run();

                // Waiting proves the broken reply was really served before the file is checked.
                Assert.True(served.Wait(5000));
                Assert.Equal("old", File.ReadAllText(Path.Combine(host.Dir, "new.zip")));
            }
            broken.Stop();
        }
    }
}
