using BaseData.Model;
using System.Drawing;
using System.Windows.Forms;

namespace syridex.BallForm
{
    /// <summary>
    /// 用户菜单项：画出用户名，企业用户（UserType 2）另起一行画企业名
    /// </summary>
    public class ToolStripMenuItemUser : ToolStripMenuItem
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var user = Tag as MenuItemModel;
            if (user == null)
            {
                return;
            }
            var sf = new StringFormat { LineAlignment = StringAlignment.Center };
            int lineHeight = user.UserType == 2 ? Height / 2 : Height;
            e.Graphics.DrawString(user.Name, Font, Brushes.Black, new RectangleF(40, 0, Width - 40, lineHeight), sf);
            if (user.UserType == 2)
            {
                e.Graphics.DrawString(user.CompName, Font, Brushes.Gray, new RectangleF(40, lineHeight, Width - 40, lineHeight), sf);
            }
        }
    }
}
