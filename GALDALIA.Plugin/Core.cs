using System;
using System.Windows.Forms;
using GALDALIA.Basic.Util.Utils;

namespace GALDALIA.Plugin.Core
{
    public enum PluginState { Start, Stop }

    /// <summary>
    /// Marks a class the host creates as a plug-in; Name is the key page calls use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginExportAttribute : Attribute
    {
        public string Name { get; set; }
        public int Sort { get; set; }
        public PluginState State { get; set; }
    }

    public interface IPlugin
    {
        IPluginHost Host { get; set; }
    }

    /// <summary>
    /// What the host tells every plug-in about the tax disk, the product and itself.
    /// </summary>
    public interface IPluginHost
    {
        string DiskNo { get; }
        string TaxNo { get; }
        string CompanyName { get; }
        string DiskType { get; }
        string InvoiceTypeCode { get; }
        string Channel { get; }
        string Version { get; }
        string KeyPwd { get; }
        string TaxAuthorityCode { get; set; }
        string ProductName { get; }
        string AppName { get; }
        ILogging Logger { get; }
    }

    /// <summary>
    /// The host window that shows the plug-in pages; results reach the page through CallBackJsFunction.
    /// </summary>
    public abstract class CefPluginForm : Form
    {
        public abstract void CallBackJsFunction(string jsFunctionName, object data);
    }

    /// <summary>
    /// Base of the plug-ins whose public methods the page calls.
    /// </summary>
    public class CefPagePlugin : IPlugin
    {
        public IPluginHost Host { get; set; }
        public dynamic pluginDynamic { get; set; }
        public CefPluginForm PluginForm { get; set; }
    }

    public interface IBwCreditrating { }

    public interface IDiskInvoiceOpenPlugin { }

    public static class PublicAppInfo
    {
        public static string AppName { get; set; }
    }
}

namespace GALDALIA.Plugin.Core.Interface
{
    public interface IUIManager { }
}
