/*
 * Downloads queued chat files one at a time on a single background task, fetching each by its Guid
 * from a fixed URL. ProcessChanged reports Waiting when a file is queued, each change of whole
 * percent while it downloads, and a final Success, Fail or Cancel. AddDownload starts Run only
 * when no task is running. Run drains the queue from the front and clears running under the same
 * lock when the queue is empty, so a later AddDownload starts a fresh task. The queue list is the
 * lock for current, client, cancelled and running. Events are raised on the caller's thread or the
 * worker thread, not the UI thread.
 */
using BaseData.HttpProc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;

namespace BaseUI
{
    /// <summary>
    /// 聊天文件下载队列：一个一个地下载，进度与结果经 ProcessChanged 报出
    /// </summary>
    public static class FileDownloadQueue
    {
        private const string DownloadUrl = "http://files.chat-service.example/api/v1/File/DownLoadFile?filePath=";
        private static readonly List<MsgFileDownModel> queue = new List<MsgFileDownModel>();
        /// <summary>
        /// The item now downloading, set and cleared only by Run; AddDownload and RemoveDownload
        /// read it to find the in-flight file.
        /// </summary>
        private static MsgFileDownModel current;
        /// <summary>
        /// The client of the current download, kept so RemoveDownload can cancel it.
        /// </summary>
        private static WebClient client;
        /// <summary>
        /// Set by RemoveDownload so that Run reports Cancel instead of Success when DownloadFile
        /// returns; Run resets it for each file.
        /// </summary>
        private static bool cancelled;
        /// <summary>
        /// True from the moment a Run task is started until that task finds the queue empty.
        /// </summary>
        private static bool running;

        public static event EventHandler<DownProgressEventArgs> ProcessChanged;

        public enum DownloadStatus
        {
            Waiting,
            Downloading,
            Success,
            Fail,
            Cancel
        }

        public class MsgFileDownModel
        {
            public MsgFileDownModel(string guid, string fileFullName, string transId, bool isSaveAs)
            {
                Guid = guid;
                FileFullName = fileFullName;
                TransId = transId;
                IsSaveAs = isSaveAs;
            }

            public string Guid { get; }
            public string FileFullName { get; }
            public string TransId { get; }
            public bool IsSaveAs { get; }
        }

        public class DownProgressEventArgs : EventArgs
        {
            public MsgFileDownModel MsgFileModel { get; set; }
            public int Progress { get; set; }
            public DownloadStatus Status { get; set; }
            /// <summary>
            /// True only on the final event for a file: Success, Fail, or Cancel from either
            /// RemoveDownload or Run.
            /// </summary>
            public bool IsComplete { get; set; }
        }

        /// <summary>
        /// 排队下载，已在队列或正在下载的文件不再排
        /// </summary>
        public static void AddDownload(MsgFileDownModel model)
        {
            lock (queue)
            {
                // A Guid that is already waiting or downloading is ignored, so it gets no second
                // Waiting event and no second download.
                if (queue.Exists(x => x.Guid == model.Guid) || current?.Guid == model.Guid)
                {
                    return;
                }
                Notify(model, 0, DownloadStatus.Waiting, false);
                queue.Add(model);
                // Because running is checked and set inside the lock, only one Run task exists at
                // a time, which keeps downloads strictly one by one.
                if (!running)
                {
                    running = true;
                    Task.Factory.StartNew(Run);
                }
            }
        }

        /// <summary>
        /// 取消：排队的移出队列，正在下载的停下并删去已下的部分
        /// </summary>
        public static void RemoveDownload(string guid)
        {
            MsgFileDownModel waiting;
            lock (queue)
            {
                waiting = queue.Find(x => x.Guid == guid);
                // When the Guid is not queued, waiting is null and Remove just returns false.
                queue.Remove(waiting);
                // A queued item is only removed from the queue, while the file in flight is
                // stopped through its client. Run then sees the cancelled flag, deletes the
                // partial file and reports Cancel itself.
                if (waiting == null && current?.Guid == guid)
                {
                    cancelled = true;
                    client.Cancel();
                }
            }
            // The event for a removed queued item is raised outside the lock, with progress 0 and
            // IsComplete true.
            if (waiting != null)
            {
                Notify(waiting, 0, DownloadStatus.Cancel, true);
            }
        }

        private static void Run()
        {
            while (true)
            {
                MsgFileDownModel model;
                WebClient down;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        current = null;
                        running = false;
                        return;
                    }
                    // Takes the oldest item, so files download in the order they were added.
                    model = current = queue[0];
                    queue.RemoveAt(0);
                    // A new client is made for each file and published under the lock, so a cancel
                    // always reaches the download now running. The flag is reset in the same step
                    // so an earlier cancel cannot affect this file.
                    down = client = new WebClient(true);
                    cancelled = false;
                }
                int progress = 0;
                // Progress is ReceiveProgress times 100, truncated to a whole percent, and an
                // event fires only when that number changes. For example, 0.504 and then 0.509
                // both give 50, so only one event is raised.
                down.DownloadProgressChanged += (s, e) =>
                {
                    if ((int)(e.ReceiveProgress * 100) != progress)
                    {
                        progress = (int)(e.ReceiveProgress * 100);
                        Notify(model, progress, DownloadStatus.Downloading, false);
                    }
                };
                var status = DownloadStatus.Success;
                try
                {
                    down.DownloadFile(DownloadUrl + HttpUtility.UrlEncode(model.Guid), model.FileFullName);
                    // A cancelled download can return from DownloadFile without throwing, so the
                    // flag decides between Success and Cancel here.
                    if (cancelled)
                    {
                        status = DownloadStatus.Cancel;
                    }
                }
                catch (Exception)
                {
                    status = DownloadStatus.Fail;
                }
                // After a failure or cancel, the partly written file is deleted; any error from
                // the delete is ignored so the final event is still sent.
                if (status != DownloadStatus.Success)
                {
                    try
                    {
                        File.Delete(model.FileFullName);
                    }
                    catch (Exception) { }
                }
                // The final event reports 100 on success and otherwise the last percent reached.
                Notify(model, status == DownloadStatus.Success ? 100 : progress, status, true);
            }
        }

        private static void Notify(MsgFileDownModel model, int progress, DownloadStatus status, bool isComplete)
        {
            // The sender is always null; handlers tell files apart by MsgFileModel.
            ProcessChanged?.Invoke(null, new DownProgressEventArgs { MsgFileModel = model, Progress = progress, Status = status, IsComplete = isComplete });
        }
    }
}
