/*
 * Gathers the host's invoice types and their limits, requires type "026" to be among them, and
 * uploads the limits to the user center. It then builds an authorization URL that carries the
 * host's seller details as URL-encoded JSON and opens that URL in a browser. WPHAuthorization
 * drives the flow and returns a CefResponseMsg whose ErrorCode shows which step stopped it.
 * CheckInvoice gets the limits either from the invoice plugin's tax-rate callback or by querying
 * the disk once per three-character type code. The static invoiceTypes list is shared by all
 * instances and filled by TaxRateList; CheckInvoice skips any code it holds.
 */
using System;
using System.Collections.Generic;
using GALDALIA.Authorization.Plugin.Models;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity;
using GALDALIA.Plugin.Entity.CefModel;
using Newtonsoft.Json;
using GALDALIA.Basic.Util.Utils;
using System.Web;
using System.Xml;
using GALDALIA.Plugin.Entity.HttpModel;

namespace GALDALIA.Authorization.Plugin
{
    [PluginExport(Name = "Authorization",Sort =0, State = 0)]
    public class AuthorizationUtil : CefPagePlugin
    {
        /// <summary>
        /// Only TaxRateList sets this, and being static it is shared across instances.
        /// </summary>
        static bool isCheckTax=false;
        static List<string> invoiceTypes = new List<string>();
        public CefResponseMsg WPHAuthorization()
        {

            CefResponseMsg cefMsg = new CefResponseMsg();
            try
            {
                AuthModel model = new AuthModel();

                model.DiskNo = Host.DiskNo;
                model.TaxRegisterNo = Host.TaxNo;
                model.SellerName = Host.CompanyName;
                List<InvocieLimitInfo> limits = new List<InvocieLimitInfo>();
                // Each entry from CheckInvoice becomes one limit record tagged with the host's
                // disk and tax numbers, with dzkpxe going to AmountLimit and zsljxe to TotalLimit.
                TaxRateInfo result = CheckInvoice(false);
                bool isCheckA = false;
                foreach (var item in result.taxRate)
                {
                    if (item.type=="026")
                    {
                        isCheckA = true;
                    }
                    limits.Add(new InvocieLimitInfo() { DiskNo = Host.DiskNo, TaxNo = Host.TaxNo, InvoiceType=item.type ,AmountLimit=item.dzkpxe
                    ,TotalLimit=item.zsljxe});
                }
                // Returns 2001 before any upload when no entry has type "026", which includes the
                // case where CheckInvoice returns no entries.
                if (!isCheckA)
                {
                    cefMsg.Success = false;
                    cefMsg.ErrorCode = 2001;
                    return cefMsg;
                }
                IHttpUserCenterUtil userCenter = ((dynamic)Host).UserCenter;
                // The limits are uploaded before the URL is built, so a failed upload (2003) means
                // no browser is opened.
                var checkResult = userCenter.UploadAuthorizationInfo(limits);
                if (checkResult.Success == false)
                {
                    cefMsg.Success = false;
                    cefMsg.ErrorCode = 2003;
                    return cefMsg;
                }
                var jsonData = JsonConvert.SerializeObject(model);

                Host.Logger?.Info($"电商授权未编码参数：{jsonData}");

               

                var url = GetAuthorizationUrl(jsonData);

                Host.Logger?.Info($"电商授权完整跳转链接：{url}");

                // An empty URL means no AuthUrl is configured, so 2002 is returned and no browser
                // is opened.
                if (string.IsNullOrEmpty(url))
                {
                    cefMsg.Success = false;

                    cefMsg.ErrorCode = 2002;
                    return cefMsg;
                }

               

                Console.WriteLine("自动跳转url：" +url);

                BrowerUtil.OpenBrowerUrl(url);

                cefMsg.Success = true;

                return cefMsg;
            }
            catch (Exception ex)
            {
                Host.Logger.Error($"唯品会跳转异常", ex);
                // Any exception from the steps above, including XML parsing and plugin calls, ends
                // here with code 3.
                cefMsg.ErrorCode = 3;
                cefMsg.Success = false;
                return cefMsg;
            }
        }

        /// <summary>
        /// Adds each type from the JSON reply that is not already in the static invoiceTypes list,
        /// so repeated calls keep the codes unique; isCheckTax is set even when the reply has no
        /// data.
        /// </summary>
        private void TaxRateList(string taxRate)
        {
            TaxRateInfoModel result = JsonConvert.DeserializeObject<TaxRateInfoModel>(taxRate);
            if (result != null && result.data != null && result.data.taxRate != null)
            {
                foreach (var item in result.data.taxRate)
                {
                    if (!invoiceTypes.Contains(item.type))
                    {
                        invoiceTypes.Add(item.type);
                    }
                }
            }
            isCheckTax = true;
        }
       
        /// <summary>
        /// 调取税控获取开票信息
        /// </summary>
        /// <returns></returns>
        TaxRateInfo CheckInvoice(bool isInit=false)
        {
            TaxRateInfo invoiceTypeInfo = new TaxRateInfo();
            // For disk type "2" the limits come from the invoice plugin. The lambda writes into
            // the captured invoiceTypeInfo, so the returned object holds the plugin's data only if
            // the callback has run by the time GetTaxRate returns.
            if (Host.DiskType == "2")
            {
                IOpenInvoicePlugin openInvoice = pluginDynamic.OpenInvoice;
                openInvoice.GetTaxRate((result) =>
                {
                    var taxInfo = JsonConvert.DeserializeObject<TaxRateInfoModel>(result);
                    invoiceTypeInfo = taxInfo.data;
                });

                return invoiceTypeInfo;
            }

            // With no type codes, the empty TaxRateInfo is returned, and WPHAuthorization then
            // stops with 2001.
            if (string.IsNullOrEmpty(Host.InvoiceTypeCode))
            {
                return invoiceTypeInfo;
            }

            
            // Codes are three characters each, so "004007026" yields "004", "007" and "026"; the
            // integer division drops any trailing partial code, as in a ten-character string.
            for (int i = 0; i < Host.InvoiceTypeCode.Length / 3; i++)
            {
                string invoiceType = Host.InvoiceTypeCode.Substring(3 * i, 3);
                
                    //税控对应的发票类型
                    if (!invoiceTypes.Contains(invoiceType))
                    {
                        // This code is not in invoiceTypes; a limit whose XML node is missing
                        // stays an empty string.
                        var dzkpxe = string.Empty;
                        var zsljxe = string.Empty;

                        IBWDiskHelper bwDisk = pluginDynamic.BWDisk;
                        string messageResult = bwDisk.SelectMonitoringData(invoiceType);

                        XmlDocument xmldoc = new XmlDocument();
                        // Setting XmlResolver to null keeps LoadXml from resolving external
                        // entities or DTDs in the disk's reply.
                        xmldoc.XmlResolver = null;
                        xmldoc.LoadXml(messageResult);
                        XmlNode out_putNode = xmldoc.SelectSingleNode("//body/output/dzkpxe");
                        if (out_putNode != null)
                        {
                            dzkpxe = out_putNode.InnerText;
                        }

                        out_putNode = xmldoc.SelectSingleNode("//body/output/zsljxe");
                        if (out_putNode != null)
                        {
                            zsljxe = out_putNode.InnerText;
                        }
                        

                        TaxRateModel taxRateModel = new TaxRateModel() { type = invoiceType, dzkpxe = dzkpxe, zsljxe = zsljxe };
                        invoiceTypeInfo.taxRate.Add(taxRateModel);
                }
            }
          
            
           
            return invoiceTypeInfo;
        }


        /// <summary>
        /// 获取授权链接地址
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        string GetAuthorizationUrl(string jsonData)
        {
            // UrlEncode turns {"a":"b c"} into %7b%22a%22%3a%22b+c%22%7d, using lowercase hex and
            // + for spaces, so the JSON fits in one query value.
            var encodingJosnData = HttpUtility.UrlEncode(jsonData, System.Text.Encoding.UTF8);

            var url = string.Empty;
            //获取配置文件下的Url
            IConfigsManagerPlugin configsManager = pluginDynamic.SysConfigsManager;
            // Reads the AuthUrl property of AuthorizationConf.json under the Authorization
            // configuration area.
            url = configsManager.ReadConfigValueByPath<string>("Authorization", "AuthorizationConf.json", "$.AuthUrl");
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            // AuthInfoJson is the only query parameter added, joined to the configured address
            // with '?'.
            url += "?AuthInfoJson=" + encodingJosnData;



            return url;
        }
    }
}
