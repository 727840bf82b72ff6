/*
 * Keeps an estimated server clock. A thread-pool timer stores how far the server's time is from
 * the local clock, and GetTime adds that difference to DateTime.Now.
 */
using BaseData;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace BaseControl
{
    /// <summary>
    /// 公用定时器：按服务器时间校时
    /// </summary>
    public static class TimerHelper
    {
        private static TimeSpan offset;
        private static Timer timer;

        /// <summary>服务器的当前时间</summary>
        public static DateTime GetTime
        {
            get { return DateTime.Now + offset; }
        }

        /// <summary>
        /// 开启定时器，每十分钟校时一次
        /// </summary>
        public static void StartTimer()
        {
            // Repeated calls do nothing. The static field also keeps the timer referenced, so it
            // is not collected.
            if (timer == null)
            {
                // Due time 0 runs the first sync at once. Until that sync completes, offset is
                // zero and GetTime returns plain local time.
                timer = new Timer(s => offset = ApiHelper.GetServerTime() - DateTime.Now, null, 0, 600000);
            }
        }
    }

    public static class Win32
    {
        [DllImport("user32")]
        public static extern IntPtr GetForegroundWindow();
    }
}
