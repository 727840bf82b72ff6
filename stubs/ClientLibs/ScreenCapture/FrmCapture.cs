// Stands in for the screen-capture component: a borderless window over the whole screen showing a
// grab of it. The user drags a rectangle, which goes to the clipboard as a Bitmap, and the window
// closes with DialogResult.OK; Escape or the right button closes it with Cancel. CutImgLine draws
// guide lines through the pointer; the L key turns them on and off.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _SCREEN_CAPTURE
{
    public class FrmCapture : Form
    {
        private readonly Bitmap screen;
        private Point start;
        private Rectangle selection;
        private bool dragging;

        public bool CutImgLine { get; set; }

        public FrmCapture()
        {
            var bounds = SystemInformation.VirtualScreen;
            screen = new Bitmap(bounds.Width, bounds.Height);
            using (var g = Graphics.FromImage(screen))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            DoubleBuffered = true;
            Cursor = Cursors.Cross;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(screen, 0, 0);
            if (CutImgLine)
            {
                var p = PointToClient(MousePosition);
                e.Graphics.DrawLine(Pens.Red, 0, p.Y, Width, p.Y);
                e.Graphics.DrawLine(Pens.Red, p.X, 0, p.X, Height);
            }
            if (selection.Width > 0 && selection.Height > 0)
            {
                e.Graphics.DrawRectangle(Pens.DodgerBlue, selection);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Finish(DialogResult.Cancel);
                return;
            }
            start = e.Location;
            dragging = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                selection = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!dragging)
            {
                return;
            }
            OnMouseMove(e);
            dragging = false;
            selection.Intersect(new Rectangle(Point.Empty, screen.Size));
            if (selection.Width > 0 && selection.Height > 0)
            {
                Clipboard.SetDataObject(new DataObject(screen.Clone(selection, screen.PixelFormat)));
                Finish(DialogResult.OK);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Finish(DialogResult.Cancel);
            }
            else if (e.KeyCode == Keys.L)
            {
                CutImgLine = !CutImgLine;
                Invalidate();
            }
        }

        private void Finish(DialogResult result)
        {
            DialogResult = result;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                screen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
