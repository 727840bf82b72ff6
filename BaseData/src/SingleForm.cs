using System.Collections.Generic;
using System.Windows.Forms;

namespace BaseData
{
    /// <summary>
    /// 窗体登记：主窗体与按名称只开一个的窗体
    /// </summary>
    public static class SingleForm
    {
        /// <summary>由主窗体另行打开的窗体</summary>
        private static readonly string[] specKeys = { "downtips", "globalsetting", "updatemyinfo", "uploadtools", "tool-add" };

        public static Form MainFrom { get; set; }

        public static Dictionary<string, Form> dicForms = new Dictionary<string, Form>();

        public static SpecFrmModel IsSpecFrm(string name)
        {
            string key = (name ?? "").ToLower();
            return System.Array.IndexOf(specKeys, key) >= 0 ? new SpecFrmModel { Key = key } : null;
        }

        /// <summary>
        /// 已打开时显示到前面
        /// </summary>
        public static bool IsOpened(string name)
        {
            Form frm;
            if (!dicForms.TryGetValue(name, out frm))
            {
                return false;
            }
            ShowActive(frm);
            return true;
        }

        /// <summary>
        /// 登记并显示窗体，关闭后注销
        /// </summary>
        public static void AddSingleFrm(string name, Form frm)
        {
            dicForms[name] = frm;
            frm.FormClosed += (s, e) => dicForms.Remove(name);
            ShowActive(frm);
        }

        public static void ShowMainFrm()
        {
            ShowActive(MainFrom);
        }

        public static void ShowActive(Form frm)
        {
            if (frm == null)
            {
                return;
            }
            frm.Show();
            if (frm.WindowState == FormWindowState.Minimized)
            {
                frm.WindowState = FormWindowState.Normal;
            }
            frm.Activate();
        }
    }

    public class SpecFrmModel
    {
        public string Key { get; set; }
    }

    public class SysPluginModel
    {
        public string BaseFile { get; set; }
        public string SoftKey { get; set; }
        public string Version { get; set; }
        public string SavePath { get; set; }

        /// <summary>旧版客户端的插件</summary>
        public bool IsOld { get; set; }
    }

    /// <summary>
    /// 系统对话框，取消时返回 ""
    /// </summary>
    public static class SysDialog
    {
        public static string SelectFolder(string description, string selectedPath)
        {
            using (var dialog = new FolderBrowserDialog { Description = description, SelectedPath = selectedPath })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : "";
            }
        }

        public static string SelectSaveFile(string fileName, string filter)
        {
            using (var dialog = new SaveFileDialog { FileName = fileName, Filter = filter })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }

        public static string SelectFile(string title, string filter)
        {
            using (var dialog = new OpenFileDialog { Title = title, Filter = filter })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
            }
        }
    }
}
