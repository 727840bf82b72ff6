/*
 * Host seller details, serialized as JSON into the authorization URL's AuthInfoJson query value.
 */
namespace GALDALIA.Authorization.Plugin.Models
{
    class AuthModel
    {
        public string SellerName { get; set; }

        public string TaxRegisterNo { get; set; }

        public string DiskNo { get; set; }
    }
}
