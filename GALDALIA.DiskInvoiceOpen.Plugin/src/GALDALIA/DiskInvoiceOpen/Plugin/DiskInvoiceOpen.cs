/*
 * Exposes the plugin's three operations (registering disk info, reading the current user and
 * issuing an invoice) by forwarding each request to a static service and returning that service's
 * result unchanged.
 */
namespace GALDALIA.DiskInvoiceOpen.Plugin
{
    using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Service;
    using GALDALIA.Plugin.Core;
    using GALDALIA.Plugin.Entity.InvoiceModel;
    using GALDALIA.Plugin.Entity.InvoiceOpen.Request;
    using GALDALIA.Plugin.Entity.InvoiceOpen.Response.Invoice;
    using System;
    using System.Collections;

    [PluginExport(Name = "DiskOpenInvoice",State=PluginState.Stop,Sort=0)]
    public class DiskInvoiceOpen : IDiskInvoiceOpenPlugin, IPlugin
    {
        /// <summary>
        /// 开票的GlobalHost,全局
        /// </summary> 
        public static Object GlobalHost { get; set; }
        public IPluginHost Host { get; set; }
        private Queue invoiceTasks = new Queue();

        public DiskInfoRegisterResponse RegisterDiskInfo(DiskInfoRegisterRequest diskInfoRegRequest)
        {
            // Each entry point copies Host into the static GlobalHost before delegating;
            // DiskInfoRegisterService takes its Host from it when first used.
            GlobalHost = Host;
            return InvoiceModule.Service.DiskInfoRegisterService.RegisterDiskInfo(diskInfoRegRequest);
        }

        public UserConfig GetCurrentUser()
        {
            // CurrentUser is returned as the registration service holds it; this method adds no
            // check of its own.
            GlobalHost = Host;
            return InvoiceModule.Service.DiskInfoRegisterService.CurrentUser;
        }

        public InvoiceOpenResponse OpenInvoice(InvoiceOpenRequest invOpenRequest)
        {
            GlobalHost = Host;
            // Duplicate task ids, seller matching and the disk call are handled inside
            // InvoiceOpenService; errors inside its try come back as Success "0" with a Message.
            return InvoiceOpenService.OpenInvoice(invOpenRequest);
        }
    }
}
