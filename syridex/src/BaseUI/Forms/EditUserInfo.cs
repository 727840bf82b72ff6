/*
 * Keeps at most one edit-my-details window: the first ShowInstance builds it with IsCanClose from
 * canClose, and later calls only bring it forward, ignoring their arguments, until closing it
 * clears the static reference.
 */
using BaseControl;
using BaseData;

namespace BaseUI.Forms
{
    /// <summary>
    /// 修改我的资料，只开一个
    /// </summary>
    public class EditUserInfo : FrmNoResize
    {
        private static EditUserInfo frm;

        private EditUserInfo(string url, int width, int height) : base(url, width, height)
        {
        }

        public static void ShowInstance(string url, int width, int height, bool canClose)
        {
            if (frm == null)
            {
                frm = new EditUserInfo(url, width, height) { IsCanClose = canClose };
                frm.FormClosed += (s, e) => frm = null;
            }
            SingleForm.ShowActive(frm);
        }
    }
}
