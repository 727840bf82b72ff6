/*
 * Runs one HTTP download synchronously on the calling thread. The download is registered in a
 * static dictionary by GUID so another thread can cancel it. The page is notified through the
 * model's callback every 500 ms and once more at the end. The constructor does all the work: it
 * sets up the timer and client, registers the client and calls Start. When the transfer returns,
 * the download counts as successful only if it is still registered, because cancelling removes the
 * entry.
 */
using BaseData;
using BaseData.HttpProc;
using Newtonsoft.Json;
using NetDimension.NanUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace syridex.UIHandler
{
    public class FileDownLoad
    {
        System.Timers.Timer timerSpeed;
        /// <summary>
        /// Holds the active clients. A download counts as active while its entry is present, and
        /// Start treats a missing entry as a cancel.
        /// </summary>
        public static ConcurrentDictionary<string, WebClient> dicClient = new ConcurrentDictionary<string, WebClient>();

        public static void Down(FileDownLoadModel model, Formium formium)
        {
            new FileDownLoad(model, formium);
        }

        /// <summary>
        /// TryRemove lets only one caller get a given client, so Cancel runs at most once per key.
        /// After a cancel, the later call from Start's finally does nothing.
        /// </summary>
        public static void Cancle(string key)
        {
            if (dicClient.TryRemove(key, out var client))
            {
                client.Cancel();
            }
        }

        public FileDownLoadModel FileDownModel { get; }
        public WebClient DownClient { get; }
        public Formium HostForm { get; }

        public FileDownLoad(FileDownLoadModel model, Formium formium)
        {
            this.FileDownModel = model;
            this.HostForm = formium;
            // System.Timers.Timer raises Elapsed on thread-pool threads, so NoticeWeb runs there
            // while the download blocks this thread.
            timerSpeed = new System.Timers.Timer();
            timerSpeed.Interval = 500;
            timerSpeed.Elapsed += CaculateSpeed;
            DownClient = new WebClient(true);
            // The indexer replaces any client already registered under the same GUID.
            dicClient[model.GUID] = DownClient;
            Start();
        }

        void CaculateSpeed(object sender, ElapsedEventArgs e)
        {
            NoticeWeb();
        }

        void Start()
        {
            try
            {
                timerSpeed.Start();
                // The path is rebuilt from its directory, the name returned by
                // AppUtility.NewFileName and the original extension. This happens before
                // downloading, so the file and the record share the final path.
                FileDownModel.LocalPath = Path.Combine(Path.GetDirectoryName(FileDownModel.LocalPath), AppUtility.NewFileName(FileDownModel.LocalPath) + Path.GetExtension(FileDownModel.LocalPath));
                DownClient.DownloadProgressChanged += DownClient_DownloadProgressChanged;
                // This call blocks until the transfer finishes, is cancelled or throws.
                DownClient.DownloadFile(FileDownModel.ServerPath, FileDownModel.LocalPath);
                // A cancel removes the entry before this point is reached. A missing entry
                // therefore means the partial file must be deleted and no record added.
                if (dicClient.ContainsKey(FileDownModel.GUID))
                {
                    FileDownModel.Progress = 100;
                    //添加下载记录
                    FileRecord.AddRecord(new FileRecordModel() { FileGuid = FileDownModel.Key, FilePath = FileDownModel.LocalPath });
                }
                else
                {
                    try
                    {
                        File.Delete(FileDownModel.LocalPath);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e)
            {
                // On failure the message goes back to the page in DownDesc, and neither Progress
                // nor the record is set.
                FileDownModel.DownDesc = e.Message;
            }
            finally
            {
                timerSpeed.Stop();
                timerSpeed.Dispose();
                // The finally block always ends with IsComplete true and one last notification,
                // whether the download succeeded, was cancelled or failed.
                FileDownModel.IsComplete = true;
                NoticeWeb();
                Cancle(FileDownModel.GUID);
            }
        }

        void DownClient_DownloadProgressChanged(object sender, DownloadEventArgs e)
        {
            // The cast truncates, so a ReceiveProgress of 0.375 gives 37.
            FileDownModel.Progress = (int)(e.ReceiveProgress * 100);
            FileDownModel.ReceiveSize = e.bytesReceived;
            FileDownModel.TotalSize = e.totalBytes;
            FileDownModel.Speed = (long)e.receiveSpeed;
        }

        void NoticeWeb()
        {
            // Builds a script of the form callback({...model json...}) and runs it in the host
            // page.
            HostForm.ExecuteJavascript(FileDownModel.CallBack + "(" + JsonConvert.SerializeObject(FileDownModel) + ")");
        }
    }
}
