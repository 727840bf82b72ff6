/*
 * Starts the desktop client by preparing WinForms, UI culture, exception logging, browser engine
 * settings, the web API proxy and an optional cache wipe, then passes through a series of gates:
 * loading the embedded browser runtime, validating command-line arguments, a WPF login dialog and
 * an update check. Each gate that fails ends the process itself, so Main only reaches the main
 * form when every earlier step has succeeded. The browser engine callbacks are assigned before the
 * runtime is loaded.
 */
using BaseControl;
using BaseData;
using BaseUI;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using Microsoft.Win32;
using NetDimension.NanUI;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using syridex;
using syridex.Wpf;

namespace BaseUI
{
    /// <summary>
    /// 启动
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] mainArgs)
        {


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");

            // Must run before any form is created, because WinForms rejects
            // SetUnhandledExceptionMode once a window exists.
            CatchException();

            AddCefCommand();

            AppUtility.SetWebAPIProxy();

            ClearCache();

            // Short-circuit order means the arguments are only validated after the browser runtime
            // has loaded; both helpers kill the process themselves on failure.
            if (LoadNanUIRes() && ArgCanLogin(mainArgs)) 
            {
                bool canLogin = false;
                try
                {  //登录窗口
                    if (ShowLogin())
                    {
                        canLogin = true;
                    }
                    else
                    {
                        // ShowDialog returning false or null counts as a declined login, and the
                        // process ends without reaching the update check.
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
                catch (Exception e)
                {
                    // Covers exceptions raised by ShowLogin, such as a missing WPF runtime, which
                    // are logged and shown before the process is killed.
                    AppUtility.WriteLog("startmdbox", "程序启动异常," + e.ToString());
                    MessageBox.Show("启动异常," + e.Message + ",程序无法启动!", "迈迪万企链启动", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }

                if (canLogin)
                {
                    if (CheckUpdate())
                    {
                        Application.Run(new Main());//主界面
                    }
                }
            }
        }

        /// <summary>
        /// 登录窗口（WPF）：单独成方法，没有 WPF 的运行时在调用处出错，之前的检查照常做完
        /// </summary>
        static bool ShowLogin() => new syridex.Wpf.LoginView().ShowDialog() ?? false;

        static bool CheckUpdate()
        {
            //检查更新
            var updateHelper = new UpdateHelper();
            // The update check runs only when there is pending update information.
            if (updateHelper.NewUpdateInfo != null)
            {
                if (!updateHelper.CheckUpdate())
                {
                    MessageBox.Show("万企链检测更新异常,程序无法启动!", "万企链登录", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Process.GetCurrentProcess().Kill();
                    return false;
                }
            }

            // NewUpdateInfo is read again after CheckUpdate, so the main-program update step
            // depends on its state at that point.
            if (updateHelper.NewUpdateInfo != null)
            {
                if (!updateHelper.CheckMainUpdate())
                {
                    //如果更新失败，则无法操作软件，强行关闭
                    Process.GetCurrentProcess().Kill();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        static void ClearCache()
        {
            SysConfigModel sysConfigModel = SysConfig.GetSysConfig();
            if (sysConfigModel.ClearCache)
            {
                // The path resolves to roaming AppData, then Net Dimension
                // Studio\NanUI\<ProductName>\Cache.
                string cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Net Dimension Studio\NanUI\", Application.ProductName, "Cache");
                try
                {

                    // Delete errors are swallowed, and the flag is still reset below, so a failed
                    // wipe is not retried on the next launch.
                    if (Directory.Exists(cacheFolder))
                    {
                        Directory.Delete(cacheFolder, true);
                    }
                }
                catch (Exception)
                {
                }

                sysConfigModel.ClearCache = false;
                SysConfig.SaveSysConfig(sysConfigModel);
            }
        }
        /// <summary>
        /// 参数是否合法急登录
        /// </summary>
        /// <param name="mainArgs"></param>
        /// <returns></returns>
        static bool ArgCanLogin(string[] mainArgs)
        {
            // With no arguments, login is allowed. Otherwise the arguments are joined with commas,
            // so ["a","b"] is checked as "a,b".
            if (mainArgs.Length > 0)
            {
                if (!ProtocolClientHandler.IsCanLogin(string.Join(",", mainArgs)))
                {
                    Process.GetCurrentProcess().Kill();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 加载浏览器组件
        /// </summary>
        /// <returns></returns>
        static bool LoadNanUIRes()
        {
            string errorMsg = "";
            // Loads the 32-bit runtime from the "fx" folder under the startup path. On failure,
            // errorMsg is filled through ref and then logged.
            if (Bootstrap.Load(ref errorMsg, PlatformArch.X32, Path.Combine(Application.StartupPath, "fx"), Path.Combine(Application.StartupPath, "fx\\Resources"), Path.Combine(Application.StartupPath, "fx\\Resources\\locales"), null))
            {
                // The local domain is set first because the executing assembly's embedded
                // resources are registered under it on the next line.
                WebAddress.LocalDomain = "lantalio.web";
                Bootstrap.RegisterAssemblyResources(Assembly.GetExecutingAssembly(), WebAddress.LocalDomain);
            }
            else
            {

                AppUtility.WriteLog("startmdbox", "程序启动异常," + errorMsg);
                Process.GetCurrentProcess().Kill();
                return false;
            }
            return true;
        }
        /// <summary>
        /// 向CEF添加设置
        /// </summary>
        static void AddCefCommand()
        {
            // These handlers are only stored here. They take effect when LoadNanUIRes later calls
            // Bootstrap.Load.
            Bootstrap.BeforeCefInitialize = (OnBeforeCfxInitializeEventArgs args) =>
            {
                args.Settings.AcceptLanguageList = "zh-CN; en-US";
                args.Settings.LogSeverity = CfxLogSeverity.Disable;//控制台输出
            };

            Bootstrap.BeforeCefCommandLineProcessing = (CfxOnBeforeCommandLineProcessingEventArgs args) =>
            {
                args.CommandLine.AppendSwitch("disable-web-security");//跨域

                //设置分辨率为1,防止截屏模糊
                args.CommandLine.AppendSwitchWithValue("--force-device-scale-factor", "1");
            };
        }
        /// <summary>
        /// 捕获未处理异常
        /// </summary>
        static void CatchException() {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        /// <summary>
        /// Only logs the exception. In CatchException mode, the UI thread keeps running after this
        /// returns.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            if (ex != null)
                AppUtility.WriteLog("UnhandledException", ex.ToString());
        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be something other than an Exception, and in that case nothing
            // is logged.
            if (e.ExceptionObject is Exception ex)
                AppUtility.WriteLog("UnhandledException", ex.ToString());
        }
    }
}
