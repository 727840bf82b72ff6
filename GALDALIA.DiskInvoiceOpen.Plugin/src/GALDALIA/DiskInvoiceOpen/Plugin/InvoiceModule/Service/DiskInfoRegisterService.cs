/*
 * Registers a tax disk from a request. It reads the disk's information with the request's disk
 * password, stores the disk number, both passwords and that information as the shared CurrentUser,
 * then imports the request's registration code and answers with the disk and tax numbers. Every
 * failure, whether a rejected return code or any exception, comes back as a response with Success
 * "0" and a message instead of being thrown.
 */
using System;
using GALDALIA.Basic.Util.Utils;
using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Api;
using GALDALIA.MadeInvoice.Plugin.InvoiceModule.Bean;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.InvoiceModel;
using GALDALIA.Plugin.Entity.InvoiceOpen.Request;
using GALDALIA.Plugin.Entity.InvoiceOpen.Response.Invoice;

namespace GALDALIA.DiskInvoiceOpen.Plugin.InvoiceModule.Service
{
    public class DiskInfoRegisterService
    {
        /// <summary>
        /// The host the plug-in put in GlobalHost before first using this class; the static fields
        /// below read from it.
        /// </summary>
        internal static dynamic Host = DiskInvoiceOpen.GlobalHost;
        /// <summary>
        /// log and diskApi are taken from Host once, when the type is first used, and are shared by
        /// all calls.
        /// </summary>
        private static readonly ILogging log = Host.log;
        private static readonly DiskApi diskApi=new DiskApi(Host.BWDisk);
        /// <summary>
        /// One static value for the whole process: each successful disk read replaces it, and it is
        /// set before the registration code is imported, so it stays set even when that import
        /// fails.
        /// </summary>
        private static UserConfig _currentUser;
        public static UserConfig CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }



        public static DiskInfoRegisterResponse RegisterDiskInfo(DiskInfoRegisterRequest diskInfoRegRequest)
        {
            // Prefilled so every early or error return still echoes the request's serial number
            // and method code.
            var response = new DiskInfoRegisterResponse { SerialNo = diskInfoRegRequest.SerialNo, MethodCode =diskInfoRegRequest.MethodCode };


            try
            {
                var diskPwd = diskInfoRegRequest.DiskPWD;
                DiskInfo diskMsg = diskApi.GetDiskMessage(diskPwd);

                // Either of the two codes counts as a successful read; anything else ends here
                // with the disk's own message.
                if (!diskMsg.ReturnCode.Equals(ReturnCodes.SUCCESS) && !diskMsg.ReturnCode.Equals("00000000"))
                {
                    response.Success = "0";
                    response.Message = diskMsg.ReturnMsg;
                    return response;
                }

                CurrentUser = new UserConfig()
                {
                    DiskNumber = diskMsg.DiskNumber,
                    DiskPwd = diskInfoRegRequest.DiskPWD,
                    KeyPwd = diskInfoRegRequest.TaxDigitalCertPwd,
                    DiskInfo = diskMsg
                };

                log.Info(string.Format(string.Format("导入注册码：{0}", diskInfoRegRequest.RegisterCode)));
                var diskRespInfo = diskApi.ImportRegCode(diskInfoRegRequest.RegisterCode); //导入注册码
                log.Info("反馈报文");
                log.Info(diskRespInfo.ReturnXml);
                if (!diskRespInfo.IsSuccess)
                {
                    response.Success = "0";
                    response.Message = diskRespInfo.ReturnMsg;
                    return response;
                }

                response.SerialNo = diskInfoRegRequest.SerialNo;
                response.MethodCode = diskInfoRegRequest.MethodCode;
                response.Success = "1";
                response.Message = "成功";
                response.DiskNo = diskMsg.DiskNumber;
                response.TaxNo = diskMsg.TaxNumber;

                return response;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                response.Success = "0";
                response.Message = ex.Message;
                return response;
            }
        }
    }
}
