/*
 * Holds the screen's DPI scale factors, computed once when the type is first used and shared
 * through getScaleInfo.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseControl
{
    public class ScaleInfo
    {
        private static ScaleInfo scaleInfo;

        static ScaleInfo()
        {
            scaleInfo = new ScaleInfo();
            using (Graphics currentGraphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // 96 DPI is the baseline, so 144 DPI gives 1.5 and 96 gives 1. The setters are
                // public, so callers can overwrite the shared values.
                scaleInfo.ScaleX = currentGraphics.DpiX / 96;
                scaleInfo.ScaleY = currentGraphics.DpiY / 96;
            }
        }

        public static ScaleInfo getScaleInfo
        {
            get { return scaleInfo; }
        }

        /// <summary>
        /// 1为不缩放
        /// 1.5为150%
        /// 2为200%
        /// 0.8为80%
        /// </summary>
        public float ScaleX { get; set; }

        /// <summary>
        /// 1为不缩放
        /// 1.5为150%
        /// 2为200%
        /// 0.8为80%
        /// </summary>
        public float ScaleY { get; set; }
    }
}
