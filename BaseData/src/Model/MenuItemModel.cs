using System.Collections.Generic;
using System.Drawing;

namespace BaseData.Model
{
    public enum MenuType
    {
        User,
        Plugin,
        SwitchUser,
        Line,
        OtherSwitch,
        UPDWD,
        Quit,
        Part,
        H24Question,
        DownLog,
        StandardParts,
        UIPLib,
        UniqueLib,
        ToolCenter,
        StandardFilesV9
    }

    /// <summary>
    /// 菜单项：用户、插件或工具
    /// </summary>
    public class MenuItemModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Bitmap Icon { get; set; }
        public MenuType menuType { get; set; }
        public int UserId { get; set; }
        public string Mdt { get; set; }
        public int UserType { get; set; }
        public string CompName { get; set; }

        /// <summary>2 为本地工具</summary>
        public int SoftType { get; set; }

        /// <summary>本地工具路径，exe 或 exe|参数</summary>
        public string LocalPath { get; set; }
        public string SoftKey { get; set; }
        public string Version { get; set; }
        public List<MenuItemModel> Child { get; set; }
    }
}
