using BaseData;
using NetDimension.NanUI;
using System.Drawing;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 托盘图标：单击显示主窗体，有新消息时闪烁
    /// </summary>
    public static class NotifyUtility
    {
        private static NotifyIcon notify;
        private static Timer timer;
        private static Icon icon;
        private static readonly Icon blank = Icon.FromHandle(new Bitmap(16, 16).GetHicon());

        public static void InitializeNotify()
        {
            icon = SingleForm.MainFrom.Icon;
            notify = new NotifyIcon { Icon = icon, Text = AppUtility.GetSoftName(), Visible = true };
            notify.MouseClick += (s, e) => SingleForm.ShowMainFrm();
            timer = new Timer { Interval = 400 };
            timer.Tick += (s, e) => notify.Icon = notify.Icon == blank ? icon : blank;
        }

        /// <summary>
        /// 闪烁（个人设置不闪烁时不闪）或停止闪烁
        /// </summary>
        public static void TwinkleNotify(bool twinkle)
        {
            if (notify == null)
            {
                return;
            }
            SingleForm.MainFrom.RequireUIThread(() =>
            {
                timer.Enabled = twinkle && GlobalUser.userConfig.Twinkle;
                if (!timer.Enabled)
                {
                    notify.Icon = icon;
                }
            });
        }

        public static void Hide()
        {
            if (notify != null)
            {
                notify.Visible = false;
            }
        }
    }
}
