/*
 * Connects the CCP messaging SDK to the desktop UI by acting as the SDK's callback target and
 * passing each event on. Received text messages, send failures and group notices are raised
 * through NewMsgEvent. Operate-notice messages and withdraw results are pushed straight into the
 * main Formium window as JavaScript calls. Connect and disconnect callbacks update
 * GlobalUser.IsOnline, the main form's online indicator and the LAN client. Callers must run
 * IntializeCCP before LoginCCP so that login and message callbacks reach the single shared
 * instance; the operate-notice subscription is made separately, once, in the static constructor.
 */
using BaseData;
using CCPDemo_CSharp;
using ChatServer_CS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using CCP;
using NetDimension.NanUI;
using syridex;

namespace BaseUI
{
    /// <summary>
    /// Implements the SDK's instant message, login and group management interfaces; with a private
    /// constructor, the static constructor creates the only instance.
    /// </summary>
    public class MessageHelper : CCP.IInstantMsgInterface, CCP.ILoginInterface, CCP.IGroupManagerMessageInterface
    {
        /// <summary>
        ///未读消息数
        /// </summary>
        public static int NoReadMsgCount = 0;

        /// <summary>
        /// 声明委托
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msgModel"></param>
        /// <param name="gorupNoticeType"></param>
        public delegate void MsgEventHandler(NewMsgType type, object msgModel, GroupNoticeType gorupNoticeType = GroupNoticeType.None);
        /// <summary>
        /// 定义委托变量（若委托变量为空，则没有任何响应）
        /// 接收新消息
        /// </summary>
        public event MsgEventHandler NewMsgEvent;

        #region 单例
        /// <summary>
        /// The only instance, created in the static constructor and handed out by Instance.
        /// </summary>
        private static readonly MessageHelper msgHelper;
        private MessageHelper() { }
        /// <summary>
        /// Runs once per process, on first use of the class, so the operate-notice handler is
        /// attached exactly once and does not depend on IntializeCCP being called.
        /// </summary>
        static MessageHelper()
        {
            msgHelper = new MessageHelper();
            CCPCall.instance.ReceiveOpreateNoticeMessageEvent += Instance_ReceiveOpreateNoticeMessageEvent;
        }

        /// <summary>
        /// Turns an operate-notice message into a MsgModel and passes it to the page. Unlike
        /// onReceiveInstanceTextMessage, it takes MsgId from userDataMsgId and also fills MsgType.
        /// </summary>
        private static void Instance_ReceiveOpreateNoticeMessageEvent(ECMessage message)
        {
            MsgModel mmsg = new MsgModel()
            {
                SendId = message.sender,
                ReceiveId = message.receiver,
                Date = AppUtility.ConvertStringToDateTime(message.dateCreated).ToString("yyyy-MM-dd HH:mm:ss"),
                MsgId = message.userDataMsgId,
                SessionType = message.sessionType,
                MsgContent = CCPCall.Utf8ByteToDefaultString(message.msgContent),
                UserData = CCPCall.Utf8ByteToDefaultString(message.userData),
                MsgType = (int)message.msgType,
            };
            var formium = SingleForm.MainFrom as Formium;
            // The JSON is embedded in a single-quoted JavaScript string, so backslashes are
            // doubled first and quotes escaped second. Reversing the order would double the
            // backslash added before each quote; with this order, a'b\c becomes a\'b\\c.
            var json = JsonConvert.SerializeObject(mmsg).Replace("\\", "\\\\").Replace("'", "\\'");
            formium.ExecuteJavascript($"onReceiveOperateNoticeMsg('{json}')");
        }

        /// <summary>
        /// Always returns the instance built in the static constructor, never a new one.
        /// </summary>
        public static MessageHelper Instance
        {
            get
            {
                return msgHelper;
            }
        }

        #endregion

        #region 发送即时消息
        /// <summary>
        /// 设置代理
        /// </summary>
        public void SetProxy()
        {
            SysConfigModel configModel = SysConfig.GetSysConfig();
            // Only manager clients set a proxy; other client types leave the SDK's proxy settings
            // as they are.
            if (configModel.clientType == ClientType.manager)
            {
                CCPCall.instance.SetProxy(0, configModel.StationAddress.Split(':')[0], MdConvert.ToInt32(configModel.StationAddress.Split(':')[1], 0), "", "");
            }

        }

        /// <summary>
        /// Sets the proxy and registers this object for login and instant message callbacks; it
        /// must come before LoginCCP, or callbacks raised during login would not reach this class.
        /// </summary>
        public void IntializeCCP()
        {
            //设置代理
            Instance.SetProxy();
            //设置委托
            CCPCall.instance.loginInterface = this;
            CCPCall.instance.instantmsgInterface = this; //即时接收消息事件回调接口
        }

        public string LoginCCP(bool IsReConn = false)
        {
            // The SDK logs in with the current user's numeric id as its username, so
            // GlobalUser.UserInfo must already be loaded.
            CCPCall.instance.configInfo.username = GlobalUser.UserInfo.UserID.ToString();
            var result = CCPCall.instance.LoginCCP();
            // IsReConn changes only the log text; the SDK result is returned unchanged in both
            // cases.
            if (IsReConn)
            {
                AppUtility.WriteLog("CCPLogin", "重新连接 " + result);
            }
            else
            {
                AppUtility.WriteLog("CCPLogin", "登录返回 " + result);
            }
            return result;
        }

        /// <summary>
        /// 语音是否播放完成回调接口
        /// </summary>
        public void onFinishedPlaying(string VoipOrGroupid)
        {
            // Passes the finished voice's id to GlobalDelegate so the UI can stop showing it as
            // playing.
            GlobalDelegate.Instance.StopPlayVoice(VoipOrGroupid);
        }
        /// <summary>
        /// 即时消息接收附件类消息回调接口
        /// </summary>
        /// <param name="message"></param>
        public void onReceiveInstanceAttachMessage(ECMessage message)
        {

        }
        /// <summary>
        /// 即时消息接收文本类消息回调接口
        /// </summary>
        /// <param name="message"></param>
        public void onReceiveInstanceTextMessage(ECMessage message)
        {
            // Dates are normalised to yyyy-MM-dd HH:mm:ss, and content and user data are decoded
            // from UTF-8 bytes before being handed to subscribers.
            MsgModel msgModel = new MsgModel
            {
                SendId = message.sender,
                ReceiveId = message.receiver,
                Date = AppUtility.ConvertStringToDateTime(message.dateCreated).ToString("yyyy-MM-dd HH:mm:ss"),
                MsgId = message.msgId,
                SessionType = message.sessionType,
                MsgContent = CCPCall.Utf8ByteToDefaultString(message.msgContent),
                UserData = CCPCall.Utf8ByteToDefaultString(message.userData),
            };
            // Raised as NormalMsg; with no subscriber attached the message is dropped.
            NewMsgEvent?.Invoke(NewMsgType.NormalMsg, msgModel);
        }

        /// <summary>
        /// 语音录制时返回的振幅
        /// </summary>
        public void onRecordingAmplitude(double amplitude, string VoipOrGroupid)
        {
        }
        /// <summary>
        /// 语音录制超时回调接口
        /// </summary>
        /// <param name="ms">已录制语音时长</param>
        public void onRecordingTimeOut(int ms, string VoipOrGroupid)
        {
        }
        /// <summary>
        /// 即时消息附件类消息发送进度和结果通知
        /// </summary>
        /// <param name="reason">错误码；0：正确，非0：错误；对于MIME类消息，发送成功不代表自己发布的个性资料、头像等所有用户在MIME服务器的全部个性文件下载完成，具体见ECInstanceMsg.OnReceiveMsg通知下载附件类文件后的状态</param>
        /// <param name="msg"></param>
        public void onSendInstanceAttachMessage(int reason, ECMessage msg)
        {
        }
        /// <summary>
        /// 即时消息回执结果回调通知
        /// </summary>
        /// <param name="reason">错误码；200：正确，其他：错误</param>
        /// <param name="message"></param>
        public void onSendInstanceReportMessage(int reason, ECMessage message)
        {
            // The feedback payload is a list of message id, error text and receiver, in that
            // order, which subscribers read by position.
            string strError = "";
            List<object> data = new List<object>();
            data.Add(message.msgId);
            // These two codes are reported as the user being muted by an administrator. Any other
            // code except 200 uses the CCErrorCode description, or a generic "send failed, click
            // to resend" text if the description is blank.
            if (reason == 580010 || reason == 560073)
            {
                strError = "你已经被管理员禁言！";
            }
            else if (200 != reason)
            {
                strError = string.IsNullOrWhiteSpace(CCErrorCode.ErrorDesc(reason.ToString())) ? "发送消息失败，点击重发！" : CCErrorCode.ErrorDesc(reason.ToString());
            }
            // Only failures raise MsgFeedBack; reason 200 leaves strError empty and nothing is
            // raised. For example, reason 580010 raises [msgId, "你已经被管理员禁言！", receiver].
            if (!string.IsNullOrWhiteSpace(strError))
            {
                data.Add(strError);
                data.Add(message.receiver);
                NewMsgEvent?.Invoke(NewMsgType.MsgFeedBack, data);
            }
        }

        public void onWithDrawMessage(uint matchKey, int reason)
        {
            // The default text is a generic withdraw failure; 580033 replaces it with the
            // two-minute limit message.
            string errorMsg = "撤回消息失败";
            if (reason == 580033)
            {
                errorMsg = "撤回消息失败,只能撤回2分钟之内的消息";
            }
            var formium = SingleForm.MainFrom as Formium;
            // The page receives the match key, 1 only when reason is 200 and 0 otherwise, and the
            // error text, which is passed even on success. Reason 580033 gives
            // onWithDrawMsg(key,0,'撤回消息失败,只能撤回2分钟之内的消息').
            formium.ExecuteJavascript($"onWithDrawMsg({matchKey},{(reason == 200 ? 1 : 0)},'{errorMsg}')");
        }

        /// <summary>
        /// 连接成功回调通知
        /// </summary>
        public void onConnected()
        {
            // On connect, the LAN client goes online first, then the global flag and the main
            // form's indicator are set to online before logging.
            LanMessageHelper.Instance()?.ipmClient.Online();
            GlobalUser.IsOnline = true;
            (SingleForm.MainFrom as Main).SwitchOnlineState(1);
            AppUtility.WriteLog("CCPLogin", "登录成功");
        }

        /// <summary>
        /// Raised from onConnectError with the human-readable reason string as the sender argument
        /// and empty event args.
        /// </summary>
        public event EventHandler ConnError;

        /// <summary>
        /// 断开连接回调通知
        /// </summary>
        /// <param name="reason"></param>
        public void onConnectError(ECConnectState reason)
        {
            // The client is marked offline in the global flag, the UI and the LAN client before
            // the reason is worked out.
            GlobalUser.IsOnline = false;
            (SingleForm.MainFrom as Main).SwitchOnlineState(0);
            // This text applies only when the state code is AccountLogout, meaning the account
            // signed in elsewhere; every other code is replaced by the CCErrorCode description.
            string ReasonDesc = "您的账号在其他地方已登录。";
            LanMessageHelper.Instance()?.ipmClient.OffLine();
            if (reason.code != ECConnectStateCode.AccountLogout)
            {
                ReasonDesc = CCErrorCode.ErrorDesc(reason.reason.ToString());
            }
            else
            {
                // With no debugger attached, the kick-off dialog is shown modally on the main
                // form's thread. Control.Invoke waits for it to close, so the log entry and
                // ConnError come only after the user dismisses the dialog.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    SingleForm.MainFrom.Invoke(new Action(delegate
                    {
                        new KickOffMessage().ShowDialog();
                    }));
                }
            }
            AppUtility.WriteLog("CCPLogin", "登录失败:" + reason.reason + " " + ReasonDesc);
            // Subscribers receive ReasonDesc as the sender, so they should cast sender to string
            // rather than to MessageHelper.
            ConnError?.Invoke(ReasonDesc, EventArgs.Empty);
        }

        public void PlayVoice(string time, string file, string msgid)
        {
            // The local copy lives in the user's receive-voice folder for the given time, under
            // the remote file's name, so a voice already fetched once is not downloaded again.
            string amrDir = DirManage.Instance.ReceiveAmrDir(GlobalUser.UserInfo.Mdt, time);
            var fileInfo = new FileInfo(file);
            var localFile = amrDir + fileInfo.Name;
            if (!System.IO.File.Exists(localFile))
            {
                var api = WebAPI.GetClient(30000, true);
                // The download is synchronous and finishes before playback starts; the remote path
                // is appended to the query string without encoding.
                api.DownloadFile("http://files.chat-service.example/api/v1/File/DownLoadFile?filePath=" + file, localFile);
            }
            // Playback is handed to the SDK with the message id, which comes back through
            // onFinishedPlaying when playback ends.
            CCPCall.instance.playVoiceMsg(localFile, msgid);
        }

        /// <summary>
        /// 接收到群组成员申请入群通知
        /// </summary>
        public void onEventGroupNoticeApplyJoin(string groupId, string groupName, string dateCreated, string proposer, string declared)
        {
            // Each group notice is raised as GroupNotice with a JSON string of selected arguments;
            // the GroupNoticeType value tells subscribers which fields the JSON holds.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, dateCreated, proposer, declared }), GroupNoticeType.ApplyJoin);
        }

        /// <summary>
        /// 接收到答复入群申请通知
        /// </summary>
        public void onEventGroupNoticeReplyApplyJoin(string groupId, string groupName, string admin, string member, int confirm)
        {
            // The confirm argument is not included in the payload, only the group, admin and
            // member.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, admin, member }), GroupNoticeType.ReplyApplyJoin);
        }

        /// <summary>
        /// 接收到群组邀请通知
        /// </summary>
        public void onEventGroupNoticeInviteJoin(string groupId, string groupName, string admin, int confirm, string declared)
        {
            // The payload carries the group, admin and declared text; confirm is left out.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, admin, declared }), GroupNoticeType.InviteJoin);
        }

        /// <summary>
        /// 接收到移除群通知
        /// </summary>
        public void onEventGroupNoticeRemoveMember(string groupId, string groupName, string who, string dateCreated)
        {
            // The payload identifies the removed member as who, together with the group and the
            // time.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, who, dateCreated }), GroupNoticeType.RemoveMember);
        }

        /// <summary>
        /// 接收到退出群通知
        /// </summary>
        public void onEventGroupNoticeQuitGroup(string groupId, string groupName, string member)
        {
            // The payload identifies the member who quit, together with the group.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, member }), GroupNoticeType.QuitGroup);
        }

        /// <summary>
        /// 接收到解散群通知，管理员主动解散、或者群到期自动解散时均会收到的通知
        /// </summary>
        public void onEventGroupNoticeDismissGroup(string groupId, string groupName)
        {
            // Only the group id and name are sent, because the notice covers both manual and
            // expiry dissolution.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName }), GroupNoticeType.DismissGroup);
        }

        /// <summary>
        /// 接收到加入群组通知（仅非跨应用才会发送）
        /// </summary>
        public void onEventGroupNoticeJoinedGroup(string groupId, string groupName, string dateCreated, string proposer, string declared)
        {
            // The declared argument is left out of the payload; subscribers get the group, time
            // and proposer.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, dateCreated, proposer }), GroupNoticeType.JoinGroup);
        }

        /// <summary>
        /// 修改群成员（仅非跨应用才会发送）
        /// </summary>
        public void onEventGroupNoticeChangeMemberRole(string dateCreated, string groupId, string groupName, string member, string nickname, int role, string sender)
        {
            // The payload includes the numeric role and the sender; the nickname argument is not
            // sent.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, dateCreated, sender, member, role }), GroupNoticeType.ChangeMemberRole);
        }

        /// <summary>
        /// 群信息修改通知（群公告信息变更时触发）
        /// </summary>
        /// <param name="groupId">群组Id</param>
        /// <param name="groupName">群组名称</param>
        /// <param name="dateCreated">创建时间</param>
        /// <param name="member">群成员帐号（成员自己修改群信息时有此消息）</param>
        /// <param name="changeinfo">变更的群信息</param>
        public void onEventGroupNoticeChangeGroup(string groupId, string groupName, string dateCreated, string member, string changeinfo)
        {
            // Subscribers receive no changeinfo, only the group, the time and the member who made
            // the change.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, dateCreated, member, }), GroupNoticeType.ChangeGroup);
        }

        /// <summary>
        /// 接收到答复邀请加入群通知
        /// </summary>
        public void onEventGroupNoticeReplyInvoteJoin(string groupId, string groupName, string dateCreated, string member, string admin, string nickname)
        {
            // The nickname argument is left out of the payload; the member and admin are included.
            NewMsgEvent?.Invoke(NewMsgType.GroupNotice, JsonConvert.SerializeObject(new { groupId, groupName, dateCreated, member, admin }), GroupNoticeType.ReplyInviteJoin);
        }
        #endregion

        #region 群组管理
        /// <summary>
        /// 创建群组回调接口
        /// </summary>
        /// <param name="reason">错误码</param>
        /// <param name="groupId">群号</param>
        /// <param name="groupDetail">群详情</param>
        public void onCreateGroup(int reason, string groupId, ECGroupDetailInfo groupDetail)
        {
        }
        /// <summary>
        /// 修改群信息回调接口附加响应信息
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        /// <param name="group"></param>
        public void onModifyGroup(int reason, string groupId, ECModifyGroupInfo group)
        {
        }
        /// <summary>
        /// 解散群组回调接口
        /// </summary>
        /// <param name="groupId">群号</param>
        public void onDeleteGroup(int reason, string groupId)
        {
        }
        /// <summary>
        /// 查询公开的群回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groups"></param>
        public void onSearchPublicGroups(int reason, List<ECGroupSearchInfo> groups)
        {
        }
        /// <summary>
        /// 查询公开的群支持分页回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="count"></param>
        /// <param name="pageNo"></param>
        /// <param name="groups"></param>
        public void onSearchPublicGroupPaging(int reason, int count, int pageNo, List<ECGroupSearchInfo> groups)
        {
        }
        /// <summary>
        /// 查询群详情回调接口
        /// </summary>
        /// <param name="reason"></param> 
        /// <param name="group"></param> 
        public void onQueryGroupDetail(int reason, ECGroupDetailInfo group)
        {
        }
        /// <summary>
        /// 加入群组回调接口
        /// </summary>
        /// <param name="reason"></param> 
        /// <param name="groupId"></param> 
        public void onJoinGroup(int reason, string groupId)
        {
        }
        /// <summary>
        /// 邀请加入群组回调
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param> 
        /// <param name="members"></param> 
        /// <param name="confirm"></param>
        public void onInviteJoinGroup(int reason, string groupId, string[] members, int confirm)
        {
        }
        /// <summary>
        /// 删除群成员回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        /// <param name="member"></param>
        public void onDeleteGroupMember(int reason, string groupId, string member)
        {
        }
        /// <summary>
        /// 退出群组回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        public void onQuitGroup(int reason, string groupId)
        {
        }
        /// <summary>
        /// 查询群成员列表回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        /// <param name="members"></param>
        public void onQueryGroupMember(int reason, string groupId, List<ECGroupMember> members)
        {
        }
        /// <summary>
        /// 查询用户加入的群回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groups"></param>
        public void onQueryOwnGroup(int reason, List<ECGroupSimpleInfo> groups)
        {
        }
        /// <summary>
        /// 设置禁言回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        /// <param name="member"></param>
        /// <param name="isBan"></param>
        public void onForbidSpeak(int reason, string groupId, string member, int isBan)
        {
        }
        /// <summary>
        /// 回复申请加入回调接口
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="groupId"></param>
        /// <param name="member"></param>
        /// <param name="confirm"></param>
        public void onReplyRequestJoinGroup(int reason, string groupId, string member, int confirm)
        {
        }
        /// <summary>
        /// 答复邀请入群的回调接口
        /// </summary>
        /// <param name="reason">错误码</param>
        /// <param name="groupId"></param>
        /// <param name="confirm">处理意见（1:同意 2：拒绝）</param>
        /// <param name="member"></param>
        public void onReplyInviteJoinGroup(int reason, string groupId, int confirm, string member)
        {
        }
        /// <summary>
        /// 查询群成员个人信息回调接口
        /// </summary>
        /// <param name="reason"></param>
        public void onQueryGroupMemberCard(int reason, ECGroupMemberCard memberCard)
        {
        }
        /// <summary>
        /// 保存群成员个人信息回调接口
        /// </summary>
        /// <param name="reason"></param>
        public void onModifyGroupMemberCard(int reason, string groupId, ECGroupMemberCard memberCard)
        {
        }
        /// <summary>
        /// 设置成员角色接口
        /// </summary>
        /// <param name="reasond"></param>
        public void onSetGroupMemberRole(int reasond)
        {
        }
        #endregion


    }
}
