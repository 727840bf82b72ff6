using BaseData;
using System;
using System.Diagnostics;
using System.IO;

namespace BaseUI
{
    /// <summary>
    /// 检查更新：问更新服务有没有比本程序新的版本
    /// </summary>
    public class UpdateHelper
    {
        private string package;

        /// <summary>
        /// 新版本 {Version, Url}，没有新版本时为 null
        /// </summary>
        public JsonObj NewUpdateInfo { get; }

        public UpdateHelper()
        {
            var version = typeof(UpdateHelper).Assembly.GetName().Version;
            var obj = WebAPI.Get("http://api.cloudsvc.example/api/v1/Soft/GetNewVersion?version=" + version, false);
            if (obj.Get("State") == "1")
            {
                var info = JsonObj.Parse(obj.Get("Data"));
                if (new Version(info.Get("Version")) > version)
                {
                    NewUpdateInfo = info;
                }
            }
        }

        /// <summary>
        /// 下载更新包
        /// </summary>
        public bool CheckUpdate()
        {
            try
            {
                package = DirManage.Instance.GetTempDir() + Path.GetFileName(new Uri(NewUpdateInfo.Get("Url")).AbsolutePath);
                WebAPI.GetClient(30 * 60 * 1000, false).DownloadFile(NewUpdateInfo.Get("Url"), package);
                return File.Exists(package);
            }
            catch (Exception ex)
            {
                AppUtility.WriteLog("update", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 运行更新包更新主程序，更新成功才返回 true
        /// </summary>
        public bool CheckMainUpdate()
        {
            try
            {
                var setup = Process.Start(package);
                setup.WaitForExit();
                return setup.ExitCode == 0;
            }
            catch (Exception ex)
            {
                AppUtility.WriteLog("update", ex.ToString());
                return false;
            }
        }
    }
}
