/*
 * Holds the one floating window shown beside the ball, built once at first use. Its width and
 * height come from the saved FloatFrmSize string, split into two parts with the same
 * trailing-comma step used for the ball's location. Whenever the window's MousePositionEvent
 * arrives with a false sender, the window is hidden on its UI thread.
 */
using BaseData;
using NetDimension.NanUI;
using syridex.BallForm;
using System.Drawing;

namespace BaseUI
{
    /// <summary>
    /// 悬浮窗：鼠标移入悬浮球时显示在球旁，移出时隐藏
    /// </summary>
    public class DefaultLoadForm
    {
        public static DefaultLoadForm Instance { get; } = new DefaultLoadForm();

        public FloatingWindow floatingFrm;

        private DefaultLoadForm()
        {
            var size = (GlobalUser.userConfig.FloatFrmSize + ",").Split(',');
            floatingFrm = new FloatingWindow("http://lantalio.web/Web/floating.html", MdConvert.ToInt32(size[0], 295), MdConvert.ToInt32(size[1], 400));
            floatingFrm.MousePositionEvent += (s, e) =>
            {
                if (!(bool)s)
                {
                    floatingFrm.RequireUIThread(floatingFrm.Hide);
                }
            };
        }

        public void ShowFloating(BallForm ball)
        {
            // Puts the window's right edge on the ball's left edge, with their tops aligned; for
            // example, a ball at (1800,100) and a width of 295 give a location of (1505,100).
            floatingFrm.Location = new Point(ball.Left - floatingFrm.Width, ball.Top);
            floatingFrm.Show();
        }
    }
}
