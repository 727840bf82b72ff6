/*
 * Thin wrapper that sends XML requests over a disk channel and turns the reply text into a
 * DiskResponse. ImportRegCode builds a fixed request with a gbk declaration and business id ZCMDR
 * around the given code. DiskInvoke forwards XML built by the caller without changing it, and
 * GetDiskMessage passes the password straight to the channel and returns its result as it comes.
 */
using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Bean;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Utils.Net;
using GALDALIA.Plugin.Entity.InvoiceModel;
using System.Text;

namespace GALDALIA.MadeInvoice.Plugin.InvoiceModule.Api
{
    class DiskApi
    {
        private IDiskChannlePlugin disk;
        public DiskApi(IDiskChannlePlugin disk)
        {
            this.disk = disk;
        }
        public DiskResponse ImportRegCode(string regCode)
        {
            StringBuilder postXML = new StringBuilder();
            postXML.AppendLine("<?xml version=\"1.0\" encoding=\"gbk\"?>");
            postXML.AppendLine("<business id=\"ZCMDR\" comment=\"注册码导入\">");
            postXML.AppendLine("<body yylxdm=\"1\">");
            postXML.AppendLine("<input>");
            postXML.Append("<zcmxx>").Append(regCode).AppendLine("</zcmxx>");
            postXML.AppendLine("</input>");
            postXML.AppendLine("</body>");
            postXML.AppendLine("</business>");

            // A reply that is not well-formed XML does not throw here; DiskResponse.parse turns it
            // into an E001 response.
            return DiskResponse.parse(disk.DiskInvoke(postXML.ToString()));
        }
        /// <summary>
        /// 获取注册的税控盘的信息
        /// </summary>
        /// <param name="diskPwd"></param>
        /// <returns></returns>
        public DiskInfo GetDiskMessage(string diskPwd)
        {
            return disk.GetDiskMessage(diskPwd);
        }
        public DiskResponse DiskInvoke(string postXml)
        {
            return DiskResponse.parse(disk.DiskInvoke(postXml));
        }
    }
}
