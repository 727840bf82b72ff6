/*
 * Shows a modal question page and returns the user's choice: after loading, the page gets the
 * message, title and button texts as JSON through onShowQuestion and calls answer back.
 * ShowQuestion blocks until the answer sets DialogResult, which closes the dialog.
 */
using BaseControl;
using BaseData;
using NetDimension.NanUI;
using System.Windows.Forms;

namespace BaseUI
{
    /// <summary>
    /// 询问框：页面经 onShowQuestion 得到问题与按钮文字，经 answer(1 确定，0 取消) 作答
    /// </summary>
    public class MsgQuestion : FrmNoResize
    {
        private MsgQuestion(string message, string title, string cancelText, string okText) : base("http://lantalio.web/Web/msg-question.html", 360, 200)
        {
            this.Text = title;
            LoadHandler.OnLoadEnd += (s, e) => ExecuteJavascript("onShowQuestion(" + new { message, title, cancelText, okText }.ObjectToJSON() + ")");
            GlobalObject.AddFunction("answer").Execute += (s, e) =>
            {
                // Values above 0 give OK, and anything else gives Cancel.
                var result = MdConvert.ToInt32(e.Arguments[0].GetValue(), 0) > 0 ? DialogResult.OK : DialogResult.Cancel;
                // Marshalled to the form's thread before DialogResult is set.
                this.RequireUIThread(() => this.DialogResult = result);
            };
        }

        public static DialogResult ShowQuestion(string message, string title, string cancelText, string okText, bool topMost)
        {
            using (var frm = new MsgQuestion(message, title, cancelText, okText) { TopMost = topMost })
            {
                return frm.ShowDialog();
            }
        }
    }
}
