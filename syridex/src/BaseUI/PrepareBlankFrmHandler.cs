using BaseControl;
using System.Collections.Generic;

namespace BaseUI
{
    /// <summary>
    /// 预先建好空白窗体，打开网页窗体时省去创建浏览器的时间
    /// </summary>
    public static class PrepareBlankFrmHandler
    {
        public static readonly Queue<BaseNanUI> BlankFrms = new Queue<BaseNanUI>();

        public static void PrepareBlankFrms(int count)
        {
            while (BlankFrms.Count < count)
            {
                BlankFrms.Enqueue(new FrmCanResize("about:blank", 0, 0));
            }
        }
    }
}
