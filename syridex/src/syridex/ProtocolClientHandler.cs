/*
 * Handles a launch argument given as a protocol URL. IsCanLogin parses it into proParam and tries
 * to pass the raw text over a named pipe to an instance already running for the parsed user. It
 * lets this process log in only when no such instance answers. After login, DealWithParams takes
 * proParam once and, on the main form's UI thread, hands type and data to the page and shows the
 * main form. IsCanLogin must therefore run before DealWithParams.
 */
using BaseControl;
using BaseData;
using System;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace syridex
{
    /// <summary>
    /// 协议启动参数：已登录的实例在运行时经命名管道交给它，否则登录后由主窗体处理
    /// </summary>
    public static class ProtocolClientHandler
    {
        /// <summary>
        /// Set by IsCanLogin and cleared by DealWithParams. If the argument did not parse, Type,
        /// UserID and Data keep their defaults (null, 0, null).
        /// </summary>
        public static BaseProtocolParamModel proParam;

        /// <summary>
        /// 参数合法且没有交给已登录的实例时才登录
        /// </summary>
        public static bool IsCanLogin(string param)
        {
            proParam = new BaseProtocolParamModel(param);
            if (string.IsNullOrEmpty(proParam.Type))
            {
                return false;
            }
            try
            {
                // One pipe per user: the name is the shared prefix followed by the parsed UserID.
                using (var pipe = new NamedPipeClientStream(".", GlobalUser.PipeNameBefore + proParam.UserID, PipeDirection.Out))
                {
                    // Waits at most 1000 ms. A timeout or a missing server throws, the catch
                    // returns true, and this process goes on to log in.
                    pipe.Connect(1000);
                    // Sends the original argument text, not the parsed model, ended by a newline.
                    byte[] line = Encoding.UTF8.GetBytes(param + "\n");
                    pipe.Write(line, 0, line.Length);
                }
                // Delivered to the running instance, so this process must not log in.
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// 把参数交给主页面 onTaskTransfer(类型, 数据)，并显示主窗体
        /// </summary>
        public static void DealWithParams()
        {
            var param = proParam;
            // Cleared before use, so a second call does nothing instead of repeating the page
            // call.
            proParam = null;
            if (param == null || string.IsNullOrEmpty(param.Type))
            {
                return;
            }
            // Invoke waits while the lambda runs on the main form's thread, where the page call
            // and ShowMainFrm must happen.
            SingleForm.MainFrom.Invoke(new Action(() =>
            {
                BaseFuncHandler.ExecuteFunc(param.Type, param.Data, SingleForm.MainFrom as BaseNanUI);
                SingleForm.ShowMainFrm();
            }));
        }
    }

    /// <summary>
    /// 协议参数，形如 协议名://类型/?userid=用户ID&amp;data=数据
    /// </summary>
    public class BaseProtocolParamModel
    {
        public BaseProtocolParamModel(string param)
        {
            var match = Regex.Match(param, @"^[\w.+-]+://([^/?]+)/?(\?.*)?$");
            if (match.Success)
            {
                var query = HttpUtility.ParseQueryString(match.Groups[2].Value);
                Type = match.Groups[1].Value;
                UserID = MdConvert.ToInt32(query["userid"], 0);
                // ParseQueryString has already URL-decoded the value. A missing data key becomes
                // an empty string.
                Data = query["data"] ?? "";
            }
        }

        public string Type { get; }

        public int UserID { get; }

        public string Data { get; }
    }
}
