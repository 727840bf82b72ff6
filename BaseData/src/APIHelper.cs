/*
 * Wraps the calls the client makes to the web service. Each method sends one request through
 * WebAPI, checks that the reply's State is "1", and turns its Data into models or into GlobalUser
 * state. Login has to come first, because GetUserAuth writes into GlobalUser.UserInfo. Most failed
 * replies fall back to empty results; only Login logs the failure and throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using BaseData;

namespace BaseData
{
    public class ApiHelper
    {
        /// <summary>
        /// Returns the local machine clock; no request is made.
        /// </summary>
        public static DateTime GetServerTime()
        {
            return DateTime.Now;
        }



        /// <summary>
        /// The version is a constant here and is not read from the server.
        /// </summary>
        public static string GetWebMainVer()
        {
            string ver = "1.0.0.0";
            return ver;
        }

        /// <summary>
        /// 获取用户权限
        /// </summary>
        public static void GetUserAuth()
        {
            // UserAuth is replaced only when this call succeeds; on failure the earlier value
            // stays as it was.
            var obj = WebAPI.Get("http://api.cloudsvc.example/api/v1/User/GetUserAuth", true);
            if (obj.Get("State") == "1")
            {
                GlobalUser.UserInfo.UserAuth = obj.GetArrayList("Data");
            }
            // Makes sure UserAuth is never null, even when the first call failed and no list
            // existed before, so the Add below and later readers always have a list.
            if (GlobalUser.UserInfo.UserAuth == null)
            {
                GlobalUser.UserInfo.UserAuth = new ArrayList();
            }
            // A second call grants the extra "Org" right. It is added only when State is "1" and
            // Data reads "true" in any letter case.
            var objAuth = WebAPI.Get("http://api.cloudsvc.example/api/v1/Org/OrgEditAuth", true);
            if (objAuth.Get("State") == "1" && MdConvert.ToString(objAuth.Get("Data"), "").ToLower().Equals("true"))
            {
                GlobalUser.UserInfo.UserAuth.Add("Org");
            }
        }


        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="username">帐户</param>
        /// <param name="password">密码</param>
        public static UserModel Login(string username, string password, bool IsAuthLogin = false)
        {
            JsonObj obj = null;
            var result = "";
            // With IsAuthLogin the credentials are ignored and the token-based endpoint is called.
            // Otherwise both values are escaped into the query string, and a null value is sent as
            // an empty string.
            if (!IsAuthLogin)
            {
                result = WebAPI.sGet("http://api.cloudsvc.example/api/v1/User/Login?userId=" + Uri.EscapeDataString(username ?? "") + "&password=" + Uri.EscapeDataString(password ?? "") + "&loginType=9", true);
            } else
            {
                result = WebAPI.sGet("http://api.cloudsvc.example/api/v1/User/LoginByToken?&loginType=9", true);
            }
            // Any body that is not valid JSON, including an empty reply, leaves obj null, and that
            // later produces the network-failure exception.
            try
            {
                obj = JsonObj.Parse(result);

            }
            catch (Exception)
            {

                obj = null;
            }


            if (obj != null && obj.Get("State") == "1")
            {
                // Only the first entry of Data is used. Every key read below must be present,
                // because the dictionary indexer throws on a missing key. The second argument of
                // each MdConvert call is the fallback value. The reply key "EMail" fills Email.
                var o = obj.GetArrayList("Data")[0] as Dictionary<string, object>;
                var user = new UserModel()
                {
                    UserID = MdConvert.ToInt32(o["UserID"], 0),
                    OrgID = MdConvert.ToInt32(o["OrgID"], 0),
                    OrgName = MdConvert.ToString(o["OrgName"], ""),
                    CompName = MdConvert.ToString(o["CompName"], ""),
                    Mdt = MdConvert.ToString(o["Mdt"], ""),
                    CompMdt = MdConvert.ToString(o["CompMdt"], ""),
                    UserName = MdConvert.ToString(o["UserName"], ""),
                    RealName = MdConvert.ToString(o["RealName"], ""),
                    UserType = MdConvert.ToInt32(o["UserType"], 0),
                    CompID = MdConvert.ToInt32(o["CompID"], 0),
                    InnerCodeName = MdConvert.ToString(o["InnerCodeName"], ""),
                    Phone = MdConvert.ToString(o["Phone"], ""),
                    Tel = MdConvert.ToString(o["Tel"], ""),
                    Sex = MdConvert.ToInt32(o["Sex"], 0),
                    Email = MdConvert.ToString(o["EMail"], ""),
                    Duty = MdConvert.ToString(o["Duty"], ""),
                    UUID = MdConvert.ToString(o["UUID"], ""),
                    IsDeptLeader = MdConvert.ToString(o["IsDeptLeader"], ""),
                    PwdState = MdConvert.ToString(o["PwdState"], ""),
                    Signature = MdConvert.ToString(o["Signature"], ""),
                    State = MdConvert.ToString(o["State"], ""),
                    Token = MdConvert.ToString(o["Token"], ""),
                    AuthState = MdConvert.ToInt32(o["AuthState"], 0),
                    VipState = MdConvert.ToInt32(o["VipState"], 0),

                    CompJoinLevel = MdConvert.ToInt32(o["CompJoinLevel"], 0),
                    CompAuthState = MdConvert.ToInt32(o["CompAuthState"], 0),
                    CompVipState = MdConvert.ToInt32(o["CompVipState"], 0)
                };
                return user;
            }
            // Every failure is written to the local log together with the raw reply.
            AppUtility.WriteLog("登录失败", result);

            // The two exact bodies compared here are the wrong-credential reply and the
            // empty-credential reply. Only other failures are also sent through PluginLog, so a
            // reply that differs in spacing or field order counts as unexpected.
            if (result != "{\"State\":0,\"Data\":null,\"ErrorMessage\":\"帐号不存在或密码不正确！\"}" && result != "{\"State\":0,\"Data\":null,\"ErrorMessage\":\"用户名密码不能为空！\"}")
            {
                PluginLog.LogMethod.Send("万企链PC端，登录失败异常", result);
            }
           

            // No parsed reply, or a reply without ErrorMessage, becomes a generic network error.
            // Otherwise the server's own message is thrown unchanged, so callers can show it.
            if (obj == null || string.IsNullOrEmpty(obj.Get("ErrorMessage")))
            {
                throw new Exception("访问网络失败");
            }

            throw new Exception(obj.Get("ErrorMessage"));
        }



        /// <summary>
        /// 获取工具列表
        /// </summary>
        public static List<BaseData.Model.MenuItemModel> ToolGroupListWithTools()
        {
            var list = new List<BaseData.Model.MenuItemModel>();
            // Data is a list of groups, each carrying a Tools list. The result mirrors that shape:
            // one MenuItemModel per group, whose Child holds one Plugin item per tool. When State
            // is not "1" an empty list is returned.
            var obj = WebAPI.Get("http://api.cloudsvc.example/api/v1/Tool/ToolGroupListWithTools", true);
            if (obj.Get("State") == "1")
            {
                foreach (Dictionary<string, object> g in obj.GetArrayList("Data"))
                {
                    var group = new BaseData.Model.MenuItemModel() { Name = MdConvert.ToString(g["Name"], ""), Child = new List<BaseData.Model.MenuItemModel>() };
                    // The cast expects Tools to be an ArrayList of dictionaries; a group whose
                    // Tools is null makes this loop throw.
                    foreach (Dictionary<string, object> o in (ArrayList)g["Tools"])
                    {
                        group.Child.Add(new BaseData.Model.MenuItemModel()
                        {
                            ID = MdConvert.ToInt32(o["ID"], 0),
                            Name = MdConvert.ToString(o["Name"], ""),
                            menuType = BaseData.Model.MenuType.Plugin,
                            SoftType = MdConvert.ToInt32(o["SoftType"], 0),
                            SoftKey = MdConvert.ToString(o["SoftKey"], ""),
                            Version = MdConvert.ToString(o["Version"], ""),
                            LocalPath = MdConvert.ToString(o["LocalPath"], "")
                        });
                    }
                    list.Add(group);
                }
            }
            return list;
        }


        /// <param name="SoftKey">插件标识码,如 bx 采购 </param>
        public static SysPluginModel GetPluginInfo(string SoftKey)
        {
            // A null key is sent as empty. On success only the first Data entry is read; otherwise
            // an empty SysPluginModel is returned rather than null, so callers must check its
            // fields.
            var obj = WebAPI.Get("http://api.cloudsvc.example/api/v1/Soft/GetPluginInfo?softKey=" + Uri.EscapeDataString(SoftKey ?? ""), true);
            if (obj.Get("State") == "1")
            {
                var o = obj.GetArrayList("Data")[0] as Dictionary<string, object>;
                return new SysPluginModel()
                {
                    SoftKey = MdConvert.ToString(o["SoftKey"], ""),
                    Version = MdConvert.ToString(o["Version"], ""),
                    BaseFile = MdConvert.ToString(o["BaseFile"], "")
                };
            }
            return new SysPluginModel();
        }


    }
}
