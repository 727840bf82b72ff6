/*
 * Registers system-wide hot keys for a window and runs the matching action when that window passes
 * a WM_HOTKEY message to ProcessHotKey, so the window must forward its messages for any action to
 * run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 全局热键：注册到窗体，窗体收到 WM_HOTKEY 时执行对应的动作
    /// </summary>
    public class HotKeyHelper
    {
        private const int WM_HOTKEY = 0x0312;
        private readonly Dictionary<int, Action> callbacks = new Dictionary<int, Action>();

        [DllImport("user32")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, Keys vk);

        /// <summary>
        /// modifiers：1 Alt，2 Ctrl，4 Shift，8 Win；热键已被占用时不注册
        /// </summary>
        public void Regist(IntPtr hWnd, int modifiers, Keys key, Action callback)
        {
            // Ids start at 1 and follow successful registrations: a failed one takes no id, so the
            // next call reuses it.
            int id = callbacks.Count + 1;
            if (RegisterHotKey(hWnd, id, modifiers, key))
            {
                callbacks[id] = callback;
            }
        }

        public void ProcessHotKey(Message m)
        {
            Action callback;
            if (m.Msg == WM_HOTKEY && callbacks.TryGetValue(m.WParam.ToInt32(), out callback))
            {
                callback();
            }
        }
    }
}
