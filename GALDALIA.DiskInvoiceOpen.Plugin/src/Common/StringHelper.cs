/*
 * String utilities that split delimited text into lists, join lists and dictionaries into
 * delimited text, flatten an object's public properties into key=value pairs, run regex checks on
 * numeric text, and reformat compact date strings. GetObjectStr builds a dictionary and passes it
 * to GetDicStr, which joins the pairs with '=' and '&'. The parse-based helpers catch every
 * exception and return false or an empty string instead of throwing.
 */
namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;

    /// <summary>
    /// 字符串帮助类
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// 将一组以固定分隔符号隔开的字符串转换为一个List
        /// </summary>
        /// <param name="str">要分隔的字符串</param>
        /// <param name="speater">分隔符</param>
        /// <param name="toLower">是否将字符串转换化小写</param>
        public static List<string> GetStrArray(string str, char speater, bool toLower)
        {
            List<string> stringArray = new List<string>();
            // Split keeps the empty pieces between adjacent separators and the filter drops them,
            // so "a,,B" with ',' and toLower gives ["a","b"]. A null str throws.
            foreach (string text in str.Split(speater))
            {
                if (!string.IsNullOrEmpty(text) && text != speater.ToString())
                {
                    string item = text;
                    if (toLower)
                    {
                        item = text.ToLower();
                    }
                    stringArray.Add(item);
                }
            }
            return stringArray;
        }

        /// <summary>
        /// 转换为字符串。用逗号分隔。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string[] GetStrArray(string str)
        {
            // Unlike the overload above, empty pieces are kept, so "a,,b" gives three elements.
            return str.Split(',');
        }

        /// <summary>
        /// 将数据的值转成字符串
        /// </summary>
        /// <param name="list">数组列表</param>
        /// <param name="speater">分隔符</param>
        public static string GetArrayStr(List<string> list, string speater)
        {
            StringBuilder sb = new StringBuilder();

            // The last element gets no separator after it, so ["a","b"] with ";" gives "a;b", and
            // an empty list gives "".
            for (int i = 0; i < list.Count; i++)
            {
                if (i == list.Count - 1)
                {
                    sb.Append(list[i]);
                    continue;
                }
                sb.Append(list[i]);
                sb.Append(speater);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 将dic里的值转成url字符串
        /// </summary>
        /// <param name="dic">Dictionary字典</param>
        public static string GetDicStr(Dictionary<string, string> dic, string speater)
        {
            StringBuilder sb = new StringBuilder();

            // Values are appended as they are, and every pair ends with '&'. The final '&' is cut
            // off below, so {a:1, b:2} gives "a=1&b=2" in dictionary enumeration order.
            foreach (string key in dic.Keys)
            {
                sb.Append(key);
                sb.Append("=");
                // 请求参数不需要编码
                sb.Append(dic[key]);
                sb.Append("&");
            }
            if (sb.Length == 0)
            {
                return string.Empty;
            }
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        /// <summary>
        /// 将对象属性转换为key-value对
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetObjectStr(object obj)
        {
            Dictionary<string, string> valuePairs = new Dictionary<string, string>();
            // Public properties from GetProperties are read, and those whose value is null are
            // skipped. An indexed property would throw at GetValue, because no index arguments are
            // passed.
            foreach (PropertyInfo info in obj.GetType().GetProperties())
            {
                string normalizationName = info.Name;
                if (info.GetValue(obj, null) != null)
                {
                    // The getter runs a second time here, once for the null check and once for the
                    // value.
                    valuePairs.Add(normalizationName, info.GetValue(obj, null).ToString());
                }
            }
            return StringHelper.GetDicStr(valuePairs, "&");
        }

        #region Private Method
        /// <summary>
        /// 判断是否数字
        /// </summary>
        public static bool IsNumberId(string _value)
        {
            // The pattern accepts any run of digits, including leading zeros such as "007". Signs,
            // dots and letters fail, and empty input is rejected by QuickValidate.
            return QuickValidate("^[1-9]*[0-9]*$", _value);
        }

        /// <summary>
        /// 判断是否货币格式XXXX.XX
        /// </summary>
        public static bool IsFloat(string _value)
        {
            // Accepts an optional minus with a decimal point, such as "12.5", "0.05", ".00" or
            // "12.", or a lone "0". A plain integer such as "12" fails, because the first branch
            // needs a dot.
            return QuickValidate(@"^-?([1-9]\d*\.\d*|0\.\d*[1-9]\d*|0?\.0+|0)$", _value);
        }

        /// <summary>
        /// 快速验证一个字符串是否符合指定的正则表?达式
        /// </summary>
        /// <param name="_express">正则表达式</param>
        /// <param name="_value">要验证的字符串</param>
        public static bool QuickValidate(string _express, string _value)
        {
            // Null and empty input both return false without matching, so even a pattern that
            // allows empty text rejects "".
            if (_value == null) return false;
            Regex myRegex = new Regex(_express);
            if (_value.Length == 0)
            {
                return false;
            }
            return myRegex.IsMatch(_value);
        }
        /// <summary>
        /// 判断两个字符串的小数是否相同
        /// </summary>
        /// <returns>相同返回ture，不相同返回false</returns>
        public static bool TwoStrDoubleIsEqual(string para1, string para2)
        {
            try
            {
                // Decimal equality ignores scale, so "1.50" and "1.5" are equal; null or
                // unparsable input returns false.
                if (decimal.Parse(para1) == decimal.Parse(para2))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static string ConvertDate(string date, string fmt = "yyyy-MM-dd")
        {
            try
            {
                // The input must be exactly in yyyyMMdd form for the current culture, and it
                // becomes yyyy-MM-dd by default; any mismatch returns an empty string.
                DateTime dt = DateTime.ParseExact(date, "yyyyMMdd", System.Threading.Thread.CurrentThread.CurrentCulture);
                return dt.ToString(fmt);
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        public static string ConvertToDate(string date, string fmt = "yyyy-MM-dd")
        {
            try
            {
                // Each offset counts the separators inserted before it, so a 14-character
                // yyyyMMddHHmmss string becomes yyyy/MM/dd HH:mm:ss for DateTime.Parse. Any
                // exception returns an empty string.
                date = date.Insert(4, "/");
                date = date.Insert(7, "/");
                date = date.Insert(10, " ");
                date = date.Insert(13, ":");
                date = date.Insert(16, ":");
                DateTime dt = DateTime.Parse(date);
                return dt.ToString(fmt);
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        #region xml 特殊字符
        public static string Get_uft8(string unicodeString)
        {

            // Encoding to UTF-8 and decoding back gives the same text for well-formed strings; the
            // default UTF8Encoding turns a lone surrogate into U+FFFD.
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] encodedBytes = utf8.GetBytes(unicodeString);
            string decodedString = utf8.GetString(encodedBytes);
            return decodedString;
        }
        #endregion
        #endregion
    }

}
