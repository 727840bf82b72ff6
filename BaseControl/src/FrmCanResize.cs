using BaseData;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BaseControl
{
    public class FrmCanResize : BaseNanUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 构造方法

        /// <summary>
        /// Width and height are set after InitializeComponent so they replace the designer's
        /// ClientSize. The base shows the splash image.
        /// </summary>
        public FrmCanResize(string url, int width, int heigth) : base(url, true)
        {
            this.InitializeComponent();
            this.Width = width;
            this.Height = heigth;
            this.Chromium.DisplayHandler.OnTitleChange += DisplayHandler_OnTitleChange;
        }

        /// <summary>
        /// This constructor skips InitializeComponent and the title handler, so the window text
        /// does not follow the page.
        /// </summary>
        public FrmCanResize()
        {
        }

        /// <summary>
        /// 窗体title和标签相同
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisplayHandler_OnTitleChange(object sender, Chromium.Event.CfxOnTitleChangeEventArgs e)
        {
            // A disposed form must not be invoked.
            if (!this.IsDisposed)
            {
                // Invoke runs the update on the form's own thread, whatever thread raised the
                // title event.
                this.Invoke(new Action(() =>
                {
                    this.Text = e.Title;
                }));
            }
        }

        #endregion 构造方法

        #region UI初始化

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCanResize));
            this.SuspendLayout();
            // 
            // FrmCanResize
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmCanResize";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "i5";
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        #endregion UI初始化
    }
}
