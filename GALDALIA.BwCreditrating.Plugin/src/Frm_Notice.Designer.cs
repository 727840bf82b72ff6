using System;

namespace GALDALIA.BwCreditrating.Plugin
{
    partial class Frm_Notice : System.Windows.Forms.Form
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_Notice));
            this.tbox_Msg = new System.Windows.Forms.TextBox();
            this.pnl_ok = new System.Windows.Forms.Panel();
            this.lbl_ok = new System.Windows.Forms.Label();
            this.pnl_cancle = new System.Windows.Forms.Panel();
            this.lbl_cancle = new System.Windows.Forms.Label();
            this.pnl_top = new System.Windows.Forms.Panel();
            this.pic_shut = new System.Windows.Forms.PictureBox();
            this.lbl_top = new System.Windows.Forms.Label();
            this.pnl_ok.SuspendLayout();
            this.pnl_cancle.SuspendLayout();
            this.pnl_top.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_shut)).BeginInit();
            this.SuspendLayout();
            // 
            // tbox_Msg
            // 
            this.tbox_Msg.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tbox_Msg.Location = new System.Drawing.Point(25, 52);
            this.tbox_Msg.Multiline = true;
            this.tbox_Msg.Name = "tbox_Msg";
            this.tbox_Msg.Size = new System.Drawing.Size(458, 99);
            this.tbox_Msg.TabIndex = 0;
            // 
            // pnl_ok
            // 
            this.pnl_ok.BackColor = System.Drawing.Color.CornflowerBlue;
            this.pnl_ok.Controls.Add(this.lbl_ok);
            this.pnl_ok.Location = new System.Drawing.Point(265, 163);
            this.pnl_ok.Name = "pnl_ok";
            this.pnl_ok.Size = new System.Drawing.Size(94, 40);
            this.pnl_ok.TabIndex = 1;
            // 
            // lbl_ok
            // 
            this.lbl_ok.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_ok.ForeColor = System.Drawing.Color.White;
            this.lbl_ok.Location = new System.Drawing.Point(0, 0);
            this.lbl_ok.Name = "lbl_ok";
            this.lbl_ok.Size = new System.Drawing.Size(94, 39);
            this.lbl_ok.TabIndex = 0;
            this.lbl_ok.Text = "确定";
            this.lbl_ok.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbl_ok.Click += new System.EventHandler(this.lbl_ok_Click);
            // 
            // pnl_cancle
            // 
            this.pnl_cancle.BackColor = System.Drawing.Color.CornflowerBlue;
            this.pnl_cancle.Controls.Add(this.lbl_cancle);
            this.pnl_cancle.Location = new System.Drawing.Point(376, 162);
            this.pnl_cancle.Name = "pnl_cancle";
            this.pnl_cancle.Size = new System.Drawing.Size(94, 40);
            this.pnl_cancle.TabIndex = 2;
            // 
            // lbl_cancle
            // 
            this.lbl_cancle.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_cancle.ForeColor = System.Drawing.Color.White;
            this.lbl_cancle.Location = new System.Drawing.Point(0, 0);
            this.lbl_cancle.Name = "lbl_cancle";
            this.lbl_cancle.Size = new System.Drawing.Size(94, 39);
            this.lbl_cancle.TabIndex = 0;
            this.lbl_cancle.Text = "关闭";
            this.lbl_cancle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbl_cancle.Click += new System.EventHandler(this.lbl_cancle_Click);
            // 
            // pnl_top
            // 
            this.pnl_top.BackColor = System.Drawing.Color.CornflowerBlue;
            this.pnl_top.Controls.Add(this.pic_shut);
            this.pnl_top.Controls.Add(this.lbl_top);
            this.pnl_top.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_top.Location = new System.Drawing.Point(0, 0);
            this.pnl_top.Name = "pnl_top";
            this.pnl_top.Size = new System.Drawing.Size(498, 46);
            this.pnl_top.TabIndex = 3;
            // 
            // pic_shut
            // 
            this.pic_shut.Image = global::GALDALIA.BwCreditrating.Plugin.Properties.Resources.关闭_icon2;
            this.pic_shut.Location = new System.Drawing.Point(464, 9);
            this.pic_shut.Name = "pic_shut";
            this.pic_shut.Size = new System.Drawing.Size(28, 24);
            this.pic_shut.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pic_shut.TabIndex = 1;
            this.pic_shut.TabStop = false;
            this.pic_shut.Click += new System.EventHandler(this.pic_shut_Click);
            // 
            // lbl_top
            // 
            this.lbl_top.AutoSize = true;
            this.lbl_top.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_top.ForeColor = System.Drawing.Color.White;
            this.lbl_top.Location = new System.Drawing.Point(21, 9);
            this.lbl_top.Name = "lbl_top";
            this.lbl_top.Size = new System.Drawing.Size(222, 28);
            this.lbl_top.TabIndex = 0;
            this.lbl_top.Text = "进项身份认证失败原因";
            // 
            // Frm_Notice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(498, 210);
            this.Controls.Add(this.pnl_top);
            this.Controls.Add(this.pnl_cancle);
            this.Controls.Add(this.pnl_ok);
            this.Controls.Add(this.tbox_Msg);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Frm_Notice";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "网商银行提示";
            this.Load += new System.EventHandler(this.Frm_Notice_Load);
            this.pnl_ok.ResumeLayout(false);
            this.pnl_cancle.ResumeLayout(false);
            this.pnl_top.ResumeLayout(false);
            this.pnl_top.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_shut)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbox_Msg;
        private System.Windows.Forms.Panel pnl_ok;
        private System.Windows.Forms.Label lbl_ok;
        private System.Windows.Forms.Panel pnl_cancle;
        private System.Windows.Forms.Label lbl_cancle;
        private System.Windows.Forms.Panel pnl_top;
        private System.Windows.Forms.Label lbl_top;
        private System.Windows.Forms.PictureBox pic_shut;
    }
}
