/*
 * Draws a menu header item by hand and forwards clicks to ItemClick. The user name is painted in a
 * bold copy of the item's font at (12, 10), and the signature in gray just below mid-height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseControl
{
    /// <summary>
    /// 菜单头：显示用户名与签名，点击时触发 ItemClick
    /// </summary>
    public class UserInfoMenu : ToolStripItem
    {
        public string UserName { get; set; }

        /// <summary>签名</summary>
        public string Resume { get; set; }

        public event EventHandler ItemClick;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // Raised after the base click handling, with this item as the sender.
            ItemClick?.Invoke(this, e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var bold = new Font(this.Font, FontStyle.Bold))
            {
                e.Graphics.DrawString(UserName, bold, Brushes.Black, 12, 10);
                // The signature's top sits two pixels below the middle, so an item 60 px high
                // draws it at y = 32.
                e.Graphics.DrawString(Resume, this.Font, Brushes.Gray, 12, this.Height / 2 + 2);
            }
        }
    }
}
