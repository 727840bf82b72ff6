/*
 * A small borderless, always-on-top 60×60 square that shows two counters in white, one above the
 * other. It can be dragged with the left button, opens the main window when clicked, and shows the
 * floating window beside itself when the pointer enters. Only one instance exists, created on
 * first use of Instance. Its start position is read from the saved FloatFrmLocation string in the
 * user config. Each counter setter stores the value and then asks for a repaint, which OnPaint
 * draws from the stored fields.
 */
using BaseData;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 悬浮球：显示未读消息数与答疑数，可拖动，单击显示主窗体，鼠标移入显示悬浮窗
    /// </summary>
    public class BallForm : Form
    {
        private static BallForm ball;
        private int commMsgCount;
        private int questionMsgCount;
        /// <summary>
        /// The pointer position inside the form at the last button press, used as the anchor while
        /// dragging.
        /// </summary>
        private Point down;

        private BallForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.Size = new Size(60, 60);
            this.BackColor = Color.SteelBlue;
            // Appending a comma guarantees that Split returns at least two parts, so location[1]
            // always exists. For example, an empty setting splits into two empty parts, and "300"
            // splits into "300" and an empty part.
            var location = (GlobalUser.userConfig.FloatFrmLocation + ",").Split(',');
            this.Location = new Point(MdConvert.ToInt32(location[0], Screen.PrimaryScreen.WorkingArea.Right - 100), MdConvert.ToInt32(location[1], 100));
            this.MouseDown += (s, e) => down = e.Location;
            this.MouseMove += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    // e.X and e.Y are client coordinates, and the form moves with every step, so
                    // shifting by the offset from the press point keeps the grabbed spot under the
                    // pointer. For example, a press at (10,10) followed by a move to (15,12)
                    // shifts the form by (5,2).
                    this.Location += new Size(e.X - down.X, e.Y - down.Y);
                }
            };
            this.Click += (s, e) => SingleForm.ShowMainFrm();
            this.MouseEnter += (s, e) => DefaultLoadForm.Instance.ShowFloating(this);
        }

        public static BallForm Instance => ball ?? (ball = new BallForm());

        /// <summary>
        /// 未读消息数
        /// </summary>
        public int CommMsgCount
        {
            get { return commMsgCount; }
            set { commMsgCount = value; Redraw(); }
        }

        /// <summary>
        /// 未读答疑数
        /// </summary>
        public int QuestionMsgCount
        {
            get { return questionMsgCount; }
            set { questionMsgCount = value; Redraw(); }
        }

        private void Redraw()
        {
            // BeginInvoke needs a window handle, so a count set before the handle exists is only
            // stored; the first paint will draw it. Going through BeginInvoke also lets the
            // setters be called off the UI thread.
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(Invalidate));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            // Both counts go in one string on two lines, centred in the client area; for example,
            // 3 messages and 1 question give "3\n1".
            e.Graphics.DrawString(commMsgCount + "\n" + questionMsgCount, Font, Brushes.White, ClientRectangle, center);
        }
    }
}
