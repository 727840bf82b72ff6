// Stands in for the CCP IM SDK's callback interfaces: the methods of BaseUI.MessageHelper that the
// IM replacement (CCP.CCPCall) calls back.

namespace CCP
{
    public interface ILoginInterface
    {
        void onConnected();
        void onConnectError(ECConnectState reason);
    }

    public interface IInstantMsgInterface
    {
        void onFinishedPlaying(string VoipOrGroupid);
        void onReceiveInstanceTextMessage(ECMessage message);
        void onSendInstanceReportMessage(int reason, ECMessage message);
        void onWithDrawMessage(uint matchKey, int reason);
    }

    public interface IGroupManagerMessageInterface
    {
    }
}
