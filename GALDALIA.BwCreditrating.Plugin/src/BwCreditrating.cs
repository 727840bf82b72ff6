/*
 * Connects a CEF-hosted page to a finance service. It queries and requests credit authorization,
 * reports invoice upload progress and runs buyer identity verification in the background. Every
 * page-facing method catches its own exceptions and returns a CefResponseMsg carrying Success,
 * CustomMsg and Data instead of throwing. CheckPassword stores its request in mainInfoModel,
 * raises the static isChecking flag and starts StartCheckPwd on a task. StartCheckPwd either
 * finishes and pushes the result to the page through a JS callback, or arms the hourly RetryTimer,
 * which calls StartCheckPwd again with the same stored model. A per-disk daily useCount in
 * creditConfig.json caps these attempts, and IsBtnEnable resets it when the date changes.
 * GetUploadRate keeps currentRate and retryCount between polls to detect stalled progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.ActivexToken;
using GALDALIA.Plugin.Entity.BuriedPoint;
using GALDALIA.Plugin.Entity.CefModel;
using GALDALIA.Plugin.Entity.CreditratingModel;
using GALDALIA.Plugin.Entity.HtmlModel;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.BwCreditrating.Plugin
{
    /// <summary>
    /// Registers the class with the plugin host under the name BwCreditrating, the same string used
    /// as the plugin key in the BwCreditrating config reads and writes below.
    /// </summary>
    [PluginExport(Name = "BwCreditrating", Sort = 0, State = 0)]
    public class BwCreditrating : CefPagePlugin, IBwCreditrating
    {

        /// <summary>
        /// Held as dynamic, so members such as HttpFinance, SyncDataUtil, UserConfigsManager,
        /// JXTokenPlugin, JSDiskHelper and SysConfigsManager are bound at run time. A member the
        /// host lacks raises a runtime binder exception at the point of access.
        /// </summary>
        dynamic hostPlugin;
        /// <summary>
        /// Reading Host converts the dynamic field to IPluginHost at run time, so every
        /// Host.Channel, Host.TaxNo or Host.DiskNo access goes through the same object that
        /// supplies the services above.
        /// </summary>
        public IPluginHost Host
        {
            get
            {
                return this.hostPlugin;
            }
            set
            {
                this.hostPlugin = value;
            }
        }

        /// <summary>
        /// The interval is 1000 * 3600 ms, one hour. A System.Timers.Timer keeps firing until
        /// stopped and raises Elapsed on a thread-pool thread. StartCheckPwd attaches the handler
        /// and starts the timer only on a "00" failure, and stops it on every final outcome.
        /// </summary>
        System.Timers.Timer RetryTimer = new System.Timers.Timer(1000 * 3600);

        /// <summary>
        /// Static, so the flag is shared by every instance. It is set true when a check is launched
        /// or a retry is scheduled, and false on any final outcome. CheckStatus reads it to report
        /// the in-progress state.
        /// </summary>
        public static bool isChecking = false;

        /// <summary>
        /// Holds the parameters of the last CheckPassword call. Timer retries reuse this field, so
        /// a newer CheckPassword call changes what later retries send.
        /// </summary>
        BuyerParamModel mainInfoModel;
        
        /// <summary>
        /// Counts consecutive GetUploadRate polls that produced the same percentage text as
        /// currentRate. Any change in the percentage resets it to 0.
        /// </summary>
        int retryCount = 0;

        /// <summary>
        /// Holds the last percentage string computed by GetUploadRate, such as "97%", so the next
        /// poll can tell whether progress moved.
        /// </summary>
        string currentRate;

        /// <summary>
        /// Cached config manager. SellingLoading, UpdatePlatPwd and isShowKeyPwdText assign it.
        /// CheckPassword reads it without assigning it, so it depends on one of those having run
        /// first; otherwise the call throws and its catch returns a failed response.
        /// </summary>
        IUserConfigsManagerPlugin userconfigPlugin;

        #region 界面页面相关操作方法

        /// <summary>
        /// 智贷功能是否可用查询
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg CheckStatus()
        {
            CefResponseMsg res = new CefResponseMsg();

            try
            {
                IBuriedPoint buriedPoint = this.hostPlugin.BuriedPoint;
                // The null-conditional call means a host without a tracking service simply skips
                // the click event and the status query still runs.
                buriedPoint?.PostBuriedPointInfo(ClickEventEnum.Click_IntelligentRisk_GoToCheckAuthStatus, null, "");

                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                // The channel maps to clientType by exact, case-sensitive match: "ws" gives "2",
                // "bx" gives "3", and "BX" or any other value gives "1". The same mapping is
                // repeated in every finance request below.
                var result = httpFinance.GetStatus(new CheckAuth()
                {
                    clientType = Host.Channel == "ws"?"2":(Host.Channel =="bx"?"3":"1"),
                    clientVersion = Host.Version,
                    creditCode = Host.TaxNo
                });

                if (result.Success)
                {
                    // Serializing and then deserializing converts the untyped Model into an
                    // AuthResult by matching JSON property names, whatever concrete type the
                    // finance client returned.
                    string strData = Newtonsoft.Json.JsonConvert.SerializeObject(result.Model);
                    if (!string.IsNullOrEmpty(strData))
                    {
                        AuthResult obj = Newtonsoft.Json.JsonConvert.DeserializeObject<AuthResult>(strData);

                        // While a background check started by CheckPassword or the retry timer is
                        // still running, a server status of "0" is shown as "2" so the page does
                        // not report "not checked" mid-verification.
                        if (obj.upUploadStatus == "0" && isChecking) //如果是正在校验并且查询状态字段为0，就显示为校验中
                        {
                            obj.upUploadStatus = "2";
                        }

                        // The protocol link is hidden only for the "ws" channel.
                        obj.protocolShow = Host.Channel != "ws";

                        res.Success = true;
                        res.Data = obj;
                    }
                    else
                    {
                        AuthResult oRes = new AuthResult();
                        oRes.corpName = Host.CompanyName;
                        oRes.creditCode = Host.TaxNo;
                        oRes.authStatus = "0";
                        oRes.protocolShow = Host.Channel != "ws";
                        res.Data = oRes;
                        res.Success = true;
                        res.Data = null;
                    }


                }

                else
                {
                    // On a service-side failure the page still receives an AuthResult carrying the
                    // host's company name and tax number with authStatus "0", and the service's
                    // error text goes in CustomMsg.
                    AuthResult oRes = new AuthResult();
                    oRes.corpName = Host.CompanyName;
                    oRes.creditCode = Host.TaxNo;
                    oRes.authStatus = "0";
                    oRes.protocolShow = Host.Channel != "ws";

                    res.Success = false;
                    res.CustomMsg = result.ErrorMessage;
                    res.Data = oRes;
                    Host.Logger?.Error("查询是否授权时服务返回错误" + result.ErrorMessage);
                }
                    
            }
            catch (Exception ex)
            {
                // The exception path mirrors the failure path above, but puts the full exception
                // text in CustomMsg.
                AuthResult oRes = new AuthResult();
                oRes.corpName = Host.CompanyName;
                oRes.creditCode = Host.TaxNo;
                oRes.authStatus = "0";
                oRes.protocolShow = Host.Channel != "ws";

                res.Success = false;
                res.CustomMsg = ex.ToString();
                res.Data = oRes;
                Host.Logger?.Error("查询是否授权时发生异常" + ex.ToString());
            }

            return res;
        }

        /// <summary>
        /// 点击用户协议时通知金融已查看近最近授权有效期天数内已查看了授权协议
        /// </summary>
        /// <param name="item"></param>
        public CefResponseMsg NotifyAuthorizationStatus(string item)
        {
            CefResponseMsg res = new CefResponseMsg();

            try
            {
                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                // Sends operateType "1" with the current local time as confirmTime in "yyyy-MM-dd
                // HH:mm:ss" form. NoticeAboutSelling and NoticeAboutBuyer send an identical
                // request and differ only in their log text.
                var result = httpFinance.NoticeStatus(new NoticeAuth()
                {
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    confirmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    creditCode = Host.TaxNo,
                    operateType = "1"
                });

                if (result.Success)
                {
                    res.Success = true;
                }
                else
                {
                    res.Success = false;
                    res.CustomMsg = result.ErrorMessage;
                    Host.Logger?.Error("通知金融数据上传状态失败" + result.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("通知金融数据上传状态时异常：" + ex.ToString());
                res.Success = false;
                res.CustomMsg = ex.ToString();
            }

            return res;
        }

        /// <summary>
        /// 点击授权或取消授权时的操作（授权）
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg AskForAuth()
        {
            var res = new CefResponseMsg();

            IHttpFinance httpFinance = this.hostPlugin.HttpFinance;

            try
            {
                // The immediate sync runs before the authorization request. If it throws, control
                // jumps to the catch and no authorization is requested.
                ISyncDataPlugin syncDataUtil = this.hostPlugin.SyncDataUtil;
                syncDataUtil.ImmSyncData();

                // The request carries authType "1", the current time and the host's channel,
                // version, company name and tax number.
                var result = httpFinance.AskForAuth(new AuthType()
                {
                    authType = "1",
                    authTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    corpName = Host.CompanyName,
                    creditCode = Host.TaxNo
                });

                if (result.Success)
                {
                    res.Success = true;
                }
                else
                {
                    res.Success = false;
                    res.CustomMsg = result.ErrorMessage;
                    Host.Logger?.Error("向金融接口申请授权时失败" + result.ErrorMessage);
                }

            }
            catch (Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
                Host.Logger?.Error("向金融接口申请授权时异常" + ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// 获取数据上传状态
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg DataUploadStatus()
        {
            CefResponseMsg res = new CefResponseMsg();
            try
            {
                string restTime = string.Empty;
                res.Success = true;
                // Collection-initializer entries are added in order, so GetUploadRate runs and
                // fills restTime through ref before the "restTime" entry reads it. If progress
                // cannot be fetched, both values stay empty strings.
                res.Data = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"rate",GetUploadRate(ref restTime)},
                    {"restTime",restTime }
                };
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
            }

            return res;
        }

        /// <summary>
        /// 跳转授权协议页面
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GotoProtocol()
        {
            // This lookup sits outside the try, so a failure to bind SysConfigsManager is not
            // turned into a failed response.
            IConfigsManagerPlugin configsManager = this.hostPlugin.SysConfigsManager;
            CefResponseMsg res = new CefResponseMsg();
            try
            {
                // The default URL comes from $.AboutProduct. Here the channel is compared after
                // ToUpper, so both "bx" and "BX" switch to $.AboutBXProduct. A null Channel throws
                // in ToUpper and lands in the catch.
                var url = configsManager.ReadConfigValueByPath<string>("BwCreditrating", "SysConfig.json", "$.AboutProduct");
                if (Host.Channel.ToUpper()=="BX")
                {
                    url = configsManager.ReadConfigValueByPath<string>("BwCreditrating", "SysConfig.json", "$.AboutBXProduct");
                }
                GALDALIA.Basic.Util.Utils.BrowerUtil.OpenBrowerUrl(url);
                res.Success = true;
            }
            catch (Exception e)
            {
                res.Success = false;
                res.CustomMsg = e.ToString();
                Host.Logger?.Error("跳转授权协议时异常：" + e.ToString());
            }

            return res;
        }

        /// <summary>
        /// 销方数据开始上传
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg NoticeAboutSelling()
        {
            CefResponseMsg res = new CefResponseMsg();
            try
            {

                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                // Same NoticeStatus request as NotifyAuthorizationStatus: operateType "1" with the
                // current time as confirmTime.
                var result = httpFinance.NoticeStatus(new NoticeAuth()
                {
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    confirmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    creditCode = Host.TaxNo,
                    operateType = "1"
                });

                if (result.Success)
                {
                    res.Success = true;
                }
                else
                {
                    res.Success = false;
                    res.CustomMsg = result.ErrorMessage;
                    Host.Logger?.Error("销方数据开始上传时通知金融时失败"+result.ErrorMessage);
                }

            }
            catch(Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
                Host.Logger?.Error("销方数据开始上传时通知金融时异常"+ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// 购方数据校验完成时通知金融进项身份信息校验失败
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg NoticeAboutBuyer()
        {
            CefResponseMsg res = new CefResponseMsg();
            try
            {
                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                // Same NoticeStatus request again. Only the log messages tell this call apart from
                // the two above.
                var result = httpFinance.NoticeStatus(new NoticeAuth()
                {
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    confirmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    creditCode = Host.TaxNo,
                    operateType = "1"
                });

                if (result.Success)
                {
                    res.Success = true;
                }
                else
                {
                    res.Success = false;
                    res.CustomMsg = result.ErrorMessage;
                    Host.Logger?.Error("购方数据校验完成时通知金融时失败"+result.ErrorMessage);
                }

            }
            catch(Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
                Host.Logger?.Error("购方数据校验完成时通知金融时异常"+ex.ToString());
            }

            return res;
        }
        /// <summary>
        /// 进项认证核身
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public CefResponseMsg CheckPassword(string data)
        {
            // Returns as soon as the job is launched. The verification result reaches the page
            // later through NoticeReviewResult, not through this response.
            CefResponseMsg res = new CefResponseMsg();
            try 
            {
                BuyerParamModel para = new BuyerParamModel();
                //获取税务机关代码
                GetTaxAuthorityCode();
                string platPwd = string.Empty;

                para.password = string.Empty;
                // taxPlateId precedence, lowest to highest: Host.KeyPwd, then the keyPwd stored in
                // JXTokenPlugin's sysConfig.json for this disk, then a keyPwd sent by the page
                // once CheckKeyPwd accepts it.
                string token = userconfigPlugin.ReadConfigValueByPath<string>("JXTokenPlugin", "sysConfig.json", "$.keyPwd", Host.DiskNo);
                para.taxPlateId = Host.KeyPwd;
                if (!string.IsNullOrEmpty(token))
                {
                    para.taxPlateId = token;
                }

                if (!string.IsNullOrEmpty(data))
                {
                    // data must be JSON matching BuyerPwd; malformed text throws and the catch
                    // returns a failed response.
                    var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<BuyerPwd>(data);
                    if (!string.IsNullOrEmpty(jsonData.keyPwd))
                    {
                        // The device password is verified before anything is sent. A rejected
                        // password returns CheckKeyPwd's own failure, including its lock-risk
                        // warning, and no check is started.
                        var check = CheckKeyPwd(jsonData.keyPwd);

                        if (!check.Success)
                        {
                            return check;
                        }
                        para.taxPlateId = jsonData.keyPwd;
                    }
                    if (!string.IsNullOrEmpty(jsonData.platPwd))
                    {
                        para.password = jsonData.platPwd;
                    }
                }
                // Falls back to the fixed literal when no tax authority code could be obtained
                // from the host or the disk helper.
                para.areaCode = string.IsNullOrEmpty(Host.TaxAuthorityCode)?"123456":Host.TaxAuthorityCode;
                para.diskNo = Host.DiskNo;
                para.certificateType = "3";
                para.buyerTaxNo = Host.TaxNo;

                // Daily limit gate. IsBtnEnable also resets the counter when the stored date is
                // not today, so the first call on a new day passes.
                if (!IsBtnEnable(ref platPwd))
                {
                    res.Success = false;
                    res.CustomMsg = "服务调用次数已经超限，请您明天再试";
                    return res;
                }

                // Stored before the task starts so RefreshStateTimer_Elapsed retries with exactly
                // these parameters.
                mainInfoModel = para;

                Host.Logger?.Info("开始异步进项身份认证");

                res.Success = true;

                // Raised before the task is queued so that a CheckStatus call made right away
                // already reports the in-progress state.
                isChecking = true;

                Task.Factory.StartNew(() => {
                    StartCheckPwd(mainInfoModel);
                });                
            }
            catch(Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
            }
            
            return res;

        }

        /// <summary>
        /// Supplies the initial page state. IsBtnEnable overwrites platPwd through ref, so the
        /// value read here survives only as a pre-fill. On a first run with no creditConfig.json,
        /// IsBtnEnable creates the file and returns an empty platPwd.
        /// </summary>
        public CefResponseMsg SellingLoading()
        {
            CefResponseMsg res = new CefResponseMsg();

            try
            {
                string platPwd = string.Empty;

                if (userconfigPlugin == null)
                {
                    this.userconfigPlugin = this.hostPlugin.UserConfigsManager;
                }

                if (userconfigPlugin != null)
                {
                    platPwd = userconfigPlugin.ReadConfigValueByPath<string>("JXTokenPlugin", "sysConfig.json", "$.platPwd", Host.DiskNo);
                }

                var btnEnable = IsBtnEnable(ref platPwd);

                // passwordKey pre-fills the stored device password or stays empty. btnEnable turns
                // false once today's useCount reaches 6.
                var model = new BuyerForHtmlModel()
                {
                    corpName = Host.CompanyName,

                    creditCode = Host.TaxNo,

                    passwordKey = isShowKeyPwdText(),

                    isShowPassword = true,

                    platPwd = platPwd,

                    btnEnable = btnEnable,
                };

                res.Data = model;
                res.Success = true;
            }
            catch(Exception ex)
            {
                this.Host.Logger?.Error("进项页面加载时异常" + ex.ToString());
                res.Success = false;
                res.CustomMsg = ex.ToString();
            }

            return res;
        }

        /// <summary>
        /// "ws" is matched exactly and changes both title and content. BX is matched
        /// case-insensitively and changes only the title, keeping the default content.
        /// </summary>
        public CefResponseMsg PageInfo()
        {
            var res = new CefResponseMsg();
            try
            {
                PageInfo info = new PageInfo();

                info.title = "示例金融";
                info.content = "此次上传数据仅用于对您资质审核，是否确认需要上传发票？";

                if(Host.Channel == "ws")
                {
                    info.title = "网商银行";
                    info.content = "此次上传数据仅用于网商贷额度评估，是否确认需要上传发票？";
                }
                else if (Host.Channel.ToUpper() == "BX")
                {
                    info.title = "票信宝";
                }


                res.Success = true;
                res.Data = info;
            }
            catch(Exception ex)
            {
                res.CustomMsg = ex.ToString();
                res.Success = false;
            }
            return res;
        }


        /// <summary>
        /// 获取右下角产品信息
        /// </summary>
        /// <returns></returns>
        public CefResponseMsg GetBottomProductInfo()
        {
            // The image is read from Addins\BwCreditrating\Third under the application start-up
            // folder and sent as base64. If the file is missing, img stays unset while title and
            // content are still filled.
            var res = new CefResponseMsg();

            var info = new BottomInfo();

            try
            {
                if (Host.Channel == "ws") //显示网商银行二维码
                {
                    string backPath = Application.StartupPath + "\\Addins\\BwCreditrating\\Third\\wsbank.png";

                    if (System.IO.File.Exists(backPath))
                    {
                        info.img = Basic.Util.ReadAndWriteConfigIni.GetBase64FromImage(backPath);
                    }

                    info.title = "网商银行";
                    info.content = "使用支付宝扫码继续申请贷款";
                }
                else
                {
                    string bitUrl = Application.StartupPath + "\\Addins\\BwCreditrating\\Third\\xwjk.png";
                    if (File.Exists(bitUrl))
                    {
                        info.img = Basic.Util.ReadAndWriteConfigIni.GetBase64FromImage(bitUrl);
                    }

                    info.title = "示例金融";
                    info.content = "继续申请贷款或了解其他产品请使用微信扫描此二维码";
                }

                res.Success = true;
                res.Data = info;
            }
            catch(Exception ex)
            {
                res.Success= false;
                res.CustomMsg = ex.ToString();
            }
            return res;
        }

        /// <summary>
        /// 通知金融发票完成上传
        /// </summary>
        public void FinishDataUpload()
        {
            // Sends operateType "2" with downUploadStatus "1" and the finish time. Errors are only
            // logged, never thrown, because GetUploadRate calls it directly and also passes it to
            // GetProcess as a callback. Each poll that reaches completion calls it again.
            try
            {
                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                var result = httpFinance.NoticeStatus(new NoticeAuth()
                {                  
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    downFinishTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    downUploadStatus = "1",
                    creditCode = Host.TaxNo,
                    operateType = "2"
                });

                if (result.Success)
                {
                    Host.Logger?.Info("通知金融发票完成上传");
                }
                else
                {
                    Host.Logger?.Error("通知金融发票完成上传失败，失败原因"+result.ErrorMessage);
                }
            }
            catch(Exception ex)
            {
                Host.Logger?.Error("通知金融发票完成上传时发生异常："+ex.ToString());
            }
        }
        #endregion
        #region 内部访问
        /// <summary>
        /// 通知金融进项校验结果
        /// </summary>
        /// <param name="data"></param>
        void NoticeToFinanceAboutBuyer(string data)
        {
            // data is "1" or "0" from StartCheckPwd and is sent as upUploadStatus with operateType
            // "2". A rejection is logged at Info level, and nothing is returned to the caller.
            try
            {
                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
                var result = httpFinance.NoticeStatus(new NoticeAuth()
                {
                    clientType = Host.Channel == "ws" ? "2" : (Host.Channel == "bx" ? "3" : "1"),
                    clientVersion = Host.Version,
                    upFinishTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    upUploadStatus = data,
                    creditCode = Host.TaxNo,
                    operateType = "2"
                });

                if (result.Success)
                {
                    Host.Logger?.Info("通知金融完成进项校验");
                }
                else
                {
                    Host.Logger?.Info("通知金融完成进项校验时发生错误" + result.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                Host?.Logger.Error("通知金融进项校验结果时发生异常" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取抽数进度
        /// </summary>
        /// <returns></returns>
        private string GetUploadRate(ref string restTime)
        {
            // invoiceAmount starts at -1 and extractCount at 0. GetProcess fills both through ref
            // and returns whether progress could be read. If it returns false, the result and
            // restTime stay empty strings. An exception yields "0%".
            string result = string.Empty;
            int invoiceAmount = -1;//发票总量
            int extractCount = 0; //成功抽取的发票数量

            ISyncDataPlugin syncPlugin = this.hostPlugin.SyncDataUtil;
            try
            {
                if (syncPlugin.GetProcess(ref invoiceAmount, ref extractCount, FinishDataUpload))
                {
                    Host.Logger.Info("发票总量为"+invoiceAmount+"成功上传"+ extractCount);
                    // A total of zero counts as complete: the method reports "100%" and "0分钟" and
                    // notifies finance at once.
                    if (invoiceAmount == 0)
                    {
                        FinishDataUpload();
                        restTime = "0分钟";
                        result = "100%";
                        Host.Logger.Info("没有获取到发票总量，默认通过");
                    }
                    else
                    {

                        // Estimates 120 invoices per minute, plus one, using integer division.
                        // Example: total 1000 and extracted 400 gives 600 / 120 = 5, plus 1, so
                        // "6分钟".
                        restTime = ((invoiceAmount - extractCount) / 120 + 1).ToString() + "分钟";

                        // Integer division, so the ratio is at least 1 only when extractCount
                        // reaches the total. Example: 1000 / 1000 gives 1, so "100%"; 999 / 1000
                        // gives 0, so the percentage branch runs.
                        if ((extractCount / invoiceAmount) >= 1)//已经传完
                        {
                            result = "100%";
                            FinishDataUpload();
                        }
                        else
                        {
                            // Truncating percentage: 400 * 100 / 1000 gives "40%", and 999 * 100 /
                            // 1000 gives "99%".
                            result = string.Format("{0}%", (extractCount * 100 / invoiceAmount));
                            if (result == currentRate)
                            {
                                retryCount++;
                            }
                            else
                            {
                                currentRate = result;
                                retryCount = 0;
                            }
                            // Forces completion when progress sits above 95% without changing. The
                            // first poll at a new value sets currentRate and resets the count.
                            // Each later identical poll adds one, so the 39th consecutive poll at
                            // "97%" reaches retryCount 38 (greater than 37) and reports "100%".
                            if ((((extractCount * 100) / invoiceAmount) > 95) && retryCount > 37)
                            {
                                result = "100%";
                                FinishDataUpload();
                            }
                        }
                    }
                }
                else
                {
                    Host.Logger.Info("获取抽数状态失败！");
                }
            }
            catch(Exception ex)
            {
                Host.Logger?.Error(ex);
                result = "0%";
            }
            return result;
        }

        /// <summary>
        /// 点击授权按钮时调用接口次数加1
        /// </summary>
        private void ClickCheckBtn()
        {
            // Reads this disk's useCount and adds one only while it is below 3. int.Parse throws
            // on a missing or non-numeric value, and there is no catch here.
            IUserConfigsManagerPlugin userconfigPlugin = this.hostPlugin.UserConfigsManager;

            var useCountStr = userconfigPlugin.ReadConfigValueByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", userconfigPlugin.Host.DiskNo);
            if (int.Parse(useCountStr) < 3)
            {
                userconfigPlugin.ReplaceByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", (int.Parse(useCountStr) + 1).ToString(), userconfigPlugin.Host.DiskNo);
            }
        }

        /// <summary>
        /// 获取图片地址
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        string GetImagePath(string imageName)
        {
            string value = string.Empty;
            var resHost = Path.Combine(PublicAppInfo.AppName.ToLower());
            value = Path.Combine(String.Format(@"http://{0}",resHost) ,"AddIns","{0}", "Third","{1}");
            value = string.Format(value, "BwCreditrating", imageName).Replace("\\","/");
            return value;
        }

        /// <summary>
        /// 身份证件密码校验（连接用户提供的密码）
        /// </summary>
        /// <param name="password"></param>
        CefResponseMsg CheckKeyPwd(string password)
        {
            CefResponseMsg res = new CefResponseMsg();

            try
            {
                // If no JXTokenPlugin is available, no check is made and res is returned as
                // constructed.
                IJXTokenPlugin jxTokenPlugin = this.hostPlugin.JXTokenPlugin;

                if(jxTokenPlugin != null)
                {
                    ActiveXResult result = jxTokenPlugin.CheckPassword(password);

                    if (!result.IsSuccess)
                    {
                        res.Success = false;
                        // The token plugin's error text is kept and a lock-risk warning is
                        // appended, so the page shows both.
                        res.CustomMsg = result.ErrMsg+"；该操作有锁盘风险，请核对密码后重新输入";
                    }
                    else
                    {
                        res.Success = true;
                    }
                }
               
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.CustomMsg = ex.ToString();
            }

            return res;

        }

        /// <summary>
        /// 实时返回认证结果
        /// </summary>
        /// <param name="status"></param>
        void NoticeReviewResult(string status)
        {
            // Pushes the asynchronous outcome to the page by calling the JS function
            // BwCreditrating_ReviewResult with upUploadStatus "1" for pass or "0" for fail. This
            // is the only way StartCheckPwd's result reaches the page.
            CefResponseMsg res = new CefResponseMsg();
            var model = new ReviewModel();
            model.upUploadStatus = status;

            res.Success = true;
            res.Data = model;

            PluginForm.CallBackJsFunction("BwCreditrating_ReviewResult", res);
        }

        /// <summary>
        /// 启动异步处理身份认证（买方）
        /// </summary>
        void StartCheckPwd(BuyerParamModel model)
        {
            // Runs on a task started by CheckPassword or on the timer's thread. All outcomes are
            // reported through logging, the JS callback and notice dialogs, because there is no
            // caller waiting for a return value.
            try
            {
                IHttpFinance httpFinance = this.hostPlugin.HttpFinance;

                IUserConfigsManagerPlugin useConfigsManager = this.hostPlugin.UserConfigsManager;
                var useCountStr = useConfigsManager.ReadConfigValueByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", useConfigsManager.Host.DiskNo);
                // Daily cap: once useCount exceeds 5, the timer stops and the flag clears. The
                // method then returns without calling the service and without notifying the page.
                if (int.Parse(useCountStr) > 5)
                {
                    RetryTimer.Stop();
                    isChecking = false;
                    return;
                }

                var result = httpFinance.CheckPassword(model);

                if (result.Success)
                {
                    Host.Logger?.Info("进项身份认证通过");

                    //上传认证成功的数据
                    Task.Factory.StartNew(() => {
                        DataBackForPurchases(model.password);
                    });

                    //存储平台密码
                    UpdatePlatPwd(model.password);


                    Task.Factory.StartNew(() =>
                    {
                        NoticeToFinanceAboutBuyer("1");

                    });

                    RetryTimer.Stop();
                    isChecking = false;

                    //实时返回结果给前端页面
                    NoticeReviewResult("1");

                }
                else
                {
                    // Every failure is reported to finance with "0" and bumps useCount by one,
                    // based on the value read at the start of this call.
                    Task.Factory.StartNew(() =>
                    {
                        NoticeToFinanceAboutBuyer("0");
                    });
                    if (int.Parse(useCountStr) < 6)
                    {
                        useConfigsManager.ReplaceByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", (int.Parse(useCountStr) + 1).ToString(), useConfigsManager.Host.DiskNo);
                    }

                    // When the service reports that today's token-error limit has been exceeded,
                    // the counter jumps to 6, so IsBtnEnable disables the button and the gate
                    // above stops further retries until the date changes.
                    if (result.ErrorMessage.Contains("当天已超过获取token错误次数"))
                    {
                        AddInterfaceUseCount();
                    }
                    // Code "00" is the only retried case. With a daily count starting at "0",
                    // failures read at counts 0 to 4 schedule an hourly retry. The failure read at
                    // 5 (the sixth attempt) is final: the page gets "0", a dialog is shown and the
                    // timer stops.
                    if (result.Code =="00")
                    {
                        if (int.Parse(useCountStr) == 5)
                        {
                            NoticeReviewResult("0");
                            RetryTimer.Stop();
                            isChecking = false;
                            NewNoticeForm("无法连接到税局进行身份认证，请您改天再试");
                        }
                        else
                        {
                            // Removing before adding keeps exactly one Elapsed subscription,
                            // however many times this branch runs, so each tick triggers one retry
                            // and not several.
                            this.RetryTimer.Elapsed -= new System.Timers.ElapsedEventHandler(RefreshStateTimer_Elapsed);
                            this.RetryTimer.Elapsed += new System.Timers.ElapsedEventHandler(RefreshStateTimer_Elapsed);

                            RetryTimer.Start();

                            isChecking = true;
                        }
                    }
                    else if (result.Code != "00")
                    {
                        // Any code other than "00" is final: the timer stops, the page gets "0",
                        // and a dialog message is chosen by code "02", code "05", a timeout text
                        // in the error, or otherwise the service's own message.
                        RetryTimer.Stop();

                        isChecking = false;

                        //实时返回结果给前端页面
                        NoticeReviewResult("0");

                        if (result.Code == "02")
                        {
                            NewNoticeForm("用户您好，请确认您的企业类型为一般纳税人且纳税级别为非D级企业，非以上企业跳过即可");
                        }
                        else if(result.Code=="05")
                        {
                            NewNoticeForm("增值税发票选择确认平台身份信息校验失败，当日访问受限，请明天再试或及时登录平台确认可使用");
                        }
                        else if (result.ErrorMessage.Contains("connect timed out"))
                        {
                            NewNoticeForm("服务器异常，请稍后再试");
                        }
                        else
                        {
                            NewNoticeForm(result.ErrorMessage);
                        }

                    }
                    Host.Logger?.Error("进项身份认证不通过，失败原因" + result.ErrorMessage + "错误代码：" + result.Code);
                }

            }
            catch(Exception ex)
            {
                Host.Logger?.Error("进项身份认证异常，原因" + ex.ToString());
            }
            
        }


        /// <summary>
        /// 购方认证成功回传数据到PC版大数据
        /// </summary>
        /// <param name="platPwd"></param>
        void DataBackForPurchases(string platPwd)
        {
            // Sends the tax number, disk number, product name and platform password after a
            // successful verification. There is no catch here, so an exception ends only the
            // background task that runs this method.
            IHttpFinance httpFinance = this.hostPlugin.HttpFinance;
            if (httpFinance != null)
            {
                var result = httpFinance.ExtractDataForPurchases(Host.TaxNo, Host.DiskNo, Host.ProductName, platPwd);
                if (result.Success)
                {
                    Host.Logger?.Info(String.Format("认证通过,税号:{0} 盘号:{1}  产品名称:{2}", Host.TaxNo, Host.DiskNo, Host.ProductName));
                }
                else
                {
                    Host.Logger?.Info("认证通过后通知服务端失败:" + result.ErrorMessage);
                }
            }
        }


        /// <summary>
        /// 平台密码存储
        /// </summary>
        /// <param name="pwd"></param>
        void UpdatePlatPwd(string pwd)
        {
            // Refreshes the cached config manager and saves the password under JXTokenPlugin's
            // sysConfig.json $.platPwd for this disk. SellingLoading and IsBtnEnable read it back
            // from there.
            try
            {
                this.userconfigPlugin = this.hostPlugin.UserConfigsManager;
                if (userconfigPlugin != null)
                {
                    userconfigPlugin.ReplaceByPath<string>("JXTokenPlugin", "sysConfig.json", "$.platPwd", pwd, Host.DiskNo);
                }
            }
            catch (Exception ex)
            {
                Host.Logger?.Error("存储平台密码异常" + ex);
            }
        }

        /// <summary>
        /// 弹出对话框提示
        /// </summary>
        /// <param name="message"></param>
        void NewNoticeForm(string message)
        {
            // Callers run on task or timer threads, so BeginInvoke moves form creation onto
            // PluginForm's UI thread without blocking the caller. The dialog gets PluginForm as
            // mainForm.
            this.PluginForm.BeginInvoke(new Action(() => {
                Frm_Notice frmNotice = new Frm_Notice();
                frmNotice.Msg = message;
                frmNotice.mainForm = this.PluginForm;
                frmNotice.Show();
            }));
        }

        /// <summary>
        /// 周期性发送验证请求，完成后停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshStateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each hourly tick repeats the whole check with the stored mainInfoModel.
            // StartCheckPwd itself decides whether to stop the timer or keep it running.
            StartCheckPwd(mainInfoModel);
        }

        /// <summary>
        /// Three cases. With no config file, it creates one holding today's date and count "0", and
        /// returns true with an empty platPwd. If the stored date is not today, it resets date and
        /// count and returns true. Otherwise it returns true only while useCount is below 6: "5"
        /// enables, "6" disables. Any exception, such as a non-numeric count, returns false.
        /// </summary>
        private bool IsBtnEnable(ref string platPwd)
        {
            bool isEnable = false;

            try
            {
                IUserConfigsManagerPlugin userconfigPlugin = this.hostPlugin.UserConfigsManager;

                var timeConfig = userconfigPlugin.ReadPluginConfig<HtmlConfigModel>("BwCreditrating", "creditConfig.json", userconfigPlugin.Host.DiskNo);

                if (timeConfig == null)
                {
                    timeConfig = new HtmlConfigModel();
                    timeConfig.useDate = DateTime.Now.ToString("yyyy-MM-dd");
                    timeConfig.useCount = "0";
                    userconfigPlugin.CreatePluginConfig<HtmlConfigModel>("BwCreditrating", "creditConfig.json", timeConfig, userconfigPlugin.Host.DiskNo);
                    isEnable = true;
                    platPwd = string.Empty;
                    
                }
                else
                {
                    var platPwdStr = userconfigPlugin.ReadConfigValueByPath<string>("JXTokenPlugin", "sysConfig.json", "$.platPwd", userconfigPlugin.Host.DiskNo);

                    // An empty useDate skips the reset and falls through to the count check. Dates
                    // are compared as local "yyyy-MM-dd" strings.
                    if (!string.IsNullOrEmpty(timeConfig.useDate) && timeConfig.useDate != DateTime.Now.ToString("yyyy-MM-dd"))
                    {
                        userconfigPlugin.ReplaceByPath<string>("BwCreditrating", "creditConfig.json", "$.useDate", DateTime.Now.ToString("yyyy-MM-dd"), userconfigPlugin.Host.DiskNo);
                        userconfigPlugin.ReplaceByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", "0", userconfigPlugin.Host.DiskNo);
                        isEnable = true;
                    }
                    else
                    {
                        isEnable = (int.Parse(userconfigPlugin.ReadConfigValueByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", userconfigPlugin.Host.DiskNo)) < 6);
                    }

                    // In both config-present branches platPwd receives the stored platform
                    // password, or an empty string when none is stored.
                    platPwd = string.IsNullOrEmpty(platPwdStr) ? string.Empty : platPwdStr;
                }
            }
            catch (Exception ex)
            {
                this.Host?.Logger.Error("读取智贷配置文件异常" + ex);
                isEnable = false;
            }

            return isEnable;

        }

        /// <summary>
        /// 调用接口次数设置为超限
        /// </summary>
        private void AddInterfaceUseCount()
        {
            IUserConfigsManagerPlugin userconfigPlugin = this.hostPlugin.UserConfigsManager;

            try
            {
                // Writes "6" directly, the value at which IsBtnEnable reports the button disabled
                // and StartCheckPwd's gate stops further attempts until the date changes.
                userconfigPlugin.ReplaceByPath<string>("BwCreditrating", "creditConfig.json", "$.useCount", "6", userconfigPlugin.Host.DiskNo);
            }
            catch(Exception ex)
            {
                this.Host?.Logger.Error("调用进项接口次数变化时异常" + ex.ToString());
            }          
        }


        /// <summary>
        /// 查询税控设备密码是否存在
        /// </summary>
        /// <returns></returns>
        private string isShowKeyPwdText()
        {
            // Returns the device password stored for this disk in JXTokenPlugin's sysConfig.json,
            // or an empty string when none is stored or reading fails. The cached userconfigPlugin
            // field is refreshed as a side effect.
            string keyPwd = string.Empty;
            try
            {
                this.userconfigPlugin = this.hostPlugin.UserConfigsManager;

                if (userconfigPlugin != null)
                {
                    string keyPwdConfig = userconfigPlugin.ReadConfigValueByPath<string>("JXTokenPlugin", "sysConfig.json", "$.keyPwd", Host.DiskNo);

                    keyPwd = string.IsNullOrEmpty(keyPwdConfig) ? keyPwd : keyPwdConfig;
                }

            }
            catch (Exception ex)
            {
                this.Host.Logger.Error(ex);
            }

            return keyPwd;
        }

        /// <summary>
        /// 获取税务机关代码
        /// </summary>
        private void GetTaxAuthorityCode()
        {
            // The disk helper is queried only when the host has no code yet. The result is stored
            // on Host, so later calls skip the lookup. If the lookup fails, CheckPassword falls
            // back to its literal areaCode.
            if (string.IsNullOrEmpty(Host.TaxAuthorityCode))
            {
                IJSDiskHelper jsdiskeHelper = this.hostPlugin.JSDiskHelper;

                try
                {
                    if (jsdiskeHelper != null)
                    {
                        Host.TaxAuthorityCode = jsdiskeHelper.GetTaxAuthorityCode();
                    }
                }
                catch (Exception ex)
                {
                    Host.Logger?.Error("获取税务机关代码时发生异常：" + ex.ToString());
                }
            }
        }
        #endregion
    }
}
