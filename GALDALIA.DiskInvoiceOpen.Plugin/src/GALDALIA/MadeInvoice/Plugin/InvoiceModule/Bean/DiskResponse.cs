/*
 * Parses a disk reply string into a BaseResponse-derived result. parse stores the raw text, loads
 * it with external resolution turned off, and hands the root element to parseHeader, which fills
 * Id, ReturnCode, ReturnMsg and IsSuccess. Load errors are not thrown but become ReturnCode E001
 * with the exception message, and a missing returncode or returnmsg node becomes E002.
 */
using GALDALIA.Plugin.Entity.InvoiceModel;
using System;
using System.Xml;

namespace GALDALIA.MadeInvoice.Plugin.InvoiceModule.Bean
{
    class DiskResponse : BaseResponse
    {

        /// <summary>
        /// 解析报文头部
        /// </summary>
        /// <param name="root"></param>
        /// <param name="resp"></param>
        protected static void parseHeader(XmlElement root, BaseResponse resp)
        {
            // Fields are filled only when /business/body exists and the root has an id attribute;
            // otherwise the response keeps the values of a new instance.
            if (root.SelectSingleNode("/business/body") != null && root.GetAttributeNode("id") != null)
            {
                resp.Id = root.Attributes["id"].Value;

                // The output-level node is tried first and the body-level node second. The paths
                // are absolute, so a document whose root is not named business never matches.
                XmlNode node = root.SelectSingleNode("/business/body/output/returncode");
                //如果返回码为空，则尝试读取 /business/body/returncode
                if (node == null)
                {
                    node = root.SelectSingleNode("/business/body/returncode");
                    if (node == null)
                    {
                        resp.ReturnCode = "E002";
                        resp.ReturnMsg = "缺少returncode节点";
                        return;
                    }
                    else
                    {
                        resp.ReturnCode = node.InnerText;
                    }
                }
                else
                {
                    resp.ReturnCode = node.InnerText;
                }

                node = root.SelectSingleNode("/business/body/output/returnmsg");
                //如果返回信息为空，则尝试读取 /business/body/returnmsg
                if (node == null)
                {
                    node = root.SelectSingleNode("/business/body/returnmsg");
                    if (node == null)
                    {
                        // Setting E002 here overwrites a return code already read, so a reply that
                        // has a code but no message is not marked successful.
                        resp.ReturnCode = "E002";
                        resp.ReturnMsg = "缺少returnmsg节点";
                        return;
                    }
                    else
                    {
                        resp.ReturnMsg = node.InnerText;
                    }
                }
                else
                {
                    resp.ReturnMsg = node.InnerText;
                }
                // Only "0" (ReturnCodes.SUCCESS) and "00000000" mark success; Equals is exact, so
                // InnerText with surrounding whitespace does not match.
                if (resp.ReturnCode.Equals(ReturnCodes.SUCCESS)|| resp.ReturnCode.Equals("00000000"))
                {
                    resp.IsSuccess = true;
                }
            }
        }

        /// <summary>
        /// 解析返回的xml报文
        /// </summary>
        /// <param name="respxml"></param>
        /// <returns></returns>
        public static DiskResponse parse(String respxml)
        {
            DiskResponse resp = new DiskResponse();
            resp.ReturnXml = respxml;

            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(respxml);
                parseHeader(doc.DocumentElement, resp);
                return resp;
            }
            catch (Exception e)
            {
                // Null or empty respxml also ends here, because LoadXml throws on both.
                resp.ReturnCode = "E001";
                resp.ReturnMsg = "解析反馈xml报文失败，" + e.Message;
                return resp;
            }

        }
    }
}
