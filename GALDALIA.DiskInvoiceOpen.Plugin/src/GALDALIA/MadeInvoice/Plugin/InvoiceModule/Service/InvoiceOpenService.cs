/*
 * Issues an invoice over the disk channel and returns the invoice fields from the reply.
 * OpenInvoice first reserves the request's serial number in a static list of the latest 100. It
 * then checks the seller tax number and name against the currently registered disk, serializes the
 * request and reshapes it into a business/body/input envelope, and sends it. On success it copies
 * code, number, total, date and check codes from the reply, and posts the reply to a report
 * service on a background task. The serial list, HTTP helper and DiskApi are static and shared by
 * every call.
 */
namespace GALDALIA.MadeInvoice.Plugin.InvoiceModule.Service
{
    using GALDALIA.DiskInvoiceOpen.Plugin.InvoiceModule.Service;
    using GALDALIA.Plugin.Core;
    using GALDALIA.Plugin.Core.Utils.Net;
    using GALDALIA.Plugin.Entity.InvoiceOpen.Request;
    using GALDALIA.Plugin.Entity.InvoiceOpen.Response.Invoice;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using GALDALIA.Basic.Util.Utils;
    using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Api;
    using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Bean;
    using GALDALIA.Plugin.Entity.InvoiceModel;
    using System.Xml;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using GALDALIA.Plugin.Entity.NetworkChannel;
    class InvoiceOpenService
    {
        internal static Object Host;

        private static readonly ILogging log = LoggingManager.GetDefaultLogging();
        private static readonly IHttpSquareUitl http = new DefaultHttpSquareUitl();
        private static readonly DiskApi diskApi = new DiskApi(new DefaultDiskChannelPlugin());
        /// <summary>
        /// 每次开票会记录下最近开票的100个任务id，防止任务重复
        /// </summary>
        private static List<string> serialNumList = new List<string>();
        /// <summary>
        /// 开具发票
        /// </summary>
        /// <param name="invOpenRequest"></param>
        /// <returns></returns>
        public static InvoiceOpenResponse OpenInvoice(InvoiceOpenRequest invOpenRequest)
        {
            // These echoed fields are set first, so they are present in every response, including
            // failures.
            InvoiceOpenResponse invOpenResponse = new InvoiceOpenResponse();
            invOpenResponse.BuyerName = invOpenRequest.BuyerName;
            invOpenResponse.SerialNo = invOpenRequest.SerialNo;
            invOpenResponse.MethodCode = invOpenRequest.MethodCode;
            try
            {
                // The id is reserved here. A seller mismatch or a failed disk call releases it
                // again, so a corrected request may reuse it.
                bool result = RecordLatelySerialNum(invOpenRequest.SerialNo);
                // A serial number already in the recent list is refused before any disk call, so a
                // resubmitted request that succeeded is not issued twice.
                if (!result)
                {
                    invOpenResponse.Success = "0";
                    invOpenResponse.Message = "任务接口id重复";
                    return invOpenResponse;
                }

                string taxNo = invOpenRequest.SellerTaxNo;
                string taxName = invOpenRequest.SellerName;

                // The comparison is exact and case-sensitive; a null SellerTaxNo or SellerName
                // throws and is reported through the catch.
                var currentDiskInfo = DiskInfoRegisterService.CurrentUser;
                if (!taxNo.Equals(currentDiskInfo.DiskInfo.TaxNumber) || !taxName.Equals(currentDiskInfo.DiskInfo.TaxName))//请求入参是否符合
                {
                    invOpenResponse.Success = "0";
                    invOpenResponse.Message = "【销货单位识别号】或【销货单位名称】与税控盘信息不符。税控盘信息中【销货单位识别号】为" + currentDiskInfo.DiskInfo.TaxNumber + "，【销货单位名称】为"
                        + currentDiskInfo.DiskInfo.TaxName + "。";
                    ResumeSerialNum(invOpenRequest.SerialNo);
                    return invOpenResponse;
                }


                // The request is serialized first, and MakeOpenInvoiceXml moves its children under
                // input; the number of goods lines becomes the count attribute of fyxm.
                string xml = MakeOpenInvoiceXml(XmlUtil.XmlSerialize<InvoiceOpenRequest>(invOpenRequest), invOpenRequest.InvoiceDetailsList.Count);
                // Only the first 30 characters are searched for an encoding declaration; if none
                // is found, gbk is added after the version. A string shorter than 30 characters
                // skips this step.
                if (xml.Length >= 30 && xml.IndexOf("encoding", 0, 30) < 0)//补充编码声明
                {
                    xml = xml.Replace("version=\"1.0\"", "version=\"1.0\" encoding=\"gbk\"");
                }
                // The inner Replace removes whitespace between tags. The outer one expands
                // letter-named empty elements written with a space before "/>", so "<keypwd />"
                // becomes "<keypwd></keypwd>".
                string postXml = Regex.Replace(Regex.Replace(xml, @">\s+<", "><"), @"<([a-zA-Z]+) +/>", "<$1></$1>");
                log.Info(string.Format("请求报文：{0}", postXml));
                var resp = diskApi.DiskInvoke(postXml);
                log.Info(string.Format("响应报文：{0}", resp.ReturnXml));

                // ReturnMsg is copied whether or not the call succeeded, so a failure carries the
                // disk's message or DiskResponse's E001/E002 text.
                invOpenResponse.Message = resp.ReturnMsg;
                if (!resp.IsSuccess)
                {
                    ResumeSerialNum(invOpenRequest.SerialNo);
                    invOpenResponse.Success = "0";
                    return invOpenResponse;
                }
                invOpenResponse.Success = "1";
                // Success is set before reading. If a field node is missing, ReadInvoiceContent
                // throws and the catch rewrites the result as a failure.
                invOpenResponse = ReadInvoiceContent(resp.ReturnXml, invOpenResponse);
                
                //报盘行为，失败与否都不会影响业务逻辑
                Task.Factory.StartNew(() => {

                    // The lambda captures resp, so the report uses this same reply text;
                    // OpenInvoice does not wait for the task or observe its exceptions.
                    ReportInvoiceResult(resp.ReturnXml);
                });
                
                return invOpenResponse;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                invOpenResponse.Success = "0";
                invOpenResponse.Message = ex.Message;
                return invOpenResponse;
            }
        }
       
        /// <summary>
        /// 已读取的xml报文的那份报文
        /// </summary>
        /// <param name="returnXml"></param>
        public static void ReportInvoiceResult(string returnXml)
        {
            // Wraps the raw reply in CDATA under ROOT, together with the current disk's tax number
            // and name, and sends it with ReportInvoceData.
            StringBuilder postXML = new StringBuilder();
            postXML.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
            postXML.AppendLine("<ROOT>");
            postXML.Append("<TaxNo>").Append(DiskInfoRegisterService.CurrentUser.DiskInfo.TaxNumber).AppendLine("</TaxNo>");
            postXML.Append("<TaxpayerName>").Append(DiskInfoRegisterService.CurrentUser.DiskInfo.TaxName).AppendLine("</TaxpayerName>");
            postXML.Append("<BODY><![CDATA[").Append(returnXml).AppendLine("]]></BODY>");
            postXML.AppendLine("</ROOT>");


            ResultModel result = http.ReportInvoceData(postXML.ToString());
            // A failed report is only logged and is not retried.
            if (!result.Success)
            {
                log.Error($"上传报告数据时异常:{result.ErrorMessage},返回数据{result.ResultData}");
            }
        }

        /// <summary>
        /// 记录本次开票的任务id，防止任务id重复
        /// </summary>
        /// <param name="serialNum"></param>
        /// <returns></returns>
        public static bool RecordLatelySerialNum(string serialNum)
        {
            // The duplicate check is linear over at most 100 entries. Adding the 101st drops the
            // oldest: after ids 1 to 100, recording 101 removes 1, and 1 is then accepted again.
            if (serialNumList.Contains(serialNum))
            {
                return false;
            }
            else
            {
                serialNumList.Add(serialNum);
            }
            if (serialNumList.Count > 100)
            {
                serialNumList.RemoveAt(0);
            }
            return true;
        }

        /// <summary>
        /// 恢复记录的任务id
        /// </summary>
        /// <param name="serialNum"></param>
        public static void ResumeSerialNum(string serialNum)
        {
            // RecordLatelySerialNum keeps ids unique in the list, so one Remove clears the
            // reservation.
            if (serialNumList.Contains(serialNum))
            {
                serialNumList.Remove(serialNum);
            }
        }

        /// <summary>
        /// 拼接开票xml
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="goodsLineCount"></param>
        /// <returns></returns>
        private static string MakeOpenInvoiceXml(string xml, int goodsLineCount)
        {
            // The steps run in order: load the serialized request, copy its root's content into a
            // new input element, prepend keypwd, skpkl and skpbh, detach the old root, then wrap
            // input in body and business. Because each element is prepended, skpbh ends up first,
            // then skpkl, then keypwd.
            XmlDocument requestDoc = new XmlDocument();
            requestDoc.LoadXml(xml);
            XmlElement rootElement = requestDoc.DocumentElement;
            XmlElement inputElement = requestDoc.CreateElement("input");
            // Copying InnerXml re-parses the child markup under input. The old root is removed
            // later so that business can become the document's only element.
            inputElement.InnerXml = rootElement.InnerXml;//移动节点
            XmlElement keyElement = requestDoc.CreateElement("keypwd");
            inputElement.PrependChild(keyElement);
            XmlElement skpklElement = requestDoc.CreateElement("skpkl");
            inputElement.PrependChild(skpklElement);
            XmlElement skpbhElement = requestDoc.CreateElement("skpbh");
            // skpbh carries the current disk number, while keypwd and skpkl stay as empty
            // elements.
            skpbhElement.InnerText = DiskInfoRegisterService.CurrentUser.DiskNumber;
            inputElement.PrependChild(skpbhElement);
            requestDoc.RemoveChild(rootElement);

            XmlElement bodyElement = requestDoc.CreateElement("body");
            bodyElement.AppendChild(inputElement);

            // The first yylxdm element found becomes a yylxdm attribute on body, matching the body
            // form used by ImportRegCode, and the element itself is deleted.
            XmlNode yylxdmNode = bodyElement.SelectSingleNode("//yylxdm");
            if (yylxdmNode != null)//把操作类型转为属性
            {
                bodyElement.SetAttribute("yylxdm", yylxdmNode.InnerText);
                yylxdmNode.ParentNode.RemoveChild(yylxdmNode);
            }
            // fyxm gets count set to goodsLineCount; the cast assumes the match is an element.
            XmlNode fyxmNode = bodyElement.SelectSingleNode("//fyxm");
            if (fyxmNode!=null)
            {
                ((XmlElement)fyxmNode).SetAttribute("count", goodsLineCount.ToString());//添加明细行的属性
            }

            // business gets id FPKJ and is appended after the old root was removed, so it becomes
            // the new document element.
            XmlElement businessElement = requestDoc.CreateElement("business");
            businessElement.AppendChild(bodyElement);
            businessElement.SetAttribute("comment", "发票开具");
            businessElement.SetAttribute("id", "FPKJ");
            requestDoc.AppendChild(businessElement);

            return XmlUtil.ConvertXmlToString(requestDoc);
        }
        /// <summary>
        /// 从返回的报文中读发票内容
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static InvoiceOpenResponse ReadInvoiceContent(string xml, InvoiceOpenResponse resp)
        {
            // Empty reply text returns Success "0" with a message instead of throwing.
            if (string.IsNullOrEmpty(xml))
            {
                resp.Success = "0";
                resp.Message = "报文内容为空";
                return resp;
            }

             XmlDocument responseDoc = new XmlDocument();
            responseDoc.XmlResolver = null;
            responseDoc.LoadXml(xml);
            XmlElement rootElement = responseDoc.DocumentElement;


            // Each field comes from the first element of that name anywhere in the reply. A
            // missing element leaves node null and the next line throws, which OpenInvoice's catch
            // reports as a failure.
            XmlNode node = rootElement.SelectSingleNode("//fpdm");
            resp.InvoiceCode = node.InnerText;
            node = rootElement.SelectSingleNode("//fphm");
            resp.InvoiceNo = node.InnerText;
            node = rootElement.SelectSingleNode("//hjje");
            resp.InvoiceTotalPrice = node.InnerText;
            node = rootElement.SelectSingleNode("//kprq");
            resp.InvoiceDate = node.InnerText;
            node = rootElement.SelectSingleNode("//skm");
            resp.TaxControlCode = node.InnerText;
            node = rootElement.SelectSingleNode("//jym");
            resp.InvoiceCheckCode = node.InnerText;

            return resp;
        }
    }
}
