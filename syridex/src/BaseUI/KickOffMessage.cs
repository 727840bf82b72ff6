/*
 * Builds a small fixed, always-on-top dialog telling the user the account has logged in elsewhere;
 * its one button, also taken by Enter, closes a modal showing with DialogResult.OK.
 */
using BaseData;
using System.Drawing;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 账号在其他地方登录时的提示
    /// </summary>
    public class KickOffMessage : Form
    {
        public KickOffMessage()
        {
            this.Text = AppUtility.GetSoftName();
            this.ClientSize = new Size(300, 120);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(112, 80) };
            // Docked at the top and 70 high, the label stays above the button placed at y 80.
            this.Controls.Add(new Label { Text = "您的账号在其他地方已登录。", Dock = DockStyle.Top, Height = 70, TextAlign = ContentAlignment.MiddleCenter });
            this.Controls.Add(ok);
            this.AcceptButton = ok;
        }
    }
}
