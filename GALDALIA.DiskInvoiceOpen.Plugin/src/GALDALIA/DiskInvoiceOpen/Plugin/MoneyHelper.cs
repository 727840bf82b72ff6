/*
 * Turns decimal amounts into uppercase Chinese money text in two independent ways. amountToChinese
 * rounds to cents with Round, splits the yuan part into four-digit groups from the lowest up,
 * translates each group with partTranslate, joins the groups with 万, 亿 and 零 by the rules below,
 * then appends 元 and either 角/分 or 整; it throws on out-of-range input. RMBEncode instead walks the
 * digit string of the cent count against a unit string and returns fallback text rather than
 * throwing. The only shared state is the chineseDigits array.
 */
using System;

namespace GALDALIA.DiskInvoiceOpen.Plugin
{
    public class MoneyHelper
    {
        /// <summary>
        /// Indexed by digit value 0 to 9, so chineseDigits[d] is the numeral for d; it is public
        /// and writable, so changes affect every conversion.
        /// </summary>
        public static string[] chineseDigits = new string[]{"零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖"};
        /// <summary>
        /// 转换为中文金额
        /// </summary>
        /// <param name="amount">数值必须介于 -99999999999999.99 ～ 99999999999999.99 之间。</param>
        public static string amountToChinese(decimal amount)
        {
            if ((amount > 99999999999999.99m) || (amount < -99999999999999.99m))
            {
                throw new Exception("参数值超出允许范围 (-99999999999999.99 ～ 99999999999999.99)！");
            }
            //负数
            bool bNegative = false;
            if (amount < 0)
            {
                bNegative = true;
                amount = amount * -1;
            }
            // Example: 12.345 rounds half up to 12.35, giving 1235 cents, so cent is 5, dime is 3
            // and amountInt becomes 12.
            long amountInt = Convert.ToInt64(Round(amount, 2) * 100);

            //分
            int cent = (int)(amountInt % 10);
            amountInt = amountInt / 10;
            //角
            int dime = (int)(amountInt % 10);
            amountInt = amountInt / 10;

            // The range check keeps the yuan part to at most 14 digits, so at most 4 of these
            // slots are filled.
            int[] parts = new int[20];
            int partlen = 0;
            //特殊处理前一个部分的数是否全为0
            /*
             * 如果整数部分的前一万位组中出现“0000”的情况，那么第二个万位组后就不应加“亿”字了，如果这里计算出来的值为37589 0742 9435，中文金额应为：“叁万柒仟伍佰捌拾玖亿零柒佰肆拾贰万玖仟肆佰叁拾伍元”。如果整数部分的前一万位组中出现“0000”的情况，那么在第一个万位组后也不应加“万”字，如果这里计算出来的值为3758 0742 9435，中文金额应为：“叁仟柒佰伍拾捌亿零柒佰肆拾贰万玖仟肆佰叁拾伍元”。
             */
            bool zeroBeforePart = true;
            //万以上的整数部分
            long integer = amountInt;

            //分解为万以上和以下部分，每4个一组，分别翻译
            while (integer != 0)
            {
                // Lowest group first: 1234567890 gives parts 7890, 3456, 12.
                int part = (int)(integer % 10000);
                parts[partlen] = part;
                partlen++;
                integer = integer / 10000;
            }

            //整数部分开始解析
            zeroBeforePart = true;
            string wanTxt = "";
            for (int i = 0; i < partlen; i++)
            {
                //每个部分翻译成汉字
                string translation = partTranslate(parts[i]);
                // Even groups are the ones that end in yuan or in 亿; this flag records whether the
                // latest one was empty, which the next (万) group reads.
                if (i % 2 == 0)
                {
                    if ("".Equals(translation))
                    {
                        zeroBeforePart = true;
                    }
                    else
                    {
                        zeroBeforePart = false;
                    }
                }
                if (i != 0)
                {
                    if (i % 2 == 0)
                    {
                        // Example: 100050000 gives parts 0, 5, 1 and builds 伍万, then 亿零伍万 because
                        // the group below is 5, then 壹亿零伍万.
                        wanTxt = "亿" + (parts[i - 1] < 1000 && parts[i - 1] > 0 ? "零" : "") + wanTxt;
                    }
                    else
                    {
                        // A 万 group of all zeros gets no 万, only a 零 when the group below it is not empty.
                        if ("".Equals(translation) && !zeroBeforePart)
                        {
                            // Example: 100000001 gives parts 1, 0, 1: 壹, then 零壹, then 壹亿零壹.
                            wanTxt = "零" + wanTxt;
                        }
                        else if (!"".Equals(translation))
                        {
                            // Example: 10005 gives parts 5, 1, so the text becomes 壹万零伍.
                            if (parts[i - 1] < 1000 && parts[i - 1] > 0)
                            {
                                //如果万以下的数非0且千位上为0,加一个零
                                wanTxt = "零" + wanTxt;
                            }
                            wanTxt = "万" + wanTxt;
                        }
                    }
                }
                // Each group is prepended, so higher groups end up on the left.
                wanTxt = translation + wanTxt;
            }
            // An empty integer part means under one yuan, so the text starts with 零元; a negative
            // value gets 负 in front either way.
            if ("".Equals(wanTxt))
            {
                wanTxt = chineseDigits[0];
            }
            if (bNegative)
            {
                //负数
                wanTxt = "负" + wanTxt;
            }
            wanTxt += "元";
            /*
             * 如果“角”位和“分”位全为0，则加“整”字。如果“角”位和“分”位不全为0，但“角”位为0，“分”位不为0，中文金额中间应加一个“零”字。
             */
            if (cent == 0 && dime == 0)
            {
                wanTxt += "整";
            }
            else if (cent == 0)
            {
                //分为0，而角不为0
                wanTxt = wanTxt + chineseDigits[dime] + "角";
            }
            /*
             * 当“角”位为0、“分”位不为0时，在“分”前加“零”。
             */
            else if (dime == 0)
            {
                wanTxt = wanTxt + "零" + chineseDigits[cent] + "分";
            }
            else
            {
                // Example: 12.35 ends as 壹拾贰元叁角伍分.
                wanTxt = wanTxt + chineseDigits[dime] + "角" + chineseDigits[cent] + "分";
            }
            return wanTxt;
        }

        //部分(四位)数字转化为中文
        public static string partTranslate(int amountPart)
        {
            // Callers pass one four-digit group, so 0 to 9999 is the only valid range.
            if (amountPart < 0 || amountPart >= 10000)
            {
                throw new Exception("参数必须是大于等于 0，小于 10000 的整数！");
            }
            string[] units = {"", "拾", "佰", "仟"};
            int temp = amountPart;

            string amountStr = amountPart.ToString();
            int amountStrLength = amountStr.Length;
            bool lastIsZero = true; //在从低位往高位循环时，记录上一位数字是不是 0
            string chineseStr = "";

            // Walks digits from lowest to highest; i picks the unit, so the digit at position i
            // gets units[i].
            for (int i = 0; i < amountStrLength; i++)
            {
                // Only reached for 0, which yields an empty string that amountToChinese treats as
                // an empty group.
                if (temp == 0) //高位已无数据
                    break;
                int digit = temp % 10;
                if (digit == 0) //取到的数字为 0
                {
                    // lastIsZero starts true, so trailing zeros add nothing and a run of inner
                    // zeros adds a single 零: 1001 gives 壹仟零壹, and 1010 gives 壹仟零壹拾.
                    if (!lastIsZero) //前一个数字不是 0，则在当前汉字串前加“零”字;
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
        /// Rounds half up by scaling by 10^digits and truncating; this file calls it only with
        /// non-negative values and 2 digits.
        /// </summary>
        public static decimal Round(decimal data, int digits)
        {
            var n = Math.Pow(10, digits);
            var m = data * (decimal)n;
            var m2 = (long) m;
            if (m - m2 >= decimal.Parse("0.5"))
                m2 = m2+1;
            // Builds a format with one zero per digit, for example 0.00 when digits is 2, so the
            // result is cut to exactly that many places.
            var strZero = digits > 0 ? "0." : "0";
            for (var i = 0; i < digits; i++)
                strZero = strZero + "0";
            return Convert.ToDecimal((m2/(decimal)n).ToString(strZero));
        }

        /// <summary>
        /// 人民币 数字 转汉字 工具
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string RMBEncode(decimal num)
        {
            try
            {
                // The character at index d is the numeral for digit d.
                string strNum = "零壹贰叁肆伍陆柒捌玖";
                // One unit per position, from the highest 万 down to 分; cutting the front off keeps
                // the last iLen units so each digit lines up with its unit.
                string strUnit = "万仟佰拾亿仟佰拾万仟佰拾元角分";
                string strChar = "";
                string strRMB = "";
                string returnValue = "";
                int i, iLen;
                string strA = "";
                string strB = "";
                int flag = 0;

                // The sign is dropped, so a negative amount gives the same text as its absolute
                // value.
                num = Math.Round(Math.Abs(num), 2); //对于数值进行修约，防止出现0.99999999的情况
                strRMB = ((long)(num * 100)).ToString();//(num * 100)相当于把数中的小数点后的数字通过移动保留到了整数的前面
                iLen = strRMB.Length;
                // More than 15 cent digits, that is above 9999999999999.99, returns the overflow
                // text; a cent count too large for a long throws instead and ends in the catch.
                if (iLen > 15)
                {
                    return "溢出";
                }
                // Example: 1234.56 gives strRMB 123456 and iLen 6, so the units become 仟佰拾元角分.
                strUnit = strUnit.Substring(15 - iLen); //substring为截取子串
                for (i = 0; i < iLen; i++)
                {
                    strChar = strRMB.Substring(i, 1); //substring为截取子串
                    int indexNum=Convert.ToInt32(strChar);
                    // Positions iLen-3, -7, -11 and -15 hold the 元, 万, 亿 and top 万 digits; all
                    // other digits take this branch.
                    if (i != (iLen - 3) && i != (iLen - 7) && i != (iLen - 11) && i != (iLen - 15))
                    {
                        if (strChar == "0")
                        {
                            strA = "";
                            strB = "";
                            // flag counts zeros since the last non-zero digit, so the next
                            // non-zero digit gets one 零 in front.
                            flag = flag + 1;
                        }
                        else if (strChar != "0" && flag != 0)
                        {
                            strA = "零" + strNum.Substring(indexNum * 1, 1);
                            strB = strUnit.Substring(i, 1); //substring为截取子串
                            flag = 0;
                        }
                        else
                        {
                            strA = strNum.Substring(indexNum * 1, 1);
                            strB = strUnit.Substring(i, 1); //substring为截取子串
                            flag = 0;
                        }
                    }
                    else  //以万元和亿为单位的小于万的数字后面也都是0，加“万”或者“亿”即可不用再补“零”
                    {
                        if (strChar != "0" && flag != 0)
                        {
                            strA = "零" + strNum.Substring(indexNum * 1, 1);
                            strB = strUnit.Substring(i, 1); //substring为截取子串
                            flag = 0;
                        }
                        else if (strChar != "0" && flag == 0)
                        {
                            strA = strNum.Substring(indexNum * 1, 1);
                            strB = strUnit.Substring(i, 1);
                            flag = 0;
                        }
                        else if (strChar == "0" && flag >= 3)
                        {
                            strA = "";
                            strB = "";
                            flag = flag + 1;
                        }
                        else if(iLen>=11)
                        {
                            strA = "";
                            strB = strUnit.Substring(i, 1);
                            flag = flag + 1;
                        }
                        else
                        {
                            strA = "";
                            strB = strUnit.Substring(i, 1);
                            flag = flag + 1;
                        }
                    }
                    // The 亿 and 元 positions always emit their unit, even when the digit is zero.
                    if (i == (iLen - 11) || i == (iLen - 3)) //如果数据到了亿或者万位，即使为0，也要显示“亿”和“万”
                    {
                        strB = strUnit.Substring(i, 1); //substring为截取子串
                    }
                    returnValue = returnValue + strA+strB;
                    // A zero last (分) digit appends 整. Example: 1005 gives digits 100500, which
                    // reads as 壹仟零伍元整.
                    if (i == iLen - 1 && strChar == "0")
                    {
                        returnValue = returnValue + "整";
                    }
                }
                // Zero would otherwise give a lone digit string, so the whole text is replaced.
                if (num == 0)
                {
                    returnValue = "零元整";
                }
                return returnValue;
            }
            catch
            {
                // Any exception during conversion gives this fallback text instead of propagating.
                return "非法数据";
            }
        }
    }
}
