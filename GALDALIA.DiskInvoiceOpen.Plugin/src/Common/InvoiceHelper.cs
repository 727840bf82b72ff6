/*
 * Static helpers that turn raw invoice strings into display text: a tax rate becomes a
 * whole-number percentage, an amount becomes a two-decimal string, and a 10- or 12-character
 * invoice code is classified into an invoice type name. The two converters do not throw; any parse
 * failure yields "0%" or "0.00" instead. The type lookup reads fixed character positions of the
 * code and returns an empty string when no rule matches. A static constructor fills a
 * code-to-type-name dictionary once, before the class is first used.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    /// <summary>
    /// 发票助手
    /// </summary>
    public class InvoiceHelper
    {
        /// <summary>
        /// 发票类型
        /// </summary>
        private static Dictionary<string, string> InvoiceTypeDictionary;

        /// <summary>
        /// 静态构造
        /// </summary>
        static InvoiceHelper()
        {
            // Keys are two-digit type codes and values are the same type names that GetInvoiceType
            // returns. Add throws on a duplicate key, so each code can appear only once.
            InvoiceTypeDictionary = new Dictionary<string, string>();
            InvoiceTypeDictionary.Add("10", "电子发票");
            InvoiceTypeDictionary.Add("11", "卷式发票");
            InvoiceTypeDictionary.Add("03", "机动车发票");
            InvoiceTypeDictionary.Add("01", "增值税专用发票");
            InvoiceTypeDictionary.Add("04", "增值税普通发票");
            InvoiceTypeDictionary.Add("02", "货物运输发票");
        }

        /// <summary>
        /// 将十进制字符串类型的税率转换成百分比
        /// </summary>
        /// <returns></returns>
        public static string ConvertInvRate(string invRate)
        {
            string convertRate = string.Empty;
            try
            {
                // decimal.Parse uses the current culture. The "0%" format multiplies by 100 and
                // shows no decimals, so "0.13" gives "13%". A null input throws
                // ArgumentNullException, which is caught below.
                convertRate = decimal.Parse(invRate).ToString("0%");
            }
            catch (Exception)
            {
                // Null, empty, non-numeric and out-of-range input all end here, so they look the
                // same as a real zero rate.
                convertRate = "0%";
            }
            return convertRate;
        }

        /// <summary>
        /// 转换发票金额
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public static string ConvertInvAmount(string amount)
        {
            string convertAmount = string.Empty;
            try
            {
                // Scientific notation needs NumberStyles.Float because the default Number style
                // rejects an exponent, so "1.5E3" gives "1500.00". A null amount throws at ToLower
                // and ends in the catch.
                if (amount.ToLower().Contains("e"))
                {
                    convertAmount = decimal.Parse(amount, System.Globalization.NumberStyles.Float).ToString("0.00");
                }
                else
                {
                    // Without an exponent the default Number style is used, which also allows
                    // thousands separators; "12.3" gives "12.30".
                    convertAmount = decimal.Parse(amount).ToString("0.00");
                }
            }
            catch (Exception )
            {
                convertAmount = "0.00";
            }
            return convertAmount;
        }

        /// <summary>
        /// 根据发票代码获取发票类型
        /// https://baike.baidu.com/item/%E5%A2%9E%E5%80%GALDALIA%E7%A8%8E%E5%8F%91%E7%A5%A8%E5%8F%B7%E7%A0%81%E6%9F%A5%E8%AF%A2/3198050
        /// </summary>
        /// <param name="invoiceCode"></param>
        /// <returns></returns>
        public static string GetInvoiceType(string invoiceCode)
        {
            // These four exact codes count as electronic before any positional rule is tried.
            List<string> eInvoicePlcy = new List<string>() { "144031539110", "131001570151", "133011501118", "111001571071"/*税务总局*/};
            if (string.IsNullOrWhiteSpace(invoiceCode))
            {
                return string.Empty;
            }
            // For 12-character codes an exact match in the list wins. Otherwise a leading '0'
            // selects by the last two characters (11 is electronic, 06 or 07 is roll), and any
            // other leading character selects motor vehicle only when the eighth character is '2'.
            if (invoiceCode.Length == 12)   //卷票或机动车票或电子发票
            {
                if (eInvoicePlcy.Contains(invoiceCode))
                {
                    return "电子发票";
                }
                
                string firstChar = invoiceCode.Substring(0, 1);
                // fifthChar holds the last two characters, not the fifth.
                string fifthChar = invoiceCode.Substring(invoiceCode.Length - 2, 2);
                if (firstChar.Equals("0"))
                {
                    if (fifthChar.Equals("11"))
                    {
                        return "电子发票";
                    }
                    else if (fifthChar.Equals("06") || fifthChar.Equals("07"))
                    {
                        return "卷式发票";
                    }
                }
                else if (invoiceCode.Substring(7, 1).Equals("2"))
                {
                    return "机动车发票";
                }
            }
            else if (invoiceCode.Length == 10)  //增值税专票、普票或运输发票
            {
                // For 10-character codes the eighth character alone decides: 1 or 5 is special
                // VAT, 3 or 6 is ordinary VAT, and 2 or 7 is freight transport.
                string eighthChar = invoiceCode.Substring(7, 1);
                if (eighthChar.Equals("1") || eighthChar.Equals("5"))
                {
                    return "增值税专用发票";
                }
                if (eighthChar.Equals("3") || eighthChar.Equals("6"))
                {
                    return "增值税普通发票";
                }
                if (eighthChar.Equals("2") || eighthChar.Equals("7"))
                {
                    return "货物运输发票";
                }
            }
            // Reached for any other length, for a 12-character code starting with '0' that has
            // another ending, or for an unmatched digit; for example, a 10-character code whose
            // eighth character is '4' yields "".
            return string.Empty;
        }
        /// <summary>
        /// 解析发票代码获取发票归属
        /// </summary>
        /// <param name="invCode"></param>
        /// <returns></returns>
        public static string GetInvoiceArea(string invCode)
        {
            string invArea = string.Empty;
            try
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                path = path.Substring(0, path.LastIndexOf('\\'));
            }
            catch (Exception)
            {
                invArea = string.Empty;
            }
            return invArea;
        }
    }
}
