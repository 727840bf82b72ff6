// Stands in for the CCP IM SDK's group records, which the client only receives as callback
// parameters and never reads.
namespace ChatServer_CS
{
    public class ECGroupDetailInfo { }
    public class ECModifyGroupInfo { }
    public class ECGroupSearchInfo { }
    public class ECGroupMember { }
    public class ECGroupSimpleInfo { }
    public class ECGroupMemberCard { }
}
