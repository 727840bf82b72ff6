/*
 * A disabled menu row that cannot be clicked, ignores its Text and always paints the fixed caption
 * 其它账号 in black, 10 pixels from the left and vertically centred.
 */
using System.Windows.Forms;
using System.Drawing;
using BaseData;

namespace syridex.BallForm
{
    public class ToolStripMenuItemOther : ToolStripMenuItem
    {

        public ToolStripMenuItemOther() : base()
        {
            this.Enabled = false;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;

            // After base painting, the area from 39 pixels short of the content width to the right
            // edge is filled white, covering whatever the base drew there.
            RectangleF rect = new RectangleF(this.ContentRectangle.Width - 39, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);

            RectangleF rect2 = new RectangleF(0 + 10, 0, e.ClipRectangle.Width, e.ClipRectangle.Height);

            using (var brush = new SolidBrush(Color.FromArgb(255, 255, 255))) g.FillRectangle(brush, rect);
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            g.DrawString("其它账号", this.Font, Brushes.Black, rect2, sf);
            sf.Dispose();
        }
    }
}
