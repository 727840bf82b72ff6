using System;
using System.Linq;
using System.Reflection;
using BaseData;
using BaseUI;
using Chromium.Remote;

namespace Tests.Desktop
{
    /// <summary>
    /// The main window of a signed-in user, made on the UI thread. Disposing it closes it, stops the
    /// heartbeat and clock its page load started, and gives the other tests a new set of shared events,
    /// since its handlers stay on them (exit ends the process).
    /// </summary>
    public sealed class MainWindow : IDisposable
    {
        public readonly Main Form;

        public MainWindow(int userId = 61)
        {
            GlobalUser.UserInfo = new UserModel { UserID = userId, Mdt = "m" + userId, RealName = "Tester" };
            GlobalUser.logUserModel = new LoginUserModel { UserID = userId, Mdt = "m" + userId };
            Form = Ui.Run(() => new Main());
        }

        /// <summary>Calls a page function as the page would.</summary>
        public CfrV8Value Call(string name, params CfrV8Value[] args) => Ui.Run(() => Form.GlobalObject.Call(name, args));

        public void Dispose()
        {
            Ui.Run(() => Form.Dispose());
            SingleForm.MainFrom = null;
            foreach (var timer in new[] { typeof(HeartBeatHandler), typeof(BaseControl.TimerHelper) }.Select(t => t.GetField("timer", BindingFlags.NonPublic | BindingFlags.Static)))
            {
                ((IDisposable)timer.GetValue(null))?.Dispose();
                timer.SetValue(null, null);
            }
            NewEvents();
        }

        /// <summary>A new set of shared events, so what a job raises reaches no earlier window (Main's exit ends the process).</summary>
        public static GlobalDelegate NewEvents()
        {
            typeof(GlobalDelegate).GetField("global", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return GlobalDelegate.Instance;
        }
    }
}
