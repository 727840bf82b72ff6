using System.Collections.Generic;
using System.Xml.Serialization;

namespace GALDALIA.Plugin.Entity.CefModel
{
    /// <summary>
    /// The answer of every page call.
    /// </summary>
    public class CefResponseMsg
    {
        public bool Success { get; set; }
        public int ErrorCode { get; set; }
        public string CustomMsg { get; set; }
        public object Data { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.NetworkChannel
{
    /// <summary>
    /// The answer of a server call.
    /// </summary>
    public class ResultModel
    {
        public bool Success { get; set; }
        public string Code { get; set; }
        public string ErrorMessage { get; set; }
        public object Model { get; set; }
        public string ResultData { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.HttpModel
{
    public class InvocieLimitInfo
    {
        public string DiskNo { get; set; }
        public string TaxNo { get; set; }
        public string InvoiceType { get; set; }
        public string AmountLimit { get; set; }
        public string TotalLimit { get; set; }
    }

    public class TaxRateModel
    {
        public string type { get; set; }
        public string dzkpxe { get; set; }
        public string zsljxe { get; set; }
    }

    public class TaxRateInfo
    {
        public List<TaxRateModel> taxRate { get; set; } = new List<TaxRateModel>();
    }

    public class TaxRateInfoModel
    {
        public TaxRateInfo data { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.CreditratingModel
{
    public class CheckAuth
    {
        public string clientType { get; set; }
        public string clientVersion { get; set; }
        public string creditCode { get; set; }
    }

    public class AuthResult
    {
        public string corpName { get; set; }
        public string creditCode { get; set; }
        public string authStatus { get; set; }
        public string upUploadStatus { get; set; }
        public bool protocolShow { get; set; }
    }

    public class NoticeAuth
    {
        public string clientType { get; set; }
        public string clientVersion { get; set; }
        public string confirmTime { get; set; }
        public string creditCode { get; set; }
        public string operateType { get; set; }
        public string downFinishTime { get; set; }
        public string downUploadStatus { get; set; }
        public string upFinishTime { get; set; }
        public string upUploadStatus { get; set; }
    }

    public class AuthType
    {
        public string authType { get; set; }
        public string authTime { get; set; }
        public string clientType { get; set; }
        public string clientVersion { get; set; }
        public string corpName { get; set; }
        public string creditCode { get; set; }
    }

    public class BuyerParamModel
    {
        public string password { get; set; }
        public string taxPlateId { get; set; }
        public string areaCode { get; set; }
        public string diskNo { get; set; }
        public string certificateType { get; set; }
        public string buyerTaxNo { get; set; }
    }

    public class BuyerPwd
    {
        public string keyPwd { get; set; }
        public string platPwd { get; set; }
    }

    public class ReviewModel
    {
        public string upUploadStatus { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.HtmlModel
{
    public class BuyerForHtmlModel
    {
        public string corpName { get; set; }
        public string creditCode { get; set; }
        public string passwordKey { get; set; }
        public string platPwd { get; set; }
        public bool isShowPassword { get; set; }
        public bool btnEnable { get; set; }
    }

    public class PageInfo
    {
        public string title { get; set; }
        public string content { get; set; }
    }

    public class BottomInfo
    {
        public string img { get; set; }
        public string title { get; set; }
        public string content { get; set; }
    }

    public class HtmlConfigModel
    {
        public string useDate { get; set; }
        public string useCount { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.BuriedPoint
{
    public enum ClickEventEnum { Click_IntelligentRisk_GoToCheckAuthStatus }
}

namespace GALDALIA.Plugin.Entity.ActivexToken
{
    public class ActiveXResult
    {
        public bool IsSuccess { get; set; }
        public string ErrMsg { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.UIManager
{
    public class UIElement
    {
        public string CssID { get; set; }
        public string HtmlID { get; set; }
        public string ImgUrl { get; set; }
        public string ParentID { get; set; }
        public string Text { get; set; }
        public string Visiability { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.InvoiceModel
{
    public class BaseResponse
    {
        public string Id { get; set; }
        public string ReturnCode { get; set; }
        public string ReturnMsg { get; set; }
        public bool IsSuccess { get; set; }
        public string ReturnXml { get; set; }
    }

    /// <summary>
    /// What reading the tax disk tells; ReturnCode "0" or "00000000" means it was read.
    /// </summary>
    public class DiskInfo
    {
        public string ReturnCode { get; set; }
        public string ReturnMsg { get; set; }
        public string DiskNumber { get; set; }
        public string TaxNumber { get; set; }
        public string TaxName { get; set; }
    }

    public class UserConfig
    {
        public string DiskNumber { get; set; }
        public string DiskPwd { get; set; }
        public string KeyPwd { get; set; }
        public DiskInfo DiskInfo { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.InvoiceOpen.Request
{
    public class DiskInfoRegisterRequest
    {
        public string SerialNo { get; set; }
        public string MethodCode { get; set; }
        public string DiskPWD { get; set; }
        public string TaxDigitalCertPwd { get; set; }
        public string RegisterCode { get; set; }
    }

    /// <summary>
    /// An invoice to issue; its serialised elements are the input of the disk's FPKJ message.
    /// </summary>
    [XmlRoot("fpkj")]
    public class InvoiceOpenRequest
    {
        [XmlIgnore] public string SerialNo { get; set; }
        [XmlIgnore] public string MethodCode { get; set; }
        [XmlElement("yylxdm")] public string ApplicationType { get; set; }
        [XmlElement("fplxdm")] public string InvoiceType { get; set; }
        [XmlElement("ghdwmc")] public string BuyerName { get; set; }
        [XmlElement("xhdwsbh")] public string SellerTaxNo { get; set; }
        [XmlElement("xhdwmc")] public string SellerName { get; set; }
        [XmlArray("fyxm"), XmlArrayItem("group")] public List<InvoiceDetail> InvoiceDetailsList { get; set; } = new List<InvoiceDetail>();
    }

    /// <summary>
    /// One line of an invoice.
    /// </summary>
    public class InvoiceDetail
    {
        [XmlElement("spmc")] public string GoodsName { get; set; }
        [XmlElement("je")] public string Amount { get; set; }
        [XmlElement("sl")] public string TaxRate { get; set; }
    }
}

namespace GALDALIA.Plugin.Entity.InvoiceOpen.Response.Invoice
{
    public class DiskInfoRegisterResponse
    {
        public string SerialNo { get; set; }
        public string MethodCode { get; set; }
        public string Success { get; set; }
        public string Message { get; set; }
        public string DiskNo { get; set; }
        public string TaxNo { get; set; }
    }

    public class InvoiceOpenResponse
    {
        public string BuyerName { get; set; }
        public string SerialNo { get; set; }
        public string MethodCode { get; set; }
        public string Success { get; set; }
        public string Message { get; set; }
        public string InvoiceCode { get; set; }
        public string InvoiceNo { get; set; }
        public string InvoiceTotalPrice { get; set; }
        public string InvoiceDate { get; set; }
        public string TaxControlCode { get; set; }
        public string InvoiceCheckCode { get; set; }
    }
}
