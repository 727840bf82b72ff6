/*
 * Gathers the client's shared helpers: paths under the program folder, a daily log, file naming,
 * opening files, folders and URLs, proxy setup for API calls and the embedded browser, and window
 * effects. StartupPath is cached on first use with a trailing backslash. It is the root for the
 * log, the wait image and DirManage's data folders. DirManage is a single lazily created instance.
 * Its CreateSafeDir returns either the same path or an empty string, so callers test for empty
 * instead of catching. The opening helpers go through xdg-open on Unix and through Process.Start
 * or explorer elsewhere, and they swallow every failure.
 */
namespace BaseData
{
    using Chromium;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;

    public static class AppUtility
    {
        /// <summary>
        /// Cached program folder; it stays empty until StartupPath is first read.
        /// </summary>
        private static string _StartupPath;
        /// <summary>
        /// Serializes WriteLog appends, so lines from different threads don't collide on the same
        /// daily file.
        /// </summary>
        private static ReaderWriterLockSlim LogWriteLock;
        /// <summary>
        /// Display names keyed by SysConfigModel.SoftType. GetSoftName indexes this map directly,
        /// so any type other than 0 or 1 throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, string> SoftNames;

        static AppUtility()
        {
            _StartupPath = "";
            LogWriteLock = new ReaderWriterLockSlim();
            SoftNames = new Dictionary<int, string>();
            SoftNames.Add(0, "万企链");
            SoftNames.Add(1, "万企链");
        }

        [DllImport("user32")]
        public static extern long FlashWindow(IntPtr handle, bool bInvert);
        /// <summary>
        /// Passing true flips the window's caption and taskbar button once between their active and
        /// inactive look.
        /// </summary>
        public static void FlashWindow(Form win)
        {
            FlashWindow(win.Handle, true);
        }

        /// <summary>
        /// The stamp is milliseconds since the Unix epoch. Appending four zeros multiplies it by
        /// 10,000 and turns it into 100-ns ticks: "1500" becomes 15,000,000 ticks, 1.5 s after the
        /// epoch expressed in local time. Non-numeric input throws from long.Parse.
        /// </summary>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long ticks = long.Parse(timeStamp + "0000");
            TimeSpan span = new TimeSpan(ticks);
            return startTime.Add(span);
        }

        /// <summary>
        /// An extension on a path string. A missing file yields "0kb" instead of throwing;
        /// otherwise the length is formatted by MdConvert.
        /// </summary>
        public static string GetFileSize(this string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            if (info.Exists)
            {
                return MdConvert.FormatFileLength(info.Length);
            }
            return "0kb";
        }

        public static string GetSoftName()
        {
            int softType = SysConfig.GetSysConfig().SoftType;
            return SoftNames[softType];
        }

        /// <summary>
        /// Rewrites the embedded wait image into the res folder on each call, so the file matches
        /// the resource. If the old copy cannot be deleted, the existing file is returned as it is.
        /// The result is empty when the folder cannot be created.
        /// </summary>
        public static string GetWaitGif()
        {
            string safeDir = DirManage.Instance.CreateSafeDir(StartupPath + @"res\");
            if (string.IsNullOrWhiteSpace(safeDir))
            {
                return "";
            }
            string path = safeDir + "wait.gif";
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    SaveWaitGif(path);
                    return path;
                }
                catch (Exception)
                {
                    return path;
                }
            }
            SaveWaitGif(path);
            return path;
        }

        /// <summary>
        /// Writes the image through a file stream, so the file lands at the path as the program's other files do
        /// (Mono maps their paths; the image library it saves through would not).
        /// </summary>
        private static void SaveWaitGif(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                BaseData.Properties.Resources.wait.Save(stream, ImageFormat.Gif);
            }
        }

        /// <summary>
        /// True when any character falls in the range U+4E00 to U+9FA5 (common CJK ideographs).
        /// </summary>
        public static bool HasChinese(this string str)
        {
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }

        /// <summary>
        /// Deserializes with the data-contract JSON serializer, reading from the UTF-8 bytes of the
        /// text; malformed JSON throws from ReadObject.
        /// </summary>
        public static T JsonToObject<T>(string jsonText)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonText));
            T result = (T)serializer.ReadObject(ms);
            ms.Dispose();
            return result;
        }

        /// <summary>
        /// Builds the next free "name(n)" for a file, without folder or extension. It scans
        /// siblings that have the same extension and start with the base name, and ignores suffixes
        /// that parse to zero or are not numbers. With a.txt beside a(2).txt and a(5).txt the
        /// result is "a(6)"; with no numbered sibling it is "a(1)". If a.txt itself doesn't exist,
        /// "a" is returned unchanged.
        /// </summary>
        public static string NewFileName(string sourceFile)
        {
            FileInfo info = new FileInfo(sourceFile);
            if (!info.Exists)
            {
                return Path.GetFileNameWithoutExtension(sourceFile);
            }
            FileInfo[] files = info.Directory.GetFiles("*" + info.Extension);
            List<int> list = new List<int>();
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFile);
            foreach (FileInfo file in files)
            {
                if (file.Name.StartsWith(Path.GetFileNameWithoutExtension(sourceFile)))
                {
                    string name = Path.GetFileNameWithoutExtension(file.Name);
                    if (name != fileNameWithoutExtension)
                    {
                        // Skips the base name plus one character, the "(", then TrimEnd strips
                        // ")": "a(12)" gives "12)" and then "12". A sibling such as "ab" gives an
                        // empty string, which counts as 0 and is dropped.
                        string number = name.Substring(fileNameWithoutExtension.Length + 1).TrimStart('(').TrimEnd(')');
                        if (MdConvert.ToInt32(number, 0) != 0)
                        {
                            list.Add(MdConvert.ToInt32(number, 0));
                        }
                    }
                }
            }
            if (list.Count == 0)
            {
                sourceFile = fileNameWithoutExtension + "(1)";
            }
            else
            {
                int next = list.OrderByDescending(x => x).First() + 1;
                sourceFile = fileNameWithoutExtension + "(" + next + ")";
            }
            return sourceFile;
        }

        /// <summary>
        /// Serializes through JsonObj.Obj2Json and can be called as an extension on any value.
        /// </summary>
        public static string ObjectToJSON<T>(this T obj)
        {
            return JsonObj.Obj2Json<T>(obj);
        }

        /// <summary>
        /// Acts only when the folder exists. On Unix xdg-open opens it; elsewhere XdgOpen returns
        /// false and explorer is launched.
        /// </summary>
        public static void OpenDir(string dirPath)
        {
            try
            {
                if (Directory.Exists(dirPath) && !XdgOpen(dirPath))
                {
                    Process.Start("explorer", dirPath);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void OpenExe(string exePath, string args = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(args))
                {
                    Process.Start(exePath);
                }
                else
                {
                    Process.Start(exePath, args);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lets the shell open the file by its association first. If that fails, xdg-open is tried,
        /// which does nothing on Windows.
        /// </summary>
        public static void OpenFile(string filePath)
        {
            try
            {
                Process.Start(filePath);
            }
            catch (Exception)
            {
                try
                {
                    XdgOpen(filePath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// On Windows, explorer's /select switch opens the folder with the file highlighted, and
        /// the quotes keep paths with spaces together. If the file is gone, its folder opens
        /// instead. On Unix only the containing folder is opened.
        /// </summary>
        public static void OpenSelFile(string filePath)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    OpenDir(Path.GetDirectoryName(filePath));
                }
                else if (File.Exists(filePath))
                {
                    Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
                }
                else if (Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Process.Start("explorer", Path.GetDirectoryName(filePath));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prefers xdg-open on Unix. Elsewhere Process.Start hands the URL to the shell, which
        /// opens the default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                if (!XdgOpen(url))
                {
                    Process.Start(url);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Outside Windows xdg-open opens the URL, file or folder, which Mono cannot shell-open itself; the path gets
        /// the slashes that Mono maps the program's backslashes to. Returns false on Windows.
        /// </summary>
        private static bool XdgOpen(string target)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return false;
            }
            Process.Start("xdg-open", "\"" + target.Replace('\\', '/') + "\"");
            return true;
        }

        /// <summary>
        /// When this client goes through a workstation, WebAPI calls are pointed at its SOCKS5
        /// proxy. Otherwise CurrProxyClass is cleared, so WebClient connects directly.
        /// StationAddress must be host:port: "host:1080" gives host "host" and port 1080. A
        /// non-numeric port becomes 0, and a value without a colon throws.
        /// </summary>
        public static void SetWebAPIProxy()
        {
            SysConfigModel config = SysConfig.GetSysConfig();
            if (config.clientType == ClientType.UseStation)
            {
                string[] address = config.StationAddress.Split(':');
                ProxyClass proxy = new ProxyClass();
                proxy.ProxyType = ProxyType.SOCKS5;
                proxy.ProxyHost = address[0];
                proxy.ProxyPort = MdConvert.ToInt32(address[1], 0);
                WebAPI.InitialWebAPI(proxy);
            }
            else
            {
                WebAPI.CurrProxyClass = null;
            }
        }

        public static void SetWebProxy()
        {
            SysConfigModel config = SysConfig.GetSysConfig();
            if (config == null)
            {
                return;
            }
            CfxRequestContext context = CfxRequestContext.GetGlobalContext();
            string error = string.Empty;
            CfxDictionaryValue settings = CfxDictionaryValue.Create();
            if (config.clientType == ClientType.UseStation)
            {
                settings.SetString("mode", "fixed_servers");
                settings.SetString("server", "socks5://" + config.StationAddress);
            }
            else
            {
                settings.SetString("mode", "direct");
                settings.SetString("server", "");
            }
            CfxValue value = CfxValue.Create();
            value.SetDictionary(settings);
            context.SetPreference("proxy", value, ref error);
        }

        /// <summary>
        /// Shows and activates the window, then shakes it three times: 10 pixels down-right and
        /// back in 3 ms steps, ending where it began. The sleeps run on the calling thread, which
        /// is blocked for at least about 180 ms.
        /// </summary>
        public static void ShakeWindow(Form win)
        {
            if (win != null)
            {
                win.Show();
                win.Activate();
                for (int i = 1; i <= 3; i++)
                {
                    for (int j = 1; j <= 10; j++)
                    {
                        win.Top++;
                        win.Left++;
                        Thread.Sleep(3);
                    }
                    for (int k = 1; k <= 10; k++)
                    {
                        win.Top--;
                        win.Left--;
                        Thread.Sleep(3);
                    }
                }
            }
        }

        /// <summary>
        /// Folder of the assembly that holds AppUtility, with a trailing backslash that every path
        /// concatenated onto it relies on. It is computed once and then reused.
        /// </summary>
        public static string StartupPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_StartupPath))
                {
                    _StartupPath = Path.GetDirectoryName(typeof(AppUtility).Assembly.Location) + "\\";
                }
                return _StartupPath;
            }
        }

        public static string UrlDecoder(string url)
        {
            return HttpUtility.UrlDecode(url);
        }

        public static string UrlEncoder(string url)
        {
            return HttpUtility.UrlEncode(url);
        }

        /// <summary>
        /// Appends one line "time：key：info" to a per-day .Log file in the log folder under
        /// StartupPath, holding the write lock. Errors such as an uncreatable folder or a locked
        /// file are swallowed.
        /// </summary>
        public static void WriteLog(string LogKey, string LogInfo)
        {
            try
            {
                LogWriteLock.EnterWriteLock();
                string logDir = DirManage.Instance.CreateSafeDir(StartupPath + @"LantalioLog\");
                if (!string.IsNullOrWhiteSpace(logDir))
                {
                    string logFile = logDir + DateTime.Now.ToString("yyyy-MM-dd") + ".Log";
                    string line = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "：" + LogKey + "：" + LogInfo + Environment.NewLine;
                    File.AppendAllText(logFile, line);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Released in finally, so an exception during the append can't leave the lock held
                // and block later writers.
                LogWriteLock.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// Builds and creates the client's data folders; it is reached only through Instance because
    /// the constructor is private.
    /// </summary>
    public class DirManage
    {
        private static DirManage dirManage;

        private DirManage()
        {
        }

        /// <summary>
        /// Returns the same path after making sure the folder exists, or "" when creation fails.
        /// Callers check for empty rather than catching.
        /// </summary>
        public string CreateSafeDir(string dir)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(dir);
                if (!info.Exists)
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Empties the folder but keeps it: subfolders are deleted recursively and files one by
        /// one. A missing folder counts as success. The first failure returns false and leaves the
        /// remaining entries in place.
        /// </summary>
        public bool DelectDir(string srcPath)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(srcPath);
                if (!info.Exists)
                {
                    return true;
                }
                foreach (FileSystemInfo entry in info.GetFileSystemInfos())
                {
                    if (entry is DirectoryInfo)
                    {
                        new DirectoryInfo(entry.FullName).Delete(true);
                    }
                    else
                    {
                        File.Delete(entry.FullName);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when File.Delete raised nothing. A missing file also counts as deleted, because
        /// File.Delete does not throw for it.
        /// </summary>
        public bool DelFile(string filePath)
        {
            bool flag = true;
            try
            {
                File.Delete(filePath);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Creates a folder per second under the chosen one, grouped by month as
        /// SelDir\yyyyMM\yyyyMMddHHmmss. Unlike the other getters, it has no trailing separator,
        /// and two calls within the same second share the folder.
        /// </summary>
        public string GetSaveModelDir(string SelDir)
        {
            string path = Path.Combine(SelDir, DateTime.Now.ToString("yyyyMM"), DateTime.Now.ToString("yyyyMMddHHmmss"));
            return this.CreateSafeDir(path);
        }

        /// <summary>
        /// Package folder keyed by product id and version. The id is split into its first two
        /// characters and the four after them, so it must be at least six characters long. An id
        /// "ABCDEF12" with version "3" gives pkg\AB\CDEF\ABCDEF12\mx\3\.
        /// </summary>
        public string GetSwZipDir(string prodId, string ver)
        {
            string str = "";
            str = AppUtility.StartupPath + @"LantaLioData\pkg\" + prodId.Substring(0, 2) + @"\" + prodId.Substring(2, 4) + @"\" + prodId + @"\mx\" + ver + @"\";
            return this.CreateSafeDir(str);
        }

        /// <summary>
        /// Per-user folder under the program's data directory; UserConfig keeps its file here.
        /// </summary>
        public string GetSysDocDir(string mdt)
        {
            string str = "";
            str = AppUtility.StartupPath + @"LantaLioData\User\" + mdt + @"\";
            return this.CreateSafeDir(str);
        }

        /// <summary>
        /// A new GUID-named folder in the system temp path, or under the program's Temp folder when
        /// that can't be created. The result is "" if both fail.
        /// </summary>
        public string GetTempDir()
        {
            string str = Path.GetTempPath() + Guid.NewGuid().ToString("N") + @"\";
            str = this.CreateSafeDir(str);
            if (string.IsNullOrWhiteSpace(str))
            {
                str = AppUtility.StartupPath + @"Temp\" + Guid.NewGuid().ToString("N") + @"\";
                str = this.CreateSafeDir(str);
            }
            return str;
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static DirManage Instance
        {
            get
            {
                if (dirManage == null)
                {
                    dirManage = new DirManage();
                }
                return dirManage;
            }
        }

        /// <summary>
        /// Folder for a user's voice files under Documents\MdBoxData, split by the year, month and
        /// day of the given time without zero padding, so March gives \3\. It falls back to the
        /// program's data folder when the Documents path cannot be created.
        /// </summary>
        public string ReceiveAmrDir(string mdt, string time)
        {
            DateTime date = MdConvert.ToDateTime(time);
            string datePart = date.Year + @"\" + date.Month + @"\" + date.Day + @"\";
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MdBoxData\" + mdt + @"\AmrFile\" + datePart;
                path = this.CreateSafeDir(path);
                if (!string.IsNullOrWhiteSpace(path)) return path;
            }
            catch (Exception)
            {
                path = "";
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                path = AppUtility.StartupPath + @"LantaLioData\User\" + mdt + @"\AmrFile\" + datePart;
                path = this.CreateSafeDir(path);
            }
            return path;
        }

        /// <summary>
        /// Uses the same Documents-first choice with fallback as ReceiveAmrDir, for received files
        /// and without the date split.
        /// </summary>
        public string ReceiveFileDir(string mdt)
        {
            string path = "";
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                path = path + @"\MdBoxData\" + mdt + @"\ReceiveFile\";
                path = this.CreateSafeDir(path);
                if (!string.IsNullOrWhiteSpace(path)) return path;
            }
            catch (Exception)
            {
                path = "";
            }
            if (string.IsNullOrWhiteSpace(path))
            {
                path = AppUtility.StartupPath + @"LantaLioData\User\" + mdt + @"\ReceiveFile\";
                path = this.CreateSafeDir(path);
            }
            return path;
        }
    }
}
