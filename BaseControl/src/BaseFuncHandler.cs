/*
 * Escapes strings and runs named JavaScript functions in the app's browser forms. The forms come
 * from SingleForm: MainFrom and the dynamically loaded dicForms. ExecuteFunc routes every call
 * through one JS entry point, onTaskTransfer, which gets the function name and an argument.
 * ExecuteFormJs calls the named function directly, either on chosen forms or on all of them. Both
 * escape the argument with TransferStr before putting it in a single-quoted literal.
 */
using BaseData;
using System.Collections.Generic;

namespace BaseControl
{
    public static class BaseFuncHandler
    {
        /// <summary>
        /// Escapes backslashes before quotes and line breaks, so the result fits inside a single-quoted
        /// JS literal. For example, it's becomes it\'s. Swapping the order would double the backslash
        /// added for the quote. Null input throws.
        /// </summary>
        public static string TransferStr(this string str)
        {
            return str.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// 要确保调用该函数的Js存在
        /// </summary>
        /// <param name="funName"></param>
        /// <param name="funArg"></param>
        /// <param name="baseUI"></param>
        public static void ExecuteFunc(string funName, string funArg = "\"\"", BaseNanUI baseUI = null)
        {
            // The default argument "" has no backslash, quote or line break, so escaping leaves it
            // unchanged.
            funArg = TransferStr(funArg);
            // Only an empty string is replaced here, so the JS side always gets a non-empty second
            // argument.
            if (string.IsNullOrEmpty(funArg))
            {
                funArg = "\"\"";
            }

            var task = new System.Action<BaseNanUI>(frm =>
            {
                if (frm == null)
                {
                    return;
                }
                // With funName "refresh" and funArg "a'b" this runs
                // onTaskTransfer('refresh','a\'b'). The name is inserted as given.
                frm.ExecuteJavascript("onTaskTransfer('" + funName + "','" + funArg + "')");
            });
            if (baseUI != null)
            {
                task(baseUI);
            }
            else
            {
                // With no target form, the main form runs first, then each dictionary form. An
                // entry that isn't a BaseNanUI casts to null and the check above skips it.
                task(SingleForm.MainFrom as BaseNanUI);
                foreach (var item in SingleForm.dicForms)
                {
                    task(item.Value as BaseNanUI);
                }
            }
        }

        /// <summary>
        /// 执行窗体前端Js代码，如果传入null或""
        /// 则默认执行主窗体和所有已打开的动态加载窗体的Js方法
        /// 要确保调用该函数的Js存在
        /// 静态加载窗体暂不包括
        /// </summary>
        /// <param name="funName"></param>
        /// <param name="funArg"></param>
        public static void ExecuteFormJs(string funName, string funArg, List<string> listFrmName)
        {
            funArg = TransferStr(funArg);
            // "main" matches in any letter case and resolves to the main form. Any other name must
            // match a dicForms key exactly. Blank or unknown names return null.
            var frmFunc = new System.Func<string, BaseNanUI>(frmName =>
            {
                BaseNanUI frm = null;
                if (!string.IsNullOrWhiteSpace(frmName))
                {
                    if (frmName.ToLower().Equals("main"))
                    {
                        frm = SingleForm.MainFrom as BaseNanUI;
                    }
                    else if (SingleForm.dicForms.ContainsKey(frmName))
                    {
                        frm = SingleForm.dicForms[frmName] as BaseNanUI;
                    }
                }
                return frm;
            });
            var taskAction = new System.Action<BaseNanUI>(frm =>
            {
                if (frm == null)
                {
                    return;
                }
                // A whitespace-only argument gives a call with no arguments, e.g. reload().
                // Otherwise it gives reload('x').
                if (!string.IsNullOrWhiteSpace(funArg))
                {
                    frm.ExecuteJavascript(funName + "('" + funArg + "')");
                }
                else
                {
                    frm.ExecuteJavascript(funName + "()");
                }
            });
            // Only a list holding exactly one blank entry means every form. An empty list falls
            // into the loop below and does nothing. Blank entries in a longer list resolve to null
            // and are skipped.
            if (listFrmName.Count == 1 && string.IsNullOrWhiteSpace(listFrmName[0]))
            {
                taskAction(SingleForm.MainFrom as BaseNanUI);
                foreach (var item in SingleForm.dicForms)
                {
                    taskAction(item.Value as BaseNanUI);
                }
            }
            else
            {
                foreach (var frmName in listFrmName)
                {
                    var nanFrm = frmFunc(frmName);
                    if (nanFrm != null)
                    {
                        taskAction(nanFrm);
                    }
                }
            }
        }
    }
}
