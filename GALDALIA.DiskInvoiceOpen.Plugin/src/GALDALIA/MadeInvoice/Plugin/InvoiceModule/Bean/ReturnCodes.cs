/*
 * Constant return-code strings compared exactly with a reply's returncode text.
 */
namespace GALDALIA.MadeInvoice.Plugin.InvoiceModule.Bean
{
    class ReturnCodes
    {
        public const string SUCCESS = "0";//测试报文文件中是0
        public const string FAILED = "1";
    }
}
