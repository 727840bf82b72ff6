// Stands in for the CCP SDK demo's error-code table: the text for the codes the IM replacement
// (CCP.CCPCall) reports and the client shows.
using System.Collections.Generic;

namespace CCPDemo_CSharp
{
    public static class CCErrorCode
    {
        private static readonly Dictionary<string, string> descs = new Dictionary<string, string>
        {
            { "171101", "登录账号为空" },
            { "171102", "接收者为空" },
        };

        /// <summary>The text for a code; "" for a code without one.</summary>
        public static string ErrorDesc(string code)
        {
            return descs.TryGetValue(code, out var desc) ? desc : "";
        }
    }
}
