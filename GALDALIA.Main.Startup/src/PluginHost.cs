using System;
using System.IO;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Utils.Net;
using GALDALIA.Stubs;
using Newtonsoft.Json;

namespace GALDALIA.Main.Startup
{
    /// <summary>
    /// The host every plug-in gets: the tax disk's identity, the values in HostSettings.json beside
    /// the host, and the services the plug-ins reach by name through Host or pluginDynamic.
    /// </summary>
    public class PluginHost : IPluginHost
    {
        static readonly DefaultDiskChannelPlugin disk = new DefaultDiskChannelPlugin();

        public PluginHost()
        {
            var data = DefaultDiskChannelPlugin.Disk;
            DiskNo = data.DiskNo;
            TaxNo = data.TaxNo;
            CompanyName = data.CompanyName;
            DiskType = data.DiskType;
            InvoiceTypeCode = data.InvoiceTypeCode;
            JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostSettings.json")), this);
            var configs = new ConfigsManager(this);
            SysConfigsManager = configs;
            UserConfigsManager = configs;
            PublicAppInfo.AppName = AppName;
        }

        public string DiskNo { get; set; }
        public string TaxNo { get; set; }
        public string CompanyName { get; set; }
        public string DiskType { get; set; }
        public string InvoiceTypeCode { get; set; }
        public string Channel { get; set; }
        public string Version { get; set; }
        public string KeyPwd { get; set; }
        public string TaxAuthorityCode { get; set; }
        public string ProductName { get; set; }
        public string AppName { get; set; }
        /// <summary>Where the start asks for the download address of an update (none: no update).</summary>
        public string UpdateUrl { get; set; }
        public string UpdateFile { get; set; }
        public ILogging Logger => log;
        public ILogging log { get; } = LoggingManager.GetDefaultLogging();

        public IHttpFinance HttpFinance { get; } = new FinanceServer();
        public IHttpUserCenterUtil UserCenter { get; } = new UserCenterServer();
        public IHttpServerHelper HttpServerHelper { get; } = new UIConfigServer();
        public IBuriedPoint BuriedPoint { get; } = new ClickTracking();
        public ISyncDataPlugin SyncDataUtil { get; } = new InvoiceSync();
        public IConfigsManagerPlugin SysConfigsManager { get; }
        public IUserConfigsManagerPlugin UserConfigsManager { get; }
        public IJXTokenPlugin JXTokenPlugin => disk;
        public IJSDiskHelper JSDiskHelper => disk;
        public IBWDiskHelper BWDisk => disk;
        public IOpenInvoicePlugin OpenInvoice => disk;
    }
}
