/*
 * Drives a three-step tool upload from a page: choose a program, zip chosen entries of its folder,
 * then upload the zip. The constructor exposes chooseFile, zipFile and uploadFile to JavaScript,
 * and the three pass state through fields, so their order matters. ChooseFile stores the chosen
 * path in _filePath, and ZipFile builds a temp archive from entries beside it and stores its path
 * in _zipPath. UploadFile then sends that archive and deletes it. The async handlers work on a
 * background task and post the page callback back onto the captured V8 context, while a timer
 * reports upload progress and uploadIng blocks closing.
 */
using BaseControl;
using BaseData;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace syridex.Forms
{
    public class ToolsUpload : FrmNoResize
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor is private, so windows are made only through ShowInstance.
        /// </summary>
        private ToolsUpload(string url, int width, int heigth) : base(url, width, heigth)
        {
            InitializeComponent();
            GlobalObject.AddFunction("chooseFile").Execute += new CfrV8HandlerExecuteEventHandler(ChooseFile);
            GlobalObject.AddFunction("zipFile").Execute += new CfrV8HandlerExecuteEventHandler(ZipFile);
            GlobalObject.AddFunction("uploadFile").Execute += new CfrV8HandlerExecuteEventHandler(UploadFile);
        }

        /// <summary>
        /// _zipPath is written by ZipFile, then read and deleted by UploadFile. _filePath is
        /// written by ChooseFile, and its folder is the base for every name ZipFile receives.
        /// </summary>
        private string _zipPath = "";
        private string _filePath = "";
        private async void ZipFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The second argument is an array of objects whose Name is a file or folder name
            // inside the chosen program's folder. The first function-valued argument, if any, is
            // the completion callback. The context is captured now because the callback must run
            // in it after the await.
            var listV8 = e.Arguments[1];
            var v8Context = CfrV8Context.GetCurrentContext();
            var callback = e.Arguments.FirstOrDefault((CfrV8Value p) => { return p.IsFunction; });
            string errorStr = "";
            var listZipInfo = new List<string>();
            // With no file chosen there is no folder: the page is told why and nothing is zipped.
            try
            {
                //文件信息列表
                var fileInfo = new DirectoryInfo(Path.GetDirectoryName(_filePath));
                for (int index = 0; index < listV8.ArrayLength; index++)
                {
                    var itemValue = listV8.GetValue(index);
                    // Each name is joined to the folder of _filePath, e.g. folder C:\Tools\App and
                    // name lib give C:\Tools\App\lib.
                    listZipInfo.Add(Path.Combine(Path.GetDirectoryName(_filePath), MdConvert.ToString(NanUIHelper.GetValue(itemValue.GetValue("Name")), "")));
                }
            }
            catch (Exception ex)
            {
                errorStr = ex.Message;
            }
            await Task.Factory.StartNew(() =>
             {
                 try
                 {
                     // An error from building the list skips both the size check and the zipping,
                     // so the callback reports that error.
                     if (errorStr != "") return;
                     long size = 0;
                     GetAllFileSzie(listZipInfo, ref size);
                     // size is counted in megabytes across all listed entries, walking into
                     // folders, so the limit is 600 MB in total.
                     if (size > 600)
                     {
                         errorStr = "压缩文件失败,文件大小不能超过600MB.";
                     }
                     else
                     {
                         // A fresh GUID in "N" form (32 hex digits, no dashes) gives each archive
                         // its own name in the temp directory. The path is kept in _zipPath for
                         // UploadFile.
                         _zipPath = DirManage.Instance.GetTempDir() + Guid.NewGuid().ToString("N") + ".zip";

                         if (!(new ZipHelper().ZipManyFilesDictorys(listZipInfo, _zipPath, "")))
                         {
                             errorStr = "压缩文件失败,请重试.";
                         }
                     }
                 }
                 catch (Exception ex)
                 {
                     // A partly written archive is removed on failure. A failed delete is ignored
                     // so the original message is the one reported.
                     try
                     {
                         if (System.IO.File.Exists(_zipPath))
                         {
                             System.IO.File.Delete(_zipPath);
                         }
                     }
                     catch (Exception)
                     {
                     }
                     errorStr = ex.Message;
                 }
             });
            // Without a function argument the zipping still happens but nothing is reported to the
            // page.
            if (callback != null)
            {
                using (var closure = callback.CreateRemoteCallContext())
                {
                    closure.Enter();
                    // The callback must run on the V8 thread, so it is wrapped in a CfrTask posted
                    // to the captured context's task runner. The callback context is entered
                    // around the post, and GC.KeepAlive keeps the task reachable until posting is
                    // done.
                    CfrTask task = new CfrTask();
                    task.Execute += (b, taskArgs) =>
                    {
                        v8Context.Enter();
                        // The page gets [1, "zip", archive size in MB] on success, or [0, message]
                        // when anything failed, with index 2 left unset.
                        CfrV8Value cfrList = CfrV8Value.CreateArray(3);
                        if (String.IsNullOrWhiteSpace(errorStr))
                        {
                            cfrList.SetValue(0, CfrV8Value.CreateInt(1));
                            cfrList.SetValue(1, CfrV8Value.CreateString("zip"));
                            cfrList.SetValue(2, CfrV8Value.CreateDouble(MdConvert.ToFormatLength(_zipPath, MdConvert.FileSize.MegaByte)));
                        }
                        else
                        {
                            cfrList.SetValue(0, CfrV8Value.CreateInt(0));
                            cfrList.SetValue(1, CfrV8Value.CreateString(errorStr));
                        }
                        callback.ExecuteFunction(null, cfrList);
                        v8Context.Exit();
                        // PulseAll wakes any thread waiting on the task's monitor once the
                        // callback has run.
                        lock (task)
                        {
                            Monitor.PulseAll(task);
                        }
                    };
                    lock (task)
                    {
                        v8Context.TaskRunner.PostTask(task);
                    }
                    closure.Exit();
                    GC.KeepAlive(task);
                }
            }
        }
        /// <summary>
        /// Adds the size of every path in list to size, in megabytes, recursing into folders; an
        /// empty list adds nothing. Each file is converted on its own and cast to long, which drops
        /// the fraction. So a 1.9 MB file counts as 1, and two 0.6 MB files add 0.
        /// </summary>
        private void GetAllFileSzie(List<string> list, ref long size)
        {
            if (list.Count > 0)
            {
                foreach (var f in list)
                {
                    if (!Directory.Exists(f))
                    {
                        size += (long)MdConvert.ToFormatLength(f, MdConvert.FileSize.MegaByte);
                    }
                    else
                    {
                        DirectoryInfo dir = new DirectoryInfo(f);
                        List<string> ts = new List<string>();
                        // Subfolders and files of the folder are gathered into one list and
                        // measured by the same method.
                        dir.GetDirectories().ToList().ForEach(i => ts.Add(i.FullName));
                        dir.GetFiles().ToList().ForEach(i => ts.Add(i.FullName));
                        GetAllFileSzie(ts, ref size);
                    }
                }
            }
        }
        private void ChooseFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filePath = "";
            // The dialog is shown through RequireUIThread. filePath is read after that call, and
            // the same value is kept in _filePath for ZipFile.
            this.RequireUIThread(() =>
            {
                filePath = SysDialog.SelectFile("选择文件", "可执行程序(*.exe)|*.exe");
                _filePath = filePath;
            });
            string shortcutImage = "";
            CfrV8Value cfrList = null;
            if (string.IsNullOrWhiteSpace(filePath) == false)
            {
                shortcutImage = MdConvert.ImageToBase64(ExtractExeIcon.ExtractIcon(filePath), true);
                DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(filePath));
                // The listing array is sized for every subfolder and file of the program's folder.
                // All are written in turn through the shared index: folders first with Type 0,
                // then files with Type 1, each with its Name.
                cfrList = CfrV8Value.CreateArray(dir.GetFiles().Length + dir.GetDirectories().Length);
                var dirs = dir.GetDirectories().ToList();
                int index = 0;
                dirs.ForEach((DirectoryInfo subDir) =>
                {
                    CfrV8Value dirItem = CfrV8Value.CreateObject(new CfrV8Accessor());
                    dirItem.SetValue("Type", CfrV8Value.CreateInt(0), CfxV8PropertyAttribute.ReadOnly);
                    dirItem.SetValue("Name", CfrV8Value.CreateString(subDir.Name), CfxV8PropertyAttribute.ReadOnly);
                    cfrList.SetValue(index, dirItem);
                    index++;
                });
                dir.GetFiles().ToList().ForEach((FileInfo file) =>
                {
                    CfrV8Value fileItem = CfrV8Value.CreateObject(new CfrV8Accessor());
                    fileItem.SetValue("Type", CfrV8Value.CreateInt(1), CfxV8PropertyAttribute.ReadOnly);
                    fileItem.SetValue("Name", CfrV8Value.CreateString(file.Name), CfxV8PropertyAttribute.ReadOnly);
                    cfrList.SetValue(index, fileItem);
                    index++;
                });
            }
            // The page gets file name, Base64 icon, folder listing and folder path. When no file
            // was chosen the names are empty and the listing is null.
            CfrV8Value cfr = CfrV8Value.CreateArray(3);
            cfr.SetValue(0, CfrV8Value.CreateString(filePath == "" ? "" : Path.GetFileName(filePath)));
            cfr.SetValue(1, CfrV8Value.CreateString(shortcutImage));
            cfr.SetValue(2, cfrList);
            cfr.SetValue(3, CfrV8Value.CreateString(filePath == "" ? "" : Path.GetDirectoryName(filePath)));
            e.SetReturnValue(cfr);
        }

        /// <summary>
        /// Percentage written by the upload progress handler on the background thread and read by
        /// the timer tick.
        /// </summary>
        double uploadProgress;
        private async void UploadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // uploadIng is set before any work, so OnClosing refuses to close from here on. A new
            // timer is made on each call; once started, it pushes the current percentage to
            // onToolsUploadProgress with state 0 every 300 ms.
            uploadIng = true;
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += (s, ee) => { ExecuteJavascript("onToolsUploadProgress(0," + uploadProgress + ",'')"); };
            string uploadResult = "";
            // The second argument is the tool id sent with the upload; a missing value becomes an
            // empty string.
            string softId = MdConvert.ToString(NanUIHelper.GetValue(e.Arguments[1]), "");
            var v8Context = CfrV8Context.GetCurrentContext();
            var callback = e.Arguments.FirstOrDefault((CfrV8Value p) => { return p.IsFunction; });
            await Task.Factory.StartNew(() =>
            {
                // Runs the blocking upload overload off the calling thread. Its result is empty on
                // success and an error message otherwise.
                uploadResult = UploadFile(_zipPath, softId);
            });
            if (callback != null)
            {
                using (var closure = callback.CreateRemoteCallContext())
                {
                    closure.Enter();
                    // Same posting pattern as ZipFile: the callback receives the upload result
                    // string on the captured V8 context.
                    CfrTask task = new CfrTask();
                    task.Execute += (b, taskArgs) =>
                    {
                        v8Context.Enter();
                        CfrV8Value cfrList = CfrV8Value.CreateString(uploadResult);
                        callback.ExecuteFunction(null, cfrList);
                        v8Context.Exit();
                        lock (task)
                        {
                            Monitor.PulseAll(task);
                        }
                    };
                    lock (task)
                    {
                        v8Context.TaskRunner.PostTask(task);
                    }
                    closure.Exit();
                    GC.KeepAlive(task);
                }
            }
        }
        private System.Windows.Forms.Timer timer;
        private bool uploadIng;
        /// <summary>
        /// Uploads the archive at src with a client given a 30-minute timeout (30 * 60 * 1000 ms)
        /// and reduces the JSON reply to a message. The message is empty when State is "1" and Data
        /// is "true"; otherwise it is the server's ErrorMessage or a generic failure text.
        /// </summary>
        private string UploadFile(string src, string softId)
        {
            string result = "";
            try
            {
                // The timer was created on the UI thread, so it is started there.
                this.RequireUIThread(() => { timer.Start(); });
                uploadIng = true;
                var http = BaseData.WebAPI.GetClient(30 * 60 * 1000, true);
                http.UploadProgressChanged += (object s, BaseData.HttpProc.UploadEventArgs e) =>
                {
                    // Once every byte is sent, progress holds at 99, so 100 is shown only by the
                    // final call in the finally block. Otherwise sendProgress is scaled by 100,
                    // e.g. 0.42 shows as 42.
                    if (e.totalBytes == e.bytesSent)
                        uploadProgress = 99;
                    else
                        uploadProgress = e.sendProgress * 100;
                };
                result = http.UploadFile("http://api50.example/api/v1/Tools/ToolUpload_File?softId=" + softId, "file1=" + src);
                JsonObj resultObj = JsonObj.Parse(result);
                if (resultObj.Get("State") == "1")
                {
                    if (resultObj.Get("Data").ToLower() == "true")
                        result = "";
                    else
                        result = "上传文件失败，请重试";
                }
                else
                {
                    result = resultObj.Get("ErrorMessage");
                    if (string.IsNullOrWhiteSpace(result)) result = "上传文件失败，请重试";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            finally
            {
                // Cleanup runs on success and failure alike. The busy flag is cleared so the form
                // can close again, and the archive is deleted, ignoring delete errors.
                uploadIng = false;
                try
                {
                    if (System.IO.File.Exists(_zipPath))
                    {
                        System.IO.File.Delete(_zipPath);
                    }
                }
                catch (Exception)
                {
                }
                // Stops and disposes the timer, then sends state 1 with 100 and the result. The
                // result is JavaScript-string-encoded so quotes or newlines in a message cannot
                // break the script.
                this.RequireUIThread(() => { timer.Enabled = false; timer.Dispose(); ExecuteJavascript("onToolsUploadProgress(1,100,'" + HttpUtility.JavaScriptStringEncode(result) + "')"); });
            }
            return result;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // While an upload runs, closing is cancelled and a notice is shown instead.
            if (uploadIng)
            {
                ShowInfo("工具正在上传中，请稍后操作", BaseControl.BaseNanUI.InfoState.Success);
                e.Cancel = true;
            }
        }

        public static ToolsUpload frm;
        /// <summary>
        /// Only one window exists at a time. The static frm is cleared on close; while it exists,
        /// later calls only activate it and ignore their arguments.
        /// </summary>
        public static void ShowInstance(string url, int width, int heigth, bool canclose)
        {
            if (frm == null)
            {
                frm = new ToolsUpload(url, width, heigth);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolsUpload));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 398);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ToolsUpload";
            this.Text = "ToolsUpload";
            this.ResumeLayout(false);
        }
    }
}
