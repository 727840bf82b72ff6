/*
 * Holds the logged-in user and the session state as static members shared across the client. It
 * also defines the models and JSON-backed stores for recent logins and downloaded-file locations.
 * Assigning UserInfo drops the cached personal settings, so the next userConfig read loads the new
 * user's file. LoginUser keeps a most-recent-first list, and FileRecord maps file identifiers to
 * local paths. Both reload their file on each call and rewrite it whole when adding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BaseData
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public static class GlobalUser
    {
        private static UserModel userInfo;
        private static UserConfigModel config;

        /// <summary>登录用户；换用户时其个人配置重新读取</summary>
        public static UserModel UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value;
                // Without this reset, the previous user's settings would stay cached and be saved
                // into the new user's file.
                config = null;
            }
        }

        public static UserConfigModel userConfig
        {
            // Loaded on the first read after login or a user change. Assigning replaces the cached
            // instance without saving it.
            get { return config ?? (config = UserConfig.GetConfig()); }
            set { config = value; }
        }

        public static LoginUserModel logUserModel { get; set; }

        public static bool IsOnline { get; set; }

        public static bool IsCanDebug { get; set; }

        /// <summary>本次运行的页面版本标记</summary>
        public static string WebVer = Guid.NewGuid().ToString("N");

        /// <summary>协议管道名前缀，管道名为前缀加用户ID</summary>
        public static string PipeNameBefore = "syridex_protocol_";

        /// <summary>消息免打扰的群</summary>
        public static List<string> SilenceGroupList { get; set; } = new List<string>();
    }

    /// <summary>
    /// Profile of the logged-in user. Mdt names the user's data folders, and Token is sent by a
    /// WebClient built with useToken.
    /// </summary>
    public class UserModel
    {
        public int UserID { get; set; }
        public int OrgID { get; set; }
        public string OrgName { get; set; }
        public string CompName { get; set; }
        public string Mdt { get; set; }
        public string CompMdt { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public int UserType { get; set; }
        public int CompID { get; set; }
        public string InnerCodeName { get; set; }
        public string Phone { get; set; }
        public string Tel { get; set; }
        public int Sex { get; set; }
        public string Email { get; set; }
        public string Duty { get; set; }
        public string UUID { get; set; }
        public string IsDeptLeader { get; set; }
        public string PwdState { get; set; }
        public string Signature { get; set; }
        public string State { get; set; }
        public string Token { get; set; }
        public int AuthState { get; set; }
        public int VipState { get; set; }
        public int CompJoinLevel { get; set; }
        public int CompAuthState { get; set; }
        public int CompVipState { get; set; }

        /// <summary>权限</summary>
        public ArrayList UserAuth { get; set; } = new ArrayList();

        /// <summary>显示名：真实姓名，没有时为帐号</summary>
        public string ViewName => string.IsNullOrWhiteSpace(RealName) ? UserName : RealName;
    }

    /// <summary>
    /// One entry of the recent-login list; Mdt and RememberPassword are filled in by
    /// LoginUser.AddLogUser.
    /// </summary>
    public class LoginUserModel
    {
        public int UserID { get; set; }
        public string Mdt { get; set; }
        public string RealName { get; set; }
        public int UserType { get; set; }
        public string CompName { get; set; }
        public bool RememberPassword { get; set; }
    }

    /// <summary>
    /// 本机最近登录过的用户，最近的在前，保存在程序目录的 LoginUser.json
    /// </summary>
    public static class LoginUser
    {
        private static string RecordFile => AppUtility.StartupPath + "LoginUser.json";

        /// <summary>
        /// The first count entries, most recent first; a count of zero or less gives an empty list.
        /// </summary>
        public static List<LoginUserModel> GetLoggUserListLimit(int count)
        {
            return JsonObj.Load<List<LoginUserModel>>(RecordFile).Take(count).ToList();
        }

        /// <summary>
        /// null when that user has never logged in on this machine.
        /// </summary>
        public static LoginUserModel GetLoggUser(int userId)
        {
            return JsonObj.Load<List<LoginUserModel>>(RecordFile).FirstOrDefault(x => x.UserID == userId);
        }

        /// <summary>
        /// Moves the user to the front. Any earlier entry with the same UserID is removed first, so
        /// each user appears once. The passed object itself receives mdt and the flag before
        /// insertion, and the whole list is then rewritten.
        /// </summary>
        public static void AddLogUser(LoginUserModel user, string mdt, bool rememberPassword)
        {
            var list = JsonObj.Load<List<LoginUserModel>>(RecordFile);
            list.RemoveAll(x => x.UserID == user.UserID);
            user.Mdt = mdt;
            user.RememberPassword = rememberPassword;
            list.Insert(0, user);
            JsonObj.Save(RecordFile, list);
        }
    }

    public class FileRecordModel
    {
        public string FileGuid { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 已下载文件的本地路径，按文件标识保存在程序目录的 FileRecord.json
    /// </summary>
    public static class FileRecord
    {
        /// <summary>
        /// Makes each load, change and save in AddRecord atomic against other threads of this
        /// process, and keeps GetRecord from reading while a save is under way.
        /// </summary>
        private static readonly object recordLock = new object();

        private static string RecordFile => AppUtility.StartupPath + "FileRecord.json";

        public static string GetRecord(string key)
        {
            lock (recordLock)
            {
                string path;
                // A null key returns "" instead of reaching TryGetValue, which would throw; an
                // unknown key also returns "".
                return key != null && JsonObj.Load<Dictionary<string, string>>(RecordFile).TryGetValue(key, out path) ? path : "";
            }
        }

        public static void AddRecord(FileRecordModel record)
        {
            lock (recordLock)
            {
                var records = JsonObj.Load<Dictionary<string, string>>(RecordFile);
                // Indexer assignment overwrites an existing record for the same identifier, where
                // Add would throw.
                records[record.FileGuid] = record.FilePath;
                JsonObj.Save(RecordFile, records);
            }
        }
    }
}
