/*
 * Checks the lookup lists of Dictionaries and the paths of Setting against the data they are read
 * from: every list has entries, string keys keep their leading zeros, and Years has a fixed shape.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace HelperCommon.Tests
{
    public class LookupTests
    {
        [Fact]
        public void EveryLookupListReadsItsFile()
        {
            int[] counts =
            {
                Dictionaries.SubscriberRange.Count, Dictionaries.FullAreaCode.Count, Dictionaries.PhoneAreaCode.Count,
                Dictionaries.MobileAreaCode.Count, Dictionaries.PayWay.Count, Dictionaries.BankCode.Count,
                Dictionaries.CreditCardType.Count, Dictionaries.Month.Count, Dictionaries.EndService.Count,
                Dictionaries.ProductDataType.Count, Dictionaries.DistributionType.Count, Dictionaries.CallPriority.Count,
                Dictionaries.CommonParameters.Count, Dictionaries.URLParameters.Count
            };
            Assert.All(counts, count => Assert.True(count > 0));
            // PayWay is keyed by int, so the expected pair is a KeyValuePair<int, string>.
            Assert.Contains(new KeyValuePair<int, string>(1, "כרטיס אשראי"), Dictionaries.PayWay);
        }

        [Fact]
        public void StringKeyedListsKeepLeadingZeros()
        {
            Assert.Contains(new KeyValuePair<string, string>("04", "בנק יהב"), Dictionaries.BankCode);
            Assert.Equal("01", Dictionaries.Month.First().Key);
        }

        [Fact]
        public void YearsStartsBlankThenCountsOnFromStartYear()
        {
            // Years(2020, 2) gives key "0" with an empty value, then 2020 and the two years after
            // it, three years in all; a count of 0 still gives the start year.
            Assert.Equal(new[] { "0", "2020", "2021", "2022" }, Dictionaries.Years(2020, 2).Select(p => p.Key));
            Assert.Equal(string.Empty, Dictionaries.Years(2020, 2)[0].Value);
            Assert.Equal(new[] { "0", "2020" }, Dictionaries.Years(2020, 0).Select(p => p.Key));
        }

        [Fact]
        public void SettingReadsItsFourPaths()
        {
            // The expected paths are the values in the settings the tests run with, each ending in
            // a separator.
            Assert.Equal(@"C:\CRM\Files\Departments\", Setting.DepartmentFilesPAth);
            Assert.Equal(@"C:\CRM\Files\Categories\", Setting.CategoryFilesPAth);
            Assert.Equal(@"C:\CRM\Files\CategorySources\", Setting.CategorySourceFilesPAth);
            Assert.Equal("http://localhost/CRM/Files/Categories/", Setting.CategoryFilesUrl);
        }
    }
}
