// Stands in for the tax control disk and its certificate token (the device drivers): one
// simulated disk whose identity, passwords, invoice types, limits and tax authority code come
// from Disk.json beside the host. It answers the XML messages the plug-ins send (ZCMDR, FPKJ)
// and the monitoring-data query, and keeps what they change in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using GALDALIA.Plugin.Entity.ActivexToken;
using GALDALIA.Plugin.Entity.HttpModel;
using GALDALIA.Plugin.Entity.InvoiceModel;
using Newtonsoft.Json;

namespace GALDALIA.Plugin.Core.Utils.Net
{
    public class DiskData
    {
        public string DiskNo, TaxNo, CompanyName, DiskType, InvoiceTypeCode, DiskPwd, KeyPwd, PlatPwd, TaxAuthorityCode, InvoiceCode, RegisterCode;
        public int InvoiceCount;
        public List<TaxRateModel> Limits;
    }

    public class DefaultDiskChannelPlugin : IDiskChannlePlugin, IBWDiskHelper, IJSDiskHelper, IJXTokenPlugin, IOpenInvoicePlugin
    {
        public static readonly DiskData Disk = JsonConvert.DeserializeObject<DiskData>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Disk.json")));

        public DiskInfo GetDiskMessage(string diskPwd)
        {
            return diskPwd == Disk.DiskPwd
                ? new DiskInfo { ReturnCode = "0", ReturnMsg = "成功", DiskNumber = Disk.DiskNo, TaxNumber = Disk.TaxNo, TaxName = Disk.CompanyName }
                : new DiskInfo { ReturnCode = "1", ReturnMsg = "税控盘口令错误" };
        }

        public string DiskInvoke(string requestXml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(requestXml);
            var id = doc.DocumentElement.GetAttribute("id");
            var input = doc.SelectSingleNode("/business/body/input");
            lock (Disk)
            {
                if (id == "ZCMDR")
                    return ImportRegCode(input?["zcmxx"]?.InnerText);
                if (id == "FPKJ")
                    return Issue(input);
            }
            return Reply(id, "1", "不支持的业务");
        }

        string ImportRegCode(string code)
        {
            if (string.IsNullOrEmpty(code))
                return Reply("ZCMDR", "1", "注册码为空");
            Disk.RegisterCode = code;
            return Reply("ZCMDR", "0", "成功");
        }

        /// <summary>
        /// Issues the invoice: the disk number must be this disk's, the type one it holds, and the
        /// sum of the lines within the type's single-invoice limit.
        /// </summary>
        string Issue(XmlNode input)
        {
            if (input?["skpbh"]?.InnerText != Disk.DiskNo)
                return Reply("FPKJ", "1", "税控盘编号不符");
            var type = input["fplxdm"]?.InnerText ?? "";
            var limit = Disk.Limits.FirstOrDefault(l => l.type == type);
            if (limit == null || !Disk.InvoiceTypeCode.Contains(type))
                return Reply("FPKJ", "1", "税控盘无此发票类型" + type);
            var total = input.SelectNodes("fyxm/group/je").Cast<XmlNode>().Sum(n => decimal.Parse(n.InnerText));
            if (total > decimal.Parse(limit.dzkpxe))
                return Reply("FPKJ", "1", "超过单张发票开票限额" + limit.dzkpxe);
            var number = (++Disk.InvoiceCount).ToString("D8");
            var date = DateTime.Now.ToString("yyyyMMddHHmmss");
            var hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(Disk.InvoiceCode + number + date + input.OuterXml));
            return Reply("FPKJ", "0", "成功", "fpdm", Disk.InvoiceCode, "fphm", number, "hjje", total.ToString("0.00"), "kprq", date,
                "skm", BitConverter.ToString(hash).Replace("-", ""), "jym", string.Concat(hash.Select(b => b % 10)));
        }

        public string SelectMonitoringData(string invoiceType)
        {
            var limit = Disk.Limits.FirstOrDefault(l => l.type == invoiceType);
            return limit == null ? Reply("JKSJCX", "1", "税控盘无此发票类型" + invoiceType)
                : Reply("JKSJCX", "0", "成功", "dzkpxe", limit.dzkpxe, "zsljxe", limit.zsljxe);
        }

        public string GetTaxAuthorityCode()
        {
            return Disk.TaxAuthorityCode;
        }

        public ActiveXResult CheckPassword(string password)
        {
            return password == Disk.KeyPwd ? new ActiveXResult { IsSuccess = true } : new ActiveXResult { ErrMsg = "证书口令错误" };
        }

        public void GetTaxRate(Action<string> callback)
        {
            callback(JsonConvert.SerializeObject(new TaxRateInfoModel { data = new TaxRateInfo { taxRate = Disk.Limits } }));
        }

        static string Reply(string id, string code, string msg, params string[] fields)
        {
            var xml = new StringBuilder($"<business id=\"{id}\"><body><output><returncode>{code}</returncode><returnmsg>{msg}</returnmsg>");
            for (int i = 0; i < fields.Length; i += 2)
                xml.Append($"<{fields[i]}>{fields[i + 1]}</{fields[i]}>");
            return xml.Append("</output></body></business>").ToString();
        }
    }
}
