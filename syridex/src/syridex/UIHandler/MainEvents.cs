/*
 * Adds C# functions to the page's global JavaScript object. These let the page pick and validate
 * files, start and cancel cloud uploads and downloads, and choose a save path. The transfer
 * handlers build a model, start the transfer on a thread-pool task and return the model as JSON at
 * once. Progress comes back later through the named JavaScript callbacks.
 */
using BaseData;
using BaseUI;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace syridex.UIHandler
{
    internal class MainEvents
    {
        public Main _HostForm { get;}

        public JSObject GlobalJsObject
        {
            // This is null when _HostForm is null, and SubscribeEvents would then throw on its
            // first call.
            get { return _HostForm?.GlobalObject; }
        }

        public MainEvents(Main main)
        {
            _HostForm = main;
            SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            // The string is the name the page calls, so renaming it breaks existing page script.
            GlobalJsObject.AddFunction("GetCloudFilePath").Execute += GetCloudFilePath;
            GlobalJsObject.AddFunction("UploadCloudFile").Execute += UploadCloudFile;
            GlobalJsObject.AddFunction("CancleUpload").Execute += CancleUpload;

            GlobalJsObject.AddFunction("DownLoadFile").Execute += DownLoadFile;
            GlobalJsObject.AddFunction("CancleDown").Execute += CancleDown;

            GlobalJsObject.AddFunction("SaveFile").Execute += SaveFile;
            GlobalJsObject.AddFunction("DownloadShareFile").Execute += DownloadShareFile;

            GlobalJsObject.AddFunction("GetCloudDragFile").Execute += GetDragFile;
            GlobalJsObject.AddFunction("GetChatDragFile").Execute += GetChatDragFile;
        }

        private void GetChatDragFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Both drag functions return the same validation of the host form's current drag
            // files.
            e.SetReturnValue(JsonConvert.SerializeObject(ValidateFiles(_HostForm.GetDragFiles().ToArray())));
        }


        private void GetDragFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            e.SetReturnValue(JsonConvert.SerializeObject(ValidateFiles(_HostForm.GetDragFiles().ToArray())));
        }

        private void DownloadShareFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string guid = e.Arguments[0].StringValue;//唯一标记，以后取消用
            // If the GUID is already downloading, no second transfer starts. The existing client
            // is returned as JSON instead of the model.
            if (FileDownLoad.dicClient.ContainsKey(guid))
            {
                e.SetReturnValue(Chromium.Remote.CfrV8Value.CreateString(JsonConvert.SerializeObject(FileDownLoad.dicClient[guid])));
                return;
            }
            string serverPath = e.Arguments[1].StringValue;//服务端路径
            string fileName = e.Arguments[2].StringValue;//文件名称
            string userdata = e.Arguments[3].StringValue;// 用户自定义值
            string receiveDir = DirManage.Instance.ReceiveFileDir(GlobalUser.logUserModel.Mdt);
            // Path.GetFileName removes any directory part of the page-supplied name, so
            // "sub\\a.txt" becomes "a.txt" inside receiveDir.
            string localPath = Path.Combine(receiveDir, Path.GetFileName(fileName));
            // A name such as ".." resolves outside receiveDir, so its parent no longer equals
            // receiveDir and null goes back to the page.
            if (!IsDirectChild(receiveDir, localPath))
            {
                e.SetReturnValue(Chromium.Remote.CfrV8Value.CreateNull());
                return;
            }
            // Key keeps the raw server path for the file record, and ServerPath carries the
            // URL-encoded form as a query value.
            var downModel = new FileDownLoadModel
            {
                GUID = guid,
                CallBack = "onShareDownProgress",
                Key = serverPath,
                LocalPath = localPath,
                ServerPath = "http://files.example/api/v1/DriveAttach/DownLoadFile?filePath=" + System.Web.HttpUtility.UrlEncode(serverPath),
                IsAddRecord = true,
                UserData = userdata,
            };
            // Down blocks until the transfer ends, so it runs on a pool thread and this JavaScript
            // call returns straight away.
            Task.Factory.StartNew(() =>
            {
                FileDownLoad.Down(downModel, _HostForm);
            });
            e.SetReturnValue(Chromium.Remote.CfrV8Value.CreateString(JsonConvert.SerializeObject(downModel)));
        }

        /// <summary>
        /// Compares the parent of the full path with the full base, ignoring trailing separators
        /// and letter case. With base "C:\\Recv\\", "C:\\Recv\\a.txt" passes, but
        /// "C:\\Recv\\sub\\a.txt" fails.
        /// </summary>
        private static bool IsDirectChild(string baseDir, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(separators);
            string parent = Path.GetDirectoryName(Path.GetFullPath(path));
            return parent != null && string.Equals(parent.TrimEnd(separators), fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void SaveFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string savePath = e.Arguments[0].StringValue;//保存文件名
            // The page's value is the default file name, and the filter shows all files.
            savePath = SysDialog.SelectSaveFile(savePath, "所有文件(*.*)|*.*");
            e.SetReturnValue(savePath);
        }

        private void CancleDown(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string guid = e.Arguments[0].StringValue;//唯一标记
            // This removes the client. The download thread then sees the missing entry and deletes
            // the partial file.
            FileDownLoad.Cancle(guid);
        }

        private void DownLoadFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string key = e.Arguments[0].StringValue;//关键字
            string localPath = e.Arguments[1].StringValue;//本地主机绝对路径(包括文件名)
            // Each call gets a fresh GUID, which the page receives in the returned JSON and needs
            // for CancleDown.
            var downModel = new FileDownLoadModel
            {
                GUID = Guid.NewGuid().ToString("N"),
                CallBack = "onFileDownProgress",
                Key = key,
                LocalPath = localPath,
                ServerPath = "http://files.example/api/v1/DriveAttach/DownLoadFile?filePath=" + System.Web.HttpUtility.UrlEncode(key),
                IsAddRecord = true
            };
            Task.Factory.StartNew(() =>
            {
                FileDownLoad.Down(downModel, _HostForm);
            });
            e.SetReturnValue(Chromium.Remote.CfrV8Value.CreateString(JsonConvert.SerializeObject(downModel)));
        }

        private void CancleUpload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            var guid = e.Arguments[0].StringValue;
            FileUploadHandler.CancleUpload(guid);
        }

        //上传云盘文件
        private void UploadCloudFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string filePath = e.Arguments[0].StringValue;//文件路径
            int dirId = e.Arguments[1].IntValue;//文件存放的云盘id
            // The upload URL always uses fileType 1.
            int fileType = 1;
            var fileModel = new FileUploadModel()
            {
                ReceiveId = "",
                TransGuid = Guid.NewGuid().ToString("N"),
                FilePath = filePath,
                FileName = Path.GetFileName(filePath),
                FileSize = AppUtility.GetFileSize(filePath),
                ServerUrl = string.Format("http://files.example/api/v1/DriveAttach/UploadDriveAttach?dirId={0}&fileType={1}", dirId, fileType),
                CallBack = "onCloudFileProgress"
            };
            Task.Factory.StartNew(() =>
            {
                FileUploadHandler.UploadFile(fileModel);
            });
            // The page gets the model, including its TransGuid, which CancleUpload needs.
            e.SetReturnValue(Chromium.Remote.CfrV8Value.CreateString(AppUtility.ObjectToJSON(fileModel)));
        }


        //用户选择文件，获取路径
        private void GetCloudFilePath(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog filedialog = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = true,
            };
            var files = new List<object>();
            // If the dialog is cancelled, the page receives an empty JSON array.
            if (filedialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                files = ValidateFiles(filedialog.FileNames);
            }
            e.SetReturnValue(JsonConvert.SerializeObject(files));
        }

        /// <summary>
        /// Returns one entry per input file, in input order, and never drops a file. State is 1
        /// with an empty ErrorMessage by default. It becomes 0 with a message when the file is over
        /// 50 MB or when the size check throws, for example because the file is missing.
        /// </summary>
        private List<object> ValidateFiles(string[] files)
        {
            var result = new List<object>();
            for (int i = 0; i < files.Length; i++)
            {
                dynamic fileModel = new System.Dynamic.ExpandoObject();
                string fileFullPath = files[i];
                fileModel.State = 1;
                fileModel.FilePath = fileFullPath;
                fileModel.FileName = Path.GetFileName(fileFullPath);
                fileModel.ErrorMessage = "";
                try
                {
                    if(fileFullPath.IsTooLarge(50, MdConvert.FileSize.MB))
                    {
                        fileModel.State = 0;
                        fileModel.ErrorMessage = "文件大小不能超过50MB";
                    }
                }
                catch (Exception ex)
                {
                    fileModel.State = 0;
                    fileModel.ErrorMessage = ex.Message;
                }
                result.Add(fileModel);
            }
            return result;
        }
    }
}
