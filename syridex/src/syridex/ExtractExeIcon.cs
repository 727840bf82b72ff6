using System.Drawing;

namespace syridex
{
    public static class ExtractExeIcon
    {
        /// <summary>
        /// 文件关联的图标
        /// </summary>
        public static Bitmap ExtractIcon(string path)
        {
            return Icon.ExtractAssociatedIcon(path).ToBitmap();
        }
    }
}
