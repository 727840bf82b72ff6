/*
 * Pins the exact outputs of the Common helpers: invoice rate, amount and type parsing, XML
 * serialisation, string splitting and joining, number patterns and date formatting. It also pins
 * two MoneyHelper classes, aliased D and N, which must give identical results or both throw. Each
 * case pairs a concrete input with its expected text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Xunit;
using D = GALDALIA.DiskInvoiceOpen.Plugin.MoneyHelper;
using N = Net.String.ConsoleApplication.MoneyHelper;

namespace Tests.Galdalia
{
    public class InvoiceHelperTests
    {
        /// <summary>
        /// Unparsable text gives 0% and 0.00. Exponent notation is read for the amount (150.00),
        /// while its rate comes out 0%.
        /// </summary>
        [Theory]
        [InlineData("0.13", "13%", "0.13")]
        [InlineData("1.5E2", "0%", "150.00")]
        [InlineData("x", "0%", "0.00")]
        public void ConvertInvRateAndAmount_RoundAndFallBackToZero(string value, string rate, string amount)
        {
            Assert.Equal((rate, amount), (InvoiceHelper.ConvertInvRate(value), InvoiceHelper.ConvertInvAmount(value)));
        }

        /// <summary>
        /// Codes 033001900111, 033001900107 and 033001900104 differ only in their last two digits,
        /// giving electronic, roll and no type. The ten-digit codes differ in their seventh and
        /// eighth digits (35, 36, 32, 34). Short or blank codes give the empty string.
        /// </summary>
        [Theory]
        [InlineData("144031539110", "电子发票")]
        [InlineData("033001900111", "电子发票")]
        [InlineData("033001900107", "卷式发票")]
        [InlineData("033001900104", "")]
        [InlineData("133011920001", "机动车发票")]
        [InlineData("3300193530", "增值税专用发票")]
        [InlineData("3300193630", "增值税普通发票")]
        [InlineData("3300193230", "货物运输发票")]
        [InlineData("3300193430", "")]
        [InlineData("33001", "")]
        [InlineData(" ", "")]
        public void GetInvoiceType_ReadsTheCodesPositions(string code, string type)
        {
            Assert.Equal(type, InvoiceHelper.GetInvoiceType(code));
        }
    }

    public class SerializerHelperTests
    {
        public class Item
        {
            public string Name { get; set; }
            public decimal Amount { get; set; }
        }

        [Fact]
        public void ToXmlFromXml_RoundTrip()
        {
            // The "<" and "&" in the name check that escaping survives the round trip.
            var xml = SerializerHelper.ToXml(new Item { Name = "a<b&c", Amount = 1.5m });

            // A utf-16 declaration followed directly by the element shows the output is not
            // indented.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?><Item ", xml);
            var back = SerializerHelper.FromXml<Item>(xml);
            Assert.Equal(("a<b&c", 1.5m), (back.Name, back.Amount));
        }

        [Fact]
        public void SaveXml_ReplacesTheFileLoadXmlReads()
        {
            var file = Path.GetTempFileName();
            // A long write followed by a short one checks that the file is replaced and keeps no
            // tail of the older content.
            SerializerHelper.SaveXml(new Item { Name = new string('x', 500) }, file);
            SerializerHelper.SaveXml(new Item { Name = "short" }, file);

            Assert.Equal("short", ((Item)SerializerHelper.LoadXml(typeof(Item), file)).Name);
            File.Delete(file);
            // A missing file throws FileNotFoundException rather than giving null.
            Assert.Throws<FileNotFoundException>(() => SerializerHelper.LoadXml(typeof(Item), file));
        }
    }

    public class StringHelperTests
    {
        [Fact]
        public void SplitsAndJoins()
        {
            // With the flag set, empty parts are dropped and "B" becomes "b"; without it, empties
            // and case are kept.
            Assert.Equal(new[] { "a", "b" }, StringHelper.GetStrArray("a,,B,", ',', true));
            Assert.Equal(new[] { "a", "", "B" }, StringHelper.GetStrArray("a,,B"));
            Assert.Equal(("a|b", ""), (StringHelper.GetArrayStr(new List<string> { "a", "b" }, "|"), StringHelper.GetArrayStr(new List<string>(), "|")));
            // GetDicStr joins pairs as key=value with "&" whatever separator is passed, and an
            // empty input gives "".
            Assert.Equal(("a=1&b=2", ""), (StringHelper.GetDicStr(new Dictionary<string, string> { ["a"] = "1", ["b"] = "2" }, ","), StringHelper.GetDicStr(new Dictionary<string, string>(), ",")));
            // Properties whose value is null are left out.
            Assert.Equal("Name=x&Count=2", StringHelper.GetObjectStr(new { Name = "x", Count = 2, Empty = (string)null }));
        }

        /// <summary>
        /// IsNumberId accepts digits only, leading zeros included. IsFloat accepts "0" or an
        /// optional minus with exactly two decimals. Both reject null and "".
        /// </summary>
        [Theory]
        [InlineData("007", true, false)]
        [InlineData("12.00", false, true)]
        [InlineData("12", true, false)]
        [InlineData("-0.50", false, true)]
        [InlineData("0", true, true)]
        [InlineData("1a", false, false)]
        [InlineData("", false, false)]
        [InlineData(null, false, false)]
        public void IsNumberIdAndIsFloat_MatchTheirPatterns(string value, bool number, bool money)
        {
            Assert.Equal((number, money), (StringHelper.IsNumberId(value), StringHelper.IsFloat(value)));
        }

        /// <summary>
        /// Values are compared as numbers, so "1.0" equals "1.00", while unparsable text is unequal
        /// even to itself.
        /// </summary>
        [Theory]
        [InlineData("1.0", "1.00", true)]
        [InlineData("1", "2", false)]
        [InlineData("x", "x", false)]
        public void TwoStrDoubleIsEqual_ComparesNumbers(string a, string b, bool equal)
        {
            Assert.Equal(equal, StringHelper.TwoStrDoubleIsEqual(a, b));
        }

        /// <summary>
        /// ConvertDate takes eight digits and gives "" for a date that does not exist, such as
        /// 20230229. ConvertToDate takes fourteen digits.
        /// </summary>
        [Theory]
        [InlineData("20240229", "2024/02/29", "")]
        [InlineData("20230229", "", "")]
        [InlineData("20240102030405", "", "2024/01/02 03:04:05")]
        [InlineData(null, "", "")]
        public void ConvertDateAndConvertToDate_FormatOrGiveEmpty(string date, string day, string time)
        {
            Assert.Equal((day, time), (StringHelper.ConvertDate(date, "yyyy/MM/dd"), StringHelper.ConvertToDate(date, "yyyy/MM/dd HH:mm:ss")));
        }

        [Fact]
        public void Get_uft8_ReplacesWhatUtf8CannotHold()
        {
            // A lone surrogate cannot be encoded, so it comes back as U+FFFD.
            Assert.Equal("发票\uFFFD", StringHelper.Get_uft8("发票\uD800"));
        }
    }

    /// <summary>Both copies of the money helper follow the same rules.</summary>
    public class MoneyHelperTests
    {
        /// <summary>Both copies give the text, or both throw when it is null.</summary>
        static void Same(string text, Func<string> disk, Func<string> net)
        {
            // Assert.Throws needs the exact type, so both copies must throw Exception itself, not
            // a subclass.
            if (text == null)
            {
                Assert.Throws<Exception>(disk);
                Assert.Throws<Exception>(net);
            }
            else
                Assert.Equal((text, text), (disk(), net()));
        }

        /// <summary>
        /// 10005 writes one zero for the empty groups, and 12.345 rounds to 伍分. Fourteen integer
        /// digits are the limit: a 15-digit value throws, and so does -99999999999999.995, which
        /// rounds past the limit.
        /// </summary>
        [Theory]
        [InlineData("0", "零元整")]
        [InlineData("-0.5", "负零元伍角")]
        [InlineData("5.05", "伍元零伍分")]
        [InlineData("12.345", "壹拾贰元叁角伍分")]
        [InlineData("-1234.5", "负壹仟贰佰叁拾肆元伍角")]
        [InlineData("10005", "壹万零伍元整")]
        [InlineData("100000000", "壹亿元整")]
        [InlineData("100010000", "壹亿零壹万元整")]
        [InlineData("1000000000000.01", "壹万亿元零壹分")]
        [InlineData("99999999999999.99", "玖拾玖万玖仟玖佰玖拾玖亿玖仟玖佰玖拾玖万玖仟玖佰玖拾玖元玖角玖分")]
        [InlineData("100000000000000", null)]
        [InlineData("-99999999999999.995", null)]
        public void AmountToChinese_WritesTheGroupsWithTheirUnitsAndZeros(string amount, string text)
        {
            Same(text, () => D.amountToChinese(decimal.Parse(amount)), () => N.amountToChinese(decimal.Parse(amount)));
        }

        /// <summary>
        /// One group of 0 to 9999: 0 gives "", 10 gives no leading zero, 1005 writes one inner
        /// zero, 1200 drops trailing zeros, and values out of range throw.
        /// </summary>
        [Theory]
        [InlineData(0, "")]
        [InlineData(10, "壹拾")]
        [InlineData(1005, "壹仟零伍")]
        [InlineData(1200, "壹仟贰佰")]
        [InlineData(10000, null)]
        [InlineData(-1, null)]
        public void PartTranslate_WritesOneGroupOfFour(int part, string text)
        {
            Same(text, () => D.partTranslate(part), () => N.partTranslate(part));
        }

        /// <summary>
        /// Ties go toward positive infinity: 2.345 becomes 2.35 but -2.345 becomes -2.34.
        /// </summary>
        [Theory]
        [InlineData("2.345", 2, "2.35")]
        [InlineData("-2.345", 2, "-2.34")]
        [InlineData("12345678901234.565", 2, "12345678901234.57")]
        [InlineData("2.5", 0, "3")]
        public void Round_RoundsHalfUp(string value, int digits, string rounded)
        {
            Same(rounded, () => D.Round(decimal.Parse(value), digits).ToString(), () => N.Round(decimal.Parse(value), digits).ToString());
        }

        /// <summary>
        /// Unlike amountToChinese, the sign is dropped and 整 follows even a 角. 12.345 truncates to
        /// 肆分, and 0.05 has no 零元. Thirteen digits give 溢出, and decimal.MaxValue gives 非法数据.
        /// </summary>
        [Theory]
        [InlineData("0", "零元整")]
        [InlineData("0.05", "伍分")]
        [InlineData("-1234.5", "壹仟贰佰叁拾肆元伍角整")]
        [InlineData("12.345", "壹拾贰元叁角肆分")]
        [InlineData("100010000", "壹亿零壹万元整")]
        [InlineData("123400000", "壹亿贰仟叁佰肆拾万元整")]
        [InlineData("9999999999999.99", "玖万玖仟玖佰玖拾玖亿玖仟玖佰玖拾玖万玖仟玖佰玖拾玖元玖角玖分")]
        [InlineData("10000000000000", "溢出")]
        [InlineData("79228162514264337593543950335", "非法数据")]
        public void RMBEncode_WritesEachDigitWithItsUnit(string amount, string text)
        {
            Same(text, () => D.RMBEncode(decimal.Parse(amount)), () => N.RMBEncode(decimal.Parse(amount)));
        }
    }
}
