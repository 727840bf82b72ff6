/*
 * Holds the state of one download. FileDownLoad updates it while the transfer runs, and the whole
 * object is serialized to JSON and passed to the page's callback function.
 */
namespace syridex.UIHandler
{
    /// <summary>
    /// GUID is the key of the active client in FileDownLoad.dicClient, and cancelling uses it. Key
    /// becomes the FileGuid of the file record. ServerPath is the full request URL. CallBack is the
    /// name of the JavaScript function that receives progress. Progress, ReceiveSize, TotalSize and
    /// Speed are copied from progress events. IsComplete and DownDesc are set when the download
    /// ends.
    /// </summary>
    public class FileDownLoadModel
    {
        /// <summary>
        /// 唯一标记
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 关键设定(便于查找)
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 服务端文件路径
        /// </summary>
        public string ServerPath { get; set; }
        /// <summary>
        /// 文件下载至本地路径
        /// </summary>
        public string LocalPath { get; set; }
        /// <summary>
        /// 进度
        /// </summary>
        public int Progress { get; set; }
        /// <summary>
        /// 速度
        /// </summary>
        public long Speed { get; set; }
        /// <summary>
        /// 总大小
        /// </summary>
        public long TotalSize { get; set; }
        /// <summary>
        /// 网页回调函数
        /// </summary>
        public string CallBack { get; set; }
        /// <summary>
        /// 完成与否
        /// </summary>
        public bool IsComplete { get; set; }
        /// <summary>
        /// 下载描述
        /// </summary>
        public string DownDesc { get; set; }
        /// <summary>
        /// 接收大小
        /// </summary>
        public long ReceiveSize { get; set; }
        /// <summary>
        /// 是否添加过文件记录
        /// </summary>
        public bool IsAddRecord { get; set; }
        /// <summary>
        /// 用户自定义传入值
        /// </summary>
        public string UserData { get; set; }
    }
}
