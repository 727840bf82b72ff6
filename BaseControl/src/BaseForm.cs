/*
 * A form built on BaseNanUI that, when created from a URL, keeps one size and offers no maximize
 * button.
 */
using System.Windows.Forms;

namespace BaseControl
{
    /// <summary>
    /// 固定大小的窗体
    /// </summary>
    public class BaseForm : BaseNanUI
    {
        public BaseForm()
        {
        }

        public BaseForm(string url) : base(url, true)
        {
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
        }
    }
}
