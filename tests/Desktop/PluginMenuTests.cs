/*
 * Checks the account context menu that is built from a loopback tool service. WithMenu stubs the
 * two service endpoints, opens the main window for user 95 and waits until the menu holds six
 * items, then hands the group's dropdown items to each test. The first test reads each item's
 * MenuItemModel tag and the icon requests the server received. The second test installs script
 * copies as plug-ins under the assembly folder and clicks items to see which start a process and
 * which raise DownloadPluginEvent.
 */
using BaseData;
using BaseData.Model;
using BaseUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.Desktop
{
    /// <summary>The account menu's plug-in and local-tool items, from the tool service.</summary>
    [Collection("Desktop")]
    public class PluginMenuTests
    {
        /// <summary>
        /// Holds the assembly folder of AppUtility with a trailing slash. The click test builds
        /// Plugin/&lt;key&gt;/&lt;version&gt;/&lt;key&gt;.exe below it, and p96 only starts if the
        /// menu finds its copy there.
        /// </summary>
        private static readonly string Dir = Path.GetDirectoryName(typeof(AppUtility).Assembly.Location) + "/";

        /// <summary>
        /// Runs the test on the menu of user 95 (a fresh set of shared events, Main's handlers on it), built from a service
        /// listing plug-ins p96-p98 at 1.0 and a local tool; the service gives p97 as 2.0, the others as 1.0.
        /// </summary>
        private static void WithMenu(Action<MainWindow, ToolStripItem[], LoopbackServer> test)
        {
            // Each key becomes one JSON tool with ID 0 to 2, SoftType 0, version 1.0 and an empty
            // LocalPath; "p96" gives {"ID":0,"Name":"p96",...}. The doubled braces produce literal
            // braces in the interpolated string.
            string tools = string.Join(",", new[] { "p96", "p97", "p98" }.Select((k, i) => $"{{\"ID\":{i},\"Name\":\"{k}\",\"SoftType\":0,\"SoftKey\":\"{k}\",\"Version\":\"1.0\",\"LocalPath\":\"\"}}"));
            // The GetPluginInfo answer names {key}.exe as the base file and reports 2.0 only for
            // p97, so an installed p97 1.0 is behind the service.
            Func<string, string> info = k => $"{{\"State\":\"1\",\"Data\":[{{\"SoftKey\":\"{k}\",\"Version\":\"{(k == "p97" ? "2.0" : "1.0")}\",\"BaseFile\":\"{k}.exe\"}}]}}";
            // Called before the window is built, so its handlers attach to fresh events rather
            // than to ones an earlier test still uses.
            MainWindow.NewEvents();
            // The server routes by path. GetPluginInfo answers by its softKey query, and the tool
            // list gives one group "G" holding the three plug-ins and local tool 7, which has
            // SoftType 2 and LocalPath "t.sh|-a". Every other path gets null.
            using (var server = new LoopbackServer((r, b) => r.Url.AbsolutePath == "/api/v1/Soft/GetPluginInfo" ? info(r.QueryString["softKey"])
                : r.Url.AbsolutePath == "/api/v1/Tool/ToolGroupListWithTools" ? "{\"State\":\"1\",\"Data\":[{\"Name\":\"G\",\"Tools\":[" + tools
                    + ",{\"ID\":7,\"Name\":\"t\",\"SoftType\":2,\"SoftKey\":\"\",\"Version\":\"\",\"LocalPath\":\"t.sh|-a\"}]}]}" : null))
            using (var w = new MainWindow(95))
            {
                // Reading Handle on the UI thread creates the form's window handle before the menu
                // is built.
                Ui.Run(() => w.Form.Handle);
                var menu = Ui.Run(() => new ContextMenuUtility());
                // The menu fills from the service in the background, so the test polls until it
                // has six items; the group sits at index 2 and the password item at index 3.
                Assert.True(Ui.WaitFor(() => menu.contextMenu.Items.Count == 6));
                Assert.Equal(new[] { "G", "修改密码" }, Ui.Run(() => new[] { menu.contextMenu.Items[2].Text, menu.contextMenu.Items[3].Text }));
                // The dropdown is copied into an array on the UI thread, so tests get items
                // without walking the control collection from another thread.
                test(w, Ui.Run(() => ((ToolStripMenuItem)menu.contextMenu.Items[2]).DropDownItems.Cast<ToolStripItem>().ToArray()), server);
            }
        }

        [Fact]
        public void Menu_ShowsTheServicesToolGroups_WithTheirPluginsAndLocalTools()
        {
            WithMenu((w, items, server) =>
            {
                // The local tool has an empty SoftKey and Version, which leaves the three spaces
                // in "t   2 t.sh|-a".
                Assert.Equal(new[] { "p96 p96 1.0 0 ", "p97 p97 1.0 0 ", "p98 p98 1.0 0 ", "t   2 t.sh|-a" },
                    items.Select(i => (MenuItemModel)i.Tag).Select(m => $"{m.Name} {m.SoftKey} {m.Version} {m.SoftType} {m.LocalPath}"));
                // The local tool is typed MenuType.Plugin as well, and every item carries an
                // image.
                Assert.True(items.All(i => ((MenuItemModel)i.Tag).menuType == MenuType.Plugin && i.Image != null));
                // Icons are fetched in the background: the local tool's by its ID 7 under
                // LocalToolPosPic, the plug-ins' with a _2_16x16.jpg suffix and an r query.
                Assert.True(Ui.WaitFor(() => server.Requests.Contains("GET /api/v1/LocalToolPosPic/7_16x16.jpg") && server.Requests.Any(q => q.StartsWith("GET /c29mdC9sb2dv_2_16x16.jpg?r="))));
            });
        }

        [Fact]
        public void ClickingAPlugin_StartsTheInstalledVersion_OrElseRaisesItsDownload()
        {
            // Only p96 and p97 get a 1.0 folder, so p98 is not installed.
            foreach (var k in new[] { "p96", "p97" })
            {
                string exe = Directory.CreateDirectory($"{Dir}Plugin/{k}/1.0").FullName + $"/{k}.exe";
                File.Copy(Shell.Script(k + ".exe"), exe, true);
                // The mark is needed so the copied script can be started as a process.
                Process.Start("chmod", "+x " + exe).WaitForExit();
            }
            try
            {
                WithMenu((w, items, server) =>
                {
                    var asked = new List<string>();
                    // Records the key, version and base file of every download request.
                    GlobalDelegate.Instance.DownloadPluginEvent += p => asked.Add($"{p.SoftKey} {p.Version} {p.BaseFile}");
                    Ui.Run(() => items[0].PerformClick());
                    // p96's installed 1.0 matches the service's 1.0, so the click runs it.
                    Assert.True(Shell.Ran("p96.exe "));
                    Ui.Run(() => items[1].PerformClick());
                    // p97 has 1.0 installed, but the service reports 2.0, so the click asks for a
                    // download instead.
                    Assert.True(Ui.WaitFor(() => asked.Count == 1));
                    Ui.Run(() => items[2].PerformClick());
                    Assert.True(Ui.WaitFor(() => asked.Count == 2));
                    Assert.Equal(new[] { "p97 2.0 p97.exe", "p98 1.0 p98.exe" }, asked);
                    // The click on the uninstalled p98 also sends the page an onDownProgress call
                    // with the serialized plug-in, SavePath null and IsOld false.
                    Assert.Contains("onDownProgress({\"BaseFile\":\"p98.exe\",\"SoftKey\":\"p98\",\"Version\":\"1.0\",\"SavePath\":null,\"IsOld\":false})", w.Form.ExecutedScripts);
                });
            }
            finally
            {
                // Runs even if the test fails, so later runs start with no plug-ins installed.
                Directory.Delete(Dir + "Plugin", true);
            }
        }
    }
}
