/*
 * Lets a page pick a program or shortcut and get back what it needs to add it as a tool. The
 * constructor registers chooseExe as a JavaScript function on the page. chooseExe opens a file
 * dialog, resolves .lnk shortcuts to their target and returns status, path, icon and name as one
 * array. ShowInstance keeps a single window through the static frm field.
 */
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using NetDimension.NanUI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace syridex.Forms
{
    public class ToolAdd : FrmNoResize
    {
        private System.ComponentModel.IContainer components = null;

        public ToolAdd(string url, int width, int height) : base(url, width, height)
        {
            InitializeComponent();
            GlobalObject.AddFunction("chooseExe").Execute += new CfrV8HandlerExecuteEventHandler(chooseExe);
        }

        private void chooseExe(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string fileName = SysDialog.SelectFile("选择文件", "可执行程序或快捷方式(*.exe;*.lnk)|*.exe;*.lnk");
            CfrV8Value cfr = CfrV8Value.CreateArray(4);
            if (string.IsNullOrWhiteSpace(fileName) == false && File.Exists(fileName))
            {
                string exeFile = fileName;
                string exeName = "";
                // ToLower makes the extension check case-insensitive, so a .LNK file also takes
                // the shortcut branch.
                if (Path.GetExtension(fileName).ToLower().EndsWith("lnk"))
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(fileName);
                    // For a shortcut the returned path joins target and arguments with '|'. For
                    // example, target C:\App\app.exe with arguments -x gives "C:\App\app.exe|-x".
                    // exeFile keeps the bare target so the icon is taken from the program itself.
                    fileName = link.TargetPath + "|" + link.Arguments;
                    exeFile = link.TargetPath;
                    exeName = Path.GetFileNameWithoutExtension(link.FullName);
                    string exeIcon = link.IconLocation;
                }
                else
                    exeName = Path.GetFileNameWithoutExtension(fileName);
                // Index 0 of the returned array is the status: 1 ok, 2 when icon extraction or
                // conversion threw, 0 when nothing usable was chosen. On success the path, the
                // Base64 icon and the display name follow; on error the message fills indexes 1
                // and 2.
                try
                {
                    var shortcutImage = MdConvert.ImageToBase64(ExtractExeIcon.ExtractIcon(exeFile), true);
                    cfr.SetValue(0, CfrV8Value.CreateInt(1));
                    cfr.SetValue(1, CfrV8Value.CreateString(fileName));
                    cfr.SetValue(2, CfrV8Value.CreateString(shortcutImage));
                    cfr.SetValue(3, CfrV8Value.CreateString(exeName));
                }
                catch (Exception ex)
                {
                    cfr.SetValue(0, CfrV8Value.CreateInt(2));
                    cfr.SetValue(1, CfrV8Value.CreateString(ex.Message));
                    cfr.SetValue(2, CfrV8Value.CreateString(ex.Message));
                }
            }
            else
            {
                cfr.SetValue(0, CfrV8Value.CreateInt(0));
                cfr.SetValue(1, CfrV8Value.CreateString(""));
                cfr.SetValue(2, CfrV8Value.CreateString(""));
            }
            e.SetReturnValue(cfr);
        }

        public static ToolAdd frm;
        public static void ShowInstance(string url, int width, int heigth,bool canclose)
        {
            if (frm == null)
            {
                frm = new ToolAdd(url, width, heigth);
                // Clearing frm on close makes the next ShowInstance build a fresh window. While
                // one exists, the url, size and canclose of later calls are ignored and the window
                // is only activated.
                frm.FormClosed += (s, e) => { frm = null; };
                frm.IsCanClose = canclose;
            }
            SingleForm.ShowActive(frm);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolAdd));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 398);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ToolAdd";
            this.Text = "ToolAdd";
            this.ResumeLayout(false);
        }
    }
}
