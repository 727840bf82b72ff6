namespace BaseUI
{
    /// <summary>
    /// 新消息类型
    /// </summary>
    public enum NewMsgType
    {
        NormalMsg,
        MsgFeedBack,
        GroupNotice,
        GroupMsgCallBack
    }

    /// <summary>
    /// 群通知类型，数值交给页面的 onGroupNotice
    /// </summary>
    public enum GroupNoticeType
    {
        None,
        ApplyJoin,
        ReplyApplyJoin,
        InviteJoin,
        RemoveMember,
        QuitGroup,
        DismissGroup,
        JoinGroup,
        ChangeMemberRole,
        ChangeGroup,
        ReplyInviteJoin
    }
}
