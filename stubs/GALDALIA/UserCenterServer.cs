// Stands in for the user centre: keeps the invoice limits each taxpayer uploads for the
// e-commerce authorisation, refusing a list with a missing tax number or limit.
using System.Collections.Generic;
using System.Linq;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.HttpModel;
using GALDALIA.Plugin.Entity.NetworkChannel;

namespace GALDALIA.Stubs
{
    public class UserCenterServer : IHttpUserCenterUtil
    {
        readonly Dictionary<string, List<InvocieLimitInfo>> limits = new Dictionary<string, List<InvocieLimitInfo>>();

        public ResultModel UploadAuthorizationInfo(List<InvocieLimitInfo> list)
        {
            if (list.Count == 0 || list.Any(l => string.IsNullOrEmpty(l.TaxNo) || !decimal.TryParse(l.AmountLimit, out _)))
                return new ResultModel { ErrorMessage = "开票限额信息不完整" };
            lock (limits)
                limits[list[0].TaxNo] = list;
            return new ResultModel { Success = true };
        }
    }
}
