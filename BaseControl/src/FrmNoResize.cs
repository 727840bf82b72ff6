/*
 * Builds a browser form on BaseForm that loads a URL at a given width and height. Whenever the
 * page title changes, the form caption is set to match. Activation messages that arrive while the
 * form already has focus are swallowed. The parameterless constructor skips InitializeComponent
 * and the title hookup.
 */
using BaseData;
using NetDimension.Windows.Imports;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BaseControl
{
    public class FrmNoResize : BaseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 构造方法

        public FrmNoResize(string url, int width, int heigth) : base(url)
        {
            this.InitializeComponent();
            this.Width = width;
            this.Height = heigth;
            this.Chromium.DisplayHandler.OnTitleChange += DisplayHandler_OnTitleChange;
        }

        public FrmNoResize()
        {
        }

        /// <summary>
        /// 窗体title和标签相同
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisplayHandler_OnTitleChange(object sender, Chromium.Event.CfxOnTitleChangeEventArgs e)
        {
            // Invoke on a disposed form throws, so late title events after closing are ignored.
            // Invoke runs the caption update on the UI thread that owns the form.
            if (!this.IsDisposed)
            {
                this.Invoke(new Action(() =>
                {
                    this.Text = e.Title;
                }));
            }
        }

        /// <summary>
        /// Only ACTIVATE is filtered. When the form is focused, that message is dropped and never
        /// reaches base handling. Every other message, and ACTIVATE while unfocused, goes to the
        /// default handler.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            var msg = (WindowsMessages)m.Msg;
            if (msg == WindowsMessages.ACTIVATE)
            {
                if (!Focused)
                {
                    base.WndProc(ref m);
                }
                else
                {
                    return;
                }
            }
            else
            {
                base.WndProc(ref m);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmNoResize));
            this.SuspendLayout();
            // 
            // FrmNoResize
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 398);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmNoResize";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        #endregion UI初始化
    }
}
