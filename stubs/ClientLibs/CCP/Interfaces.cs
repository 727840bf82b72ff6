// Stands in for the CCP IM SDK's callback interfaces: the methods BaseUI.MessageHelper implements.
using System.Collections.Generic;
using ChatServer_CS;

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
        void onReceiveInstanceAttachMessage(ECMessage message);
        void onReceiveInstanceTextMessage(ECMessage message);
        void onRecordingAmplitude(double amplitude, string VoipOrGroupid);
        void onRecordingTimeOut(int ms, string VoipOrGroupid);
        void onSendInstanceAttachMessage(int reason, ECMessage msg);
        void onSendInstanceReportMessage(int reason, ECMessage message);
        void onWithDrawMessage(uint matchKey, int reason);
        void onEventGroupNoticeApplyJoin(string groupId, string groupName, string dateCreated, string proposer, string declared);
        void onEventGroupNoticeReplyApplyJoin(string groupId, string groupName, string admin, string member, int confirm);
        void onEventGroupNoticeInviteJoin(string groupId, string groupName, string admin, int confirm, string declared);
        void onEventGroupNoticeRemoveMember(string groupId, string groupName, string who, string dateCreated);
        void onEventGroupNoticeQuitGroup(string groupId, string groupName, string member);
        void onEventGroupNoticeDismissGroup(string groupId, string groupName);
        void onEventGroupNoticeJoinedGroup(string groupId, string groupName, string dateCreated, string proposer, string declared);
        void onEventGroupNoticeChangeMemberRole(string dateCreated, string groupId, string groupName, string member, string nickname, int role, string sender);
        void onEventGroupNoticeChangeGroup(string groupId, string groupName, string dateCreated, string member, string changeinfo);
        void onEventGroupNoticeReplyInvoteJoin(string groupId, string groupName, string dateCreated, string member, string admin, string nickname);
    }

    public interface IGroupManagerMessageInterface
    {
        void onCreateGroup(int reason, string groupId, ECGroupDetailInfo groupDetail);
        void onModifyGroup(int reason, string groupId, ECModifyGroupInfo group);
        void onDeleteGroup(int reason, string groupId);
        void onSearchPublicGroups(int reason, List<ECGroupSearchInfo> groups);
        void onSearchPublicGroupPaging(int reason, int count, int pageNo, List<ECGroupSearchInfo> groups);
        void onQueryGroupDetail(int reason, ECGroupDetailInfo group);
        void onJoinGroup(int reason, string groupId);
        void onInviteJoinGroup(int reason, string groupId, string[] members, int confirm);
        void onDeleteGroupMember(int reason, string groupId, string member);
        void onQuitGroup(int reason, string groupId);
        void onQueryGroupMember(int reason, string groupId, List<ECGroupMember> members);
        void onQueryOwnGroup(int reason, List<ECGroupSimpleInfo> groups);
        void onForbidSpeak(int reason, string groupId, string member, int isBan);
        void onReplyRequestJoinGroup(int reason, string groupId, string member, int confirm);
        void onReplyInviteJoinGroup(int reason, string groupId, int confirm, string member);
        void onQueryGroupMemberCard(int reason, ECGroupMemberCard memberCard);
        void onModifyGroupMemberCard(int reason, string groupId, ECGroupMemberCard memberCard);
        void onSetGroupMemberRole(int reasond);
    }
}
