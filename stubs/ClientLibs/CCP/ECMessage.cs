// Stands in for the CCP IM SDK's message, connection-state and sign-in settings types.
namespace CCP
{
    public class ECMessage
    {
        public string msgId;
        public string sender;
        public string receiver;
        /// <summary>milliseconds since 1970-01-01 UTC</summary>
        public string dateCreated;
        /// <summary>for an operation notice: the id of the message it concerns</summary>
        public string userDataMsgId;
        public int sessionType;
        public int msgType;
        /// <summary>UTF-8 text</summary>
        public byte[] msgContent;
        public byte[] userData;
    }

    public enum ECConnectStateCode
    {
        ConnectFailed,
        AccountLogout,
    }

    public class ECConnectState
    {
        public ECConnectStateCode code;
        public int reason;
    }

    public class ConfigInfo
    {
        public string username;
    }
}
