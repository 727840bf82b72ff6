using BaseData;
using System;
using System.Collections.Generic;

namespace BaseUI
{
    /// <summary>
    /// 检索的资源类型，数值由页面给出
    /// </summary>
    public enum ResType
    {
    }

    public class UserSearchModel
    {
        public ResType ResType { get; set; }
        public int SearchId { get; set; }
        public DateTime SearchTime { get; set; }
    }

    /// <summary>
    /// 检索历史：最近的在前，按用户保存在其文件夹的 UserSearch.json
    /// </summary>
    public static class UserSearch
    {
        private static string RecordFile => DirManage.Instance.GetSysDocDir(GlobalUser.UserInfo.Mdt) + "UserSearch.json";

        public static List<UserSearchModel> GetUserSearchList()
        {
            return JsonObj.Load<List<UserSearchModel>>(RecordFile);
        }

        public static void AddUserSearch(UserSearchModel model)
        {
            var list = GetUserSearchList();
            list.RemoveAll(x => x.ResType == model.ResType && x.SearchId == model.SearchId);
            list.Insert(0, model);
            JsonObj.Save(RecordFile, list);
        }
    }
}
