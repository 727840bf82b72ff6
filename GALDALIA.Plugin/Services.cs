using System;
using System.Collections.Generic;
using GALDALIA.Plugin.Entity.ActivexToken;
using GALDALIA.Plugin.Entity.BuriedPoint;
using GALDALIA.Plugin.Entity.CreditratingModel;
using GALDALIA.Plugin.Entity.HttpModel;
using GALDALIA.Plugin.Entity.InvoiceModel;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Plugin.Core
{
    /// <summary>
    /// The finance back end: authorisation state and the buyer identity check.
    /// </summary>
    public interface IHttpFinance
    {
        ResultModel GetStatus(CheckAuth auth);
        ResultModel NoticeStatus(NoticeAuth notice);
        ResultModel AskForAuth(AuthType auth);
        ResultModel CheckPassword(BuyerParamModel buyer);
        ResultModel ExtractDataForPurchases(string taxNo, string diskNo, string productName, string platPwd);
    }

    public interface IHttpUserCenterUtil
    {
        ResultModel UploadAuthorizationInfo(List<InvocieLimitInfo> limits);
    }

    /// <summary>
    /// The UI-config server; Model is an object[] of Dictionary&lt;string, object&gt;.
    /// </summary>
    public interface IHttpServerHelper
    {
        ResultModel GetUIElementsConfig(string taxNo, string channel, string channelcode, string productName);
    }

    public interface IBuriedPoint
    {
        void PostBuriedPointInfo(ClickEventEnum clickEvent, object data, string remark);
    }

    /// <summary>
    /// Extracts the invoices from the disk and uploads them.
    /// </summary>
    public interface ISyncDataPlugin
    {
        void ImmSyncData();
        bool GetProcess(ref int invoiceAmount, ref int extractCount, Action onFinished);
    }

    public interface IBWDiskHelper
    {
        string SelectMonitoringData(string invoiceType);
    }

    public interface IJSDiskHelper
    {
        string GetTaxAuthorityCode();
    }

    public interface IJXTokenPlugin
    {
        ActiveXResult CheckPassword(string password);
    }

    /// <summary>
    /// Calls back with the TaxRateInfoModel JSON before GetTaxRate returns.
    /// </summary>
    public interface IOpenInvoicePlugin
    {
        void GetTaxRate(Action<string> callback);
    }
}

namespace GALDALIA.Plugin.Core.Utils.Net
{
    public interface IDiskChannlePlugin
    {
        string DiskInvoke(string requestXml);
        DiskInfo GetDiskMessage(string diskPwd);
    }

    public interface IHttpSquareUitl
    {
        ResultModel ReportInvoceData(string xml);
    }
}
