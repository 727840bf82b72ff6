/*
 * Shows a borderless popup holding the text in Msg, placed at the bottom-right of the primary
 * screen. Set Msg before showing, since Load copies it. OK restores and shows mainForm (when set)
 * before closing; the other two buttons only close.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GALDALIA.BwCreditrating.Plugin
{
    public partial class Frm_Notice : Form
    {
        public Form mainForm;
        public string Msg = string.Empty;
        public Frm_Notice() {
            InitializeComponent();
        }
        private void lbl_cancle_Click(object sender, EventArgs e) {
            this.Close();
        }
        private void lbl_ok_Click(object sender, EventArgs e) {
            if (mainForm != null) {
                mainForm.WindowState = FormWindowState.Normal;
                mainForm.Show();
            }
            this.Close();
        }
        private void Frm_Notice_Load(object sender, EventArgs e) {
            this.tbox_Msg.Text = Msg;
            // Example: a 1920x1040 working area and a 498x210 form give (1422, 830).
            this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width, Screen.PrimaryScreen.WorkingArea.Height - this.Height);
            this.TopMost = true;
            // Puts the caret at the start with nothing selected.
            this.tbox_Msg.Select(0, 0);
        }
        private void pic_shut_Click(object sender, EventArgs e) {
            this.Close();
        }
    }
}
