using BaseData;
using BaseData.HttpProc;
using NetDimension.NanUI;
using System;
using System.Collections.Generic;
using System.Web;

namespace syridex
{
    /// <summary>
    /// 文件上传：进度与结果经模型指定的页面函数 CallBack(文件标识, 进度, 状态, 回复) 报给主窗体，
    /// 状态 0 上传中，1 完成（回复为服务器的回复），2 失败或取消（回复为原因）
    /// </summary>
    public static class FileUploadHandler
    {
        /// <summary>
        /// 聊天文件的上传地址
        /// </summary>
        public static string ChatFile = "http://files.chat-service.example/api/v1/File/UploadFile";

        private static readonly Dictionary<string, WebClient> clients = new Dictionary<string, WebClient>();

        public static void UploadFile(FileUploadModel model)
        {
            var client = WebAPI.GetClient(30 * 60 * 1000, true);
            lock (clients)
            {
                clients[model.TransGuid] = client;
            }
            int progress = 0;
            client.UploadProgressChanged += (s, e) =>
            {
                if ((int)(e.sendProgress * 100) != progress)
                {
                    progress = (int)(e.sendProgress * 100);
                    Notify(model, progress, 0, "");
                }
            };
            try
            {
                Notify(model, 100, 1, client.UploadFile(model.ServerUrl, "file1=" + model.FilePath));
            }
            catch (Exception ex)
            {
                Notify(model, progress, 2, ex.Message);
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(model.TransGuid);
                }
            }
        }

        public static void CancleUpload(string transGuid)
        {
            WebClient client;
            lock (clients)
            {
                clients.TryGetValue(transGuid, out client);
            }
            client?.Cancel();
        }

        private static void Notify(FileUploadModel model, int progress, int state, string reply)
        {
            (SingleForm.MainFrom as Formium)?.ExecuteJavascript($"{model.CallBack}('{model.TransGuid}',{progress},{state},'{HttpUtility.JavaScriptStringEncode(reply)}')");
        }
    }

    public class FileUploadModel
    {
        public string ReceiveId { get; set; }
        public string TransGuid { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public string ServerUrl { get; set; }
        public string CallBack { get; set; }
    }
}
