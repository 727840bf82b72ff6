// Stands in for the report-upload server: keeps each issued-invoice report (seller tax number and
// the disk's reply) in memory, refusing a report without them.
using System.Collections.Generic;
using System.Xml;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Plugin.Core.Utils.Net
{
    public class DefaultHttpSquareUitl : IHttpSquareUitl
    {
        readonly List<string> reports = new List<string>();

        public ResultModel ReportInvoceData(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var taxNo = doc.SelectSingleNode("/ROOT/TaxNo")?.InnerText;
            var body = doc.SelectSingleNode("/ROOT/BODY")?.InnerText;
            if (string.IsNullOrEmpty(taxNo) || string.IsNullOrEmpty(body))
                return new ResultModel { ErrorMessage = "报告数据不完整", ResultData = xml };
            lock (reports)
                reports.Add(taxNo + " " + body);
            return new ResultModel { Success = true, ResultData = reports.Count.ToString() };
        }
    }
}
