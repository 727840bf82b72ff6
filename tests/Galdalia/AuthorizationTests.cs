/*
 * Runs the Authorization add-in's WPHAuthorization command in a GaldaliaHost and parses its last
 * output line as the JSON answer. A success opens the configured AuthUrl with an AuthInfoJson
 * query; a refusal carries an error code chosen by the disk data or the config.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Galdalia
{
    public class AuthorizationTests
    {
        /// <summary>The limits come from the disk's monitoring data, or for disk type 2 from its tax rates.</summary>
        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void WPHAuthorization_OpensTheAuthorizationPageWithTheTaxpayer(string diskType)
        {
            using (var host = new GaldaliaHost($"{{'DiskType':'{diskType}'}}"))
            {
                var answer = JObject.Parse(host.Run("Authorization WPHAuthorization").Last());

                Assert.True((bool)answer["Success"]);
                // Splitting with a limit of 2 keeps everything after the first marker as the
                // query, even if it contains the marker again.
                var url = host.Opened().Split(new[] { "?AuthInfoJson=" }, 2, StringSplitOptions.None);
                Assert.Equal((string)host.Json("Addins/Authorization/AuthorizationConf.json")["AuthUrl"], url[0]);
                var disk = host.Json("Disk.json");
                // The query is unescaped before parsing, and JToken.EqualityComparer compares by
                // value, so property order does not matter.
                Assert.Equal(new JObject { ["SellerName"] = disk["CompanyName"], ["TaxRegisterNo"] = disk["TaxNo"], ["DiskNo"] = disk["DiskNo"] }, JObject.Parse(Uri.UnescapeDataString(url[1])), JToken.EqualityComparer);
            }
        }

        /// <summary>
        /// Invoice type codes 004007 and 026028 give 2001 and 2003, an empty AuthUrl gives 2002,
        /// and disk type 2 with null Limits gives 3.
        /// </summary>
        [Theory]
        [InlineData("{'InvoiceTypeCode':'004007'}", null, 2001)]
        [InlineData("{'InvoiceTypeCode':'026028'}", null, 2003)]
        [InlineData(null, "{'AuthUrl':''}", 2002)]
        [InlineData("{'DiskType':'2','Limits':null}", null, 3)]
        public void WPHAuthorization_RefusesWithItsErrorCode(string disk, string conf, int code)
        {
            using (var host = new GaldaliaHost(disk))
            {
                host.Patch("Addins/Authorization/AuthorizationConf.json", conf);
                var answer = JObject.Parse(host.Run("Authorization WPHAuthorization").Last());

                Assert.Equal((false, code), ((bool)answer["Success"], (int)answer["ErrorCode"]));
            }
        }
    }
}
