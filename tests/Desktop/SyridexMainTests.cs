/*
 * Checks that a new MainWindow answers its page functions GetSearchRecord and GetCloudDragFile
 * with empty JSON arrays. Showing the form against a server that replies "{}" to everything must
 * then fill the context menu, switch the page online and send a heartbeat. Afterwards the test
 * expects TimerHelper's private static timer field to be set by reflection, GlobalUser.IsOnline to
 * be true and two blank forms.
 */
using BaseControl;
using BaseData;
using BaseUI;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Desktop
{
    [Collection("Desktop")]
    public class SyridexMainTests
    {
        /// <summary>The main window registers its page functions and, once its page has loaded, starts the client.</summary>
        [Fact]
        public void Main_RegistersItsPageFunctions_AndStartsOnLoadEnd()
        {
            using (var w = new MainWindow())
            {
                Assert.Equal(new[] { "[]", "[]" }, new[] { "GetSearchRecord", "GetCloudDragFile" }.Select(f => w.Call(f).StringValue));
                using (var server = new LoopbackServer((r, b) => "{}"))
                {
                    Ui.Run(() => w.Form.Show());
                    Assert.True(Ui.WaitFor(() => w.Form.ContextMenuStrip?.Items.Count > 2 && w.Form.ExecutedScripts.Contains("onSwitchOnlineState(1)")
                        && server.Requests.Contains("GET /api/v1/User/HeartBeat")));
                }
                Assert.NotNull(typeof(TimerHelper).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                Assert.Equal(new object[] { true, 2 }, new object[] { GlobalUser.IsOnline, PrepareBlankFrmHandler.BlankFrms.Count });
            }
        }
    }
}
