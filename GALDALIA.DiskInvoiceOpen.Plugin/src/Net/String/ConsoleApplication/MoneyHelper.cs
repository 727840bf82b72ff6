/*
 * Converts a decimal amount into the Chinese uppercase money wording, in two independent ways.
 * amountToChinese rounds to cents with the class's own Round, splits the integer part into
 * four-digit groups, words each group with partTranslate, and joins the groups with 万 and 亿
 * markers and 零 fillers. It then appends 元 and either the 角/分 tail or 整. RMBEncode instead walks
 * the digit string of the amount in cents against a fixed unit string; it returns 溢出 past 15
 * digits and 非法数据 on any exception.
 */
using System;
namespace Net.String.ConsoleApplication
{
    /// <summary>
    /// 金额转大写
    /// </summary>
    public class MoneyHelper
    {
        /// <summary>
        /// 大写数字常量
        /// </summary>
        public static string[] chineseDigits = new string[]{ "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
        /// <summary>
        /// 将金额转换为汉字表示，负数转换为中文大写后加【负】
        /// </summary>
        /// <param name="amount">需要转换的数字(整数最大支持到99999999999999，小数为分)</param>
        /// <returns>金额的中文大写表示</returns>
        public static string amountToChinese(decimal amount)
        {
            // The range check comes before sign handling; -12.3 becomes 12.3 with isMinus set, and
            // 负 is prefixed once the integer words are built.
            if (amount > 99999999999999.99m || amount < -99999999999999.99m)
                throw new Exception("参数值超出允许范围 (-99999999999999.99 ～ 99999999999999.99)！");
            bool isMinus = false;
            if (amount < 0)
            {
                isMinus = true;
                amount = amount * -1;
            }
            //精确到分
            long amountInt = Convert.ToInt64(Round(amount, 2) * 100);
            //分
            int cent = (int)(amountInt % 10);
            //角
            amountInt = amountInt / 10;
            // Example 1234.56: amountInt is 123456 and cent is 6, then 12345 gives dime 5, and
            // 1234 is left as the integer part.
            int dime = (int)(amountInt % 10);
            //去除前面的角和分，保留整数部分
            amountInt = amountInt / 10;

            //将金额整数部分分段放在一个整型数组里，每段四位，所以前面的过程除以10000
            int[] parts = new int[20];
            int partsCount = 0;
            // Groups are stored lowest first, so 123456789 gives parts [6789, 2345, 1] and
            // partsCount 3. A zero integer part leaves partsCount at 0.
            for (int i = 0; amountInt != 0; i++)
            {
                int part = (int)(amountInt % 10000);
                parts[i] = part;
                partsCount++;
                amountInt = amountInt / 10000;
            }
            // Set on even groups (units and 亿 level) and read at the next odd 万 group, to decide
            // whether an empty 万 group needs a 零.
            bool beforeWanIsZero = true;  //标志【万】下面一级是不是 0
            string chineseStr = "";
            for (int i = 0; i < partsCount; i++)
            {
                string partChinese = partTranslate(parts[i]);
                if (i % 2 == 0)
                {
                    if ("".Equals(partChinese))
                        beforeWanIsZero = true;
                    else
                        beforeWanIsZero = false;
                }
                if (i != 0)
                {
                    // Trace 100050000: parts [0, 5, 1] build "伍万" and then "壹亿零伍万", because the 万
                    // group 5 lies in 1..999 and so needs a 零 after 亿.
                    if (i % 2 == 0)
                        chineseStr = "亿" + (parts[i - 1] < 1000 && parts[i - 1] > 0 ? "零" : "") + chineseStr;
                    else
                    {
                        // An empty 万 group after a non-empty lower group becomes a single 零 with
                        // no 万 marker; for 100000001, parts [1, 0, 1] give 壹亿零壹.
                        if ("".Equals(partChinese) && !beforeWanIsZero)
                            chineseStr = "零" + chineseStr;
                        else if (!"".Equals(partChinese))
                        {
                            if (parts[i - 1] < 1000 && parts[i - 1] > 0)
                                chineseStr = "零" + chineseStr;
                            chineseStr = "万" + chineseStr;
                        }
                    }
                }
                chineseStr = partChinese + chineseStr;
            }
            if ("".Equals(chineseStr))
                chineseStr = chineseDigits[0];   //整数部分为0, 则表达为【零元】
            if (isMinus)
                chineseStr = "负" + chineseStr;   //原金额为负数

            chineseStr = chineseStr + "元";
            // Tail examples: dime 5 and cent 6 give 伍角陆分, dime 0 and cent 6 give 零陆分, and both 0
            // give 整.
            if (cent == 0 && dime == 0)
                chineseStr = chineseStr + "整";
            else if (cent == 0)          //0 角
                chineseStr = chineseStr + chineseDigits[dime] + "角";
            else if (dime == 0)        //0 分
                chineseStr = chineseStr + "零" + chineseDigits[cent] + "分";
            else          //'角'， '分'都不为 0
                chineseStr = chineseStr + chineseDigits[dime] + "角" + chineseDigits[cent] + "分";

            return chineseStr;
        }
        /// <summary>
        ///  将一个整数分四位一段转换为汉字表达，参数必须大于等于 0, 并且小于 10000.
        /// </summary>
        /// <param name="amountPart"> 参数必须大于等于 0, 并且小于 10000</param>
        /// <returns></returns>
        public static string partTranslate(int amountPart)
        {
            if (amountPart < 0 || amountPart >= 10000)
                throw new Exception("参数必须是大于等于 0，小于 10000 的整数！");

            string[] units = new string[] { "", "拾", "佰", "仟" };

            int temp = amountPart;
            // One pass is made per decimal digit, lowest first, and position i is paired with
            // units[i]. Trailing zeros add nothing because lastIsZero starts true, so 1020 gives
            // 壹仟零贰拾, and 0 gives "", which is how an empty group appears to amountToChinese.
            int amountStrLength = amountPart.ToString().Length;
            bool lastIsZero = true; //在从低位往高位循环时，记录上一位数字是不是 0
            string chineseStr = "";
            for (int i = 0; i < amountStrLength; i++)
            {
                if (temp == 0) //高位已无数据
                    break;
                int digit = temp % 10;
                if (digit == 0) //取到的数字为 0
                {
                    if (!lastIsZero)  //前一个数字不是 0，则在当前汉字串前加“零”字;
                        chineseStr = "零" + chineseStr;
                    lastIsZero = true;
                }
                else //取到的数字不是 0
                {
                    chineseStr = chineseDigits[digit] + units[i] + chineseStr;
                    lastIsZero = false;
                }
                temp = temp / 10;
            }
            return chineseStr;
        }

        /// <summary>
        /// 帮助用户对数据进行指定位数的四舍五入
        /// </summary>
        /// <param name="data">待处理的数据</param>
        /// <param name="digits">需要保留的位数</param>
        /// <returns>返回处理后的数据</returns>
        public static decimal Round(decimal data, int digits)
        {
            // Scales by 10^digits, truncates, and adds one when the dropped fraction is at least
            // 0.5, so 2.345 with 2 digits gives 234.5, then 235, then 2.35.
            double factor = Math.Pow(10, digits);
            decimal scaled = data * (decimal)factor;
            long truncated = (long)scaled;
            if ((scaled - truncated) >= decimal.Parse("0.5")) ++truncated;
            string format = (digits > 0) ? "0." : "0";
            for (int i = 0; i < digits; i++) format += "0";
            return Convert.ToDecimal((truncated / (decimal)factor).ToString(format));
        }
        /// <summary>
        /// 货币转换为人民币大写
        /// </summary>
        /// <param name="num">数字</param>
        /// <returns>转换后的字符串</returns>
        public static string RMBEncode(decimal num)
        {
            try
            {
                string strNumber = "零壹贰叁肆伍陆柒捌玖";
                string strUnit = "万仟佰拾亿仟佰拾万仟佰拾元角分";
                string s = "";
                string str1 = "";
                string str2 = "";
                string returnValue = "";       //返回值    
                // Math.Abs drops the sign, so a negative amount is worded like a positive one.
                // Math.Round on a decimal rounds half to even, so 0.125 becomes 0.12.
                num = Math.Round(Math.Abs(num), 2);  //取绝对值，四舍五入保留2位小数  
                str1 = ((long)(num * 100)).ToString(); //去掉小数点 
                // str1 is the amount in cents; 15 is the length of strUnit, so amounts of 10^13
                // yuan or more return 溢出.
                int len = str1.Length;  // str1长度 
                if (len > 15)
                {
                    return "溢出";
                }
                // Right-aligns the units to the digits: for 123.45, str1 is "12345", len is 5, and
                // strUnit becomes "佰拾元角分".
                strUnit = strUnit.Substring(15 - len);  //截取与str1长度相同的strUnit    
                int i, j, k;
                string str3 = "", str4 = "";
                int countzero = 0;
                for (i = 0; i < len; i++)
                {
                    s = str1.Substring(i, 1);  //截取字符
                    j = Convert.ToInt32(s);
                    // Positions len-3, len-7, len-11 and len-15 hold the 元, 万, 亿 and top 万 units.
                    // Other digits print only when non-zero, with one 零 before them after a run of
                    // zeros.
                    if ((i != len - 3) && (i != len - 7) && (i != len - 11) && (i != len - 15))  // 表示无单位;
                    {
                        if (s.Equals("0"))
                        {
                            str3 = "";
                            str4 = "";
                            countzero = countzero + 1;
                        }
                        else if (!s.Equals("0") && countzero != 0)
                        {
                            str3 = "零" + strNumber.Substring(j * 1, 1);
                            str4 = strUnit.Substring(i, 1);
                            countzero = 0;
                        }
                        else
                        {
                            str3 = strNumber.Substring(j * 1, 1);
                            str4 = strUnit.Substring(i, 1);
                            countzero = 0;
                        }
                    }
                    else // 表示"亿","万","元" 
                    {
                        if ((!s.Equals("0")) && (countzero != 0))
                        {
                            str3 = "零" + strNumber.Substring(j * 1, 1);
                            str4 = strUnit.Substring(i, 1);
                            countzero = 0;
                        }
                        else if ((!s.Equals("0")) && (countzero == 0))
                        {
                            str3 = strNumber.Substring(j * 1, 1);
                            str4 = strUnit.Substring(i, 1);
                            countzero = 0;
                        }
                        else if (s.Equals("0") && countzero >= 3)
                        {
                            str3 = "";
                            str4 = "";
                            countzero = countzero + 1;
                        }
                        else if (len >= 11)
                        {
                            str3 = "";
                            str4 = strUnit.Substring(i, 1);
                            countzero = countzero + 1;
                        }
                        else
                        {
                            str3 = "";
                            str4 = strUnit.Substring(i, 1);
                            countzero = countzero + 1;
                        }
                    }
                    // 亿 and 元 are always written even when their digit is zero, so 100 becomes
                    // 壹佰元整.
                    if (i == (len - 11) || i == (len - 3))  //如果该位是亿位或元位，则必须写上 
                    {
                        str4 = strUnit.Substring(i, 1);
                    }
                    str2 = str2 + str3 + str4;
                    // 整 is added whenever the cent digit is 0, even when the 角 digit is not, so
                    // 1.50 gives 壹元伍角整.
                    if (i == len - 1 && s.Equals("0"))  //最后一位（分）为0时，加上“整” 
                    {
                        str2 += '整';
                    }
                }
                // For a zero amount the loop leaves only 整, so the whole result is replaced.
                if (num == 0)
                {
                    str2 = "零元整";
                }
                return str2;
            }
            catch
            {
                return "非法数据";
            }
        }
    }
}
