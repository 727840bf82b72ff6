/*
 * Hosts a web page in an always-on-top resizable window and reports whether the pointer is over
 * it. Two sources feed the same MousePositionEvent: the form's own MouseEnter and MouseLeave
 * events, and a MouseState function the page can call from script. In both cases the state arrives
 * as a boxed bool in the sender argument, not in the EventArgs. The caller places the window, and
 * its extended window style is changed when the handle is created.
 */
using BaseUI;
using BaseData.Model;
using System.Windows.Forms;
using syridex.BallForm.Themes;
using BaseData;
using System;
using Chromium.Remote;
using Chromium.Remote.Event;
using System.Drawing;
using BaseControl;

namespace syridex.BallForm
{
    public partial class FloatingWindow : FrmCanResize
    {
        /// <summary>
        /// 页面是否加载完成
        /// </summary>
        bool IsLoad=false;
        /// <summary>
        /// 鼠标进入离开
        /// </summary>
        public event EventHandler MousePositionEvent;
        public FloatingWindow(string url, int width, int height) : base(url, width, height)
        {
            InitializeComponent();
            // With a manual start position the form uses whatever Location the caller sets instead
            // of a spot chosen by the system.
            this.StartPosition = FormStartPosition.Manual;
            this.TopMost = true;
            GlobalObject.AddFunction("MouseState").Execute += MouseState;
            LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            this.MouseEnter += new EventHandler(delegate (Object s, EventArgs e) { MousePositionEvent?.Invoke(true, EventArgs.Empty); });
            this.MouseLeave += new EventHandler(delegate (Object s, EventArgs e) { MousePositionEvent?.Invoke(false, EventArgs.Empty); });
            this.MinimumSize = new Size(295, 330);
            this.Text = "";
            this.Shown += FloatingWindow_Shown;
        }

        private void FloatingWindow_Shown(object sender, EventArgs e)
        {
            TopMost = true;
        }
        /// <summary>
        /// 鼠标是否浮动在球上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseState(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The page's first argument is converted to an integer, and any value above zero
            // counts as hovering, e.g. 1 gives true while 0 or -1 give false.
            bool state = 0 < MdConvert.ToInt32(NanUIHelper.GetValue(e.Arguments[0]));
            MousePositionEvent?.Invoke(state, EventArgs.Empty);
        }

        /// <summary>
        /// 加载结束后动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            IsLoad = true;
        }

        private void FloatingWindow_Deactivate(object sender, EventArgs e)
        {
        }

        #region 隐藏菜单
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // -262145 is the complement of 0x40000, so the AND clears exactly that bit, and
                // the OR on the next line sets bit 0x80.
                cp.ExStyle = cp.ExStyle & -262145;
                cp.ExStyle = cp.ExStyle | 128;
                return cp;
            }
        }
        #endregion
    }
}
