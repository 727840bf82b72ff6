/*
 * Sets the splash image a BaseNanUI form shows while waiting, picked by key from embedded
 * resources. The key must match one of four case-sensitive values exactly. "MsgQuestion" counts as
 * known but leaves the current image unchanged. The return value tells whether the key was
 * recognized.
 */
using System.Drawing;

namespace BaseControl
{
    public class FormWaitBg
    {
        public static bool SetBg(string key, BaseNanUI frm, float scaleX, float scaleY)
        {
            bool isContains = false;
            if (key == "askquestion")
            {
                frm.SplashImage = ResizeImage(Properties.Resources.askbg, scaleX, scaleY);
                isContains = true;
            }
            else if (key == "Main")
            {
                frm.SplashImage = ResizeImage(Properties.Resources.Main, scaleX, scaleY);
                isContains = true;
            }
            else if (key == "Login")
            {
                frm.SplashImage = ResizeImage(Properties.Resources.login, scaleX, scaleY);
                isContains = true;
            }
            else if (key == "MsgQuestion")
            {
                isContains = true;
            }
            return isContains;
        }

        /// <summary>
        /// Returns the bitmap passed in; scaleX and scaleY aren't used.
        /// </summary>
        private static Bitmap ResizeImage(Bitmap oriImg, float scaleX, float scaleY)
        {
            return oriImg;
        }
    }
}
