/*
 * Holds the two interface task codes as static read-only strings; being readonly fields rather
 * than const, their values are read at run time instead of being copied into calling code.
 */
namespace GALDALIA.DiskInvoiceOpen.Plugin.Constants
{
    public static class InvoiceTaskCodes
    {
        #region 接口用

        /// <summary>
        /// 税盘注册
        /// </summary>
        public static readonly string BWAPI_DISK_REGISTER = "0000";
        /// <summary>
        /// 开具发票
        /// </summary>
        public static readonly string BWAPI_DISK_OPEN_INVOICE = "1000";
        #endregion
    }
}
