// Stands in for the finance back end (credit authorisation, upload notices and the buyer identity
// check it relays to the tax platform): keeps each taxpayer's state in memory and checks the
// buyer's passwords against the simulated disk's taxpayer.
using System.Collections.Generic;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Utils.Net;
using GALDALIA.Plugin.Entity.CreditratingModel;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Stubs
{
    public class FinanceServer : IHttpFinance
    {
        readonly Dictionary<string, AuthResult> corps = new Dictionary<string, AuthResult>();

        public ResultModel GetStatus(CheckAuth auth)
        {
            return string.IsNullOrEmpty(auth.creditCode) ? Fail("缺少企业税号") : new ResultModel { Success = true, Model = Corp(auth.creditCode) };
        }

        public ResultModel NoticeStatus(NoticeAuth notice)
        {
            if (string.IsNullOrEmpty(notice.creditCode))
                return Fail("缺少企业税号");
            var corp = Corp(notice.creditCode);
            if (notice.upUploadStatus != null)
                corp.upUploadStatus = notice.upUploadStatus;
            return new ResultModel { Success = true };
        }

        public ResultModel AskForAuth(AuthType auth)
        {
            if (string.IsNullOrEmpty(auth.creditCode))
                return Fail("缺少企业税号");
            var corp = Corp(auth.creditCode);
            corp.corpName = auth.corpName;
            corp.authStatus = auth.authType;
            return new ResultModel { Success = true };
        }

        public ResultModel CheckPassword(BuyerParamModel buyer)
        {
            var disk = DefaultDiskChannelPlugin.Disk;
            if (buyer.buyerTaxNo != disk.TaxNo || buyer.taxPlateId != disk.KeyPwd || buyer.password != disk.PlatPwd)
                return new ResultModel { Code = "05", ErrorMessage = "身份信息校验失败" };
            return new ResultModel { Success = true };
        }

        public ResultModel ExtractDataForPurchases(string taxNo, string diskNo, string productName, string platPwd)
        {
            if (string.IsNullOrEmpty(platPwd))
                return Fail("缺少平台密码");
            return Corp(taxNo).authStatus == "1" ? new ResultModel { Success = true } : Fail("企业未授权");
        }

        AuthResult Corp(string creditCode)
        {
            lock (corps)
            {
                if (!corps.TryGetValue(creditCode, out var corp))
                    corps[creditCode] = corp = new AuthResult { creditCode = creditCode, authStatus = "0", upUploadStatus = "0" };
                return corp;
            }
        }

        static ResultModel Fail(string message)
        {
            return new ResultModel { ErrorMessage = message };
        }
    }
}
