/*
 * Pairs an invoice type code with a single-invoice amount limit, both held as strings.
 */
namespace GALDALIA.Authorization.Plugin.Models
{
    class InvoiceLimit
    {
        public string Invoicetype
        {
            get; set;
        }

        public string SingleInvoiceAmountLimit { get; set; }
    }
}
