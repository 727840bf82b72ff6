/*
 * Holds one LAN messaging client named after the logged-in user's display name and puts it on or
 * off line. Instance builds it only once GlobalUser.UserInfo is set and returns null before that,
 * so callers must check for null.
 */
using BaseData;
using IPMessenger;

namespace BaseUI
{
    /// <summary>
    /// 局域网消息（IP Messenger），有登录用户时才有
    /// </summary>
    public class LanMessageHelper
    {
        private static LanMessageHelper helper;

        public IpmClient ipmClient;

        private LanMessageHelper()
        {
            InitializeMain();
        }

        public static LanMessageHelper Instance()
        {
            if (helper == null && GlobalUser.UserInfo != null)
            {
                helper = new LanMessageHelper();
            }
            return helper;
        }

        /// <summary>
        /// 以登录用户的显示名建立客户端
        /// </summary>
        public void InitializeMain()
        {
            // Replaces any earlier client and throws NullReferenceException if no user is logged
            // in.
            ipmClient = new IpmClient(GlobalUser.UserInfo.ViewName);
        }

        /// <summary>
        /// 在局域网上线或下线
        /// </summary>
        public void InitializeLanConfig(bool isOnline)
        {
            if (isOnline)
            {
                ipmClient.Online();
            }
            else
            {
                ipmClient.OffLine();
            }
        }
    }
}
