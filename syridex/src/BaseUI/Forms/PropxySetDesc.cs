/*
 * Builds a new 500 by 400 proxy-settings help window for the given page on each call, and the
 * caller shows it.
 */
using BaseControl;

namespace BaseUI.Forms
{
    /// <summary>
    /// 代理设置说明
    /// </summary>
    public class PropxySetDesc : FrmNoResize
    {
        private PropxySetDesc(string url) : base(url, 500, 400)
        {
        }

        public static PropxySetDesc CreateInstance(string url)
        {
            return new PropxySetDesc(url);
        }
    }
}
