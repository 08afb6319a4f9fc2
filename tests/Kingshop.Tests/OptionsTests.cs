/*
 * Checks how KS2_Options stores and reads shop options by EOptionsKey and system options by name.
 * It also covers how IsOptionsTrue applies its default, reaching a shop's options through a retail
 * order, and reading JD options from the stub. Missing values are expected to read as an empty
 * string.
 */
using Kingshop.Bll;
using Kingshop.Entity;
using Xunit;

namespace Kingshop.Tests
{
    public class OptionsTests : TestBase
    {
        [Fact]
        public void ShopAndSystemOptionsAreSavedAndRead()
        {
            var options = new KS2_Options();
            Assert.Equal(1, options.SaveOptions("S1", EOptionsKey.OpenAGFunc, "0"));
            // Saving the same shop key again should overwrite, so the later "1" is read back.
            options.SaveOptions("S1", EOptionsKey.OpenAGFunc, "1");
            options.SaveSystemOptions("KS_RestoreRetailOrderCallApi", "true");

            Assert.Equal("1", options.GetOptions("S1", EOptionsKey.OpenAGFunc));
            Assert.Equal("", options.GetOptions("S2", EOptionsKey.OpenAGFunc));
            Assert.Equal("true", options.GetOptionsData("KS_RestoreRetailOrderCallApi"));
            // A system option is not seen through a shop-scoped read, so S1 gets "" here.
            Assert.Equal("", options.GetOptionsData("S1", "KS_RestoreRetailOrderCallApi"));
            Assert.Equal("1", options.GetOptionsData("S1", "OpenAGFunc"));
        }

        [Fact]
        public void IsOptionsTrueFallsBackToDefaultOnlyWhenNothingIsStored()
        {
            var options = new KS2_Options();
            Assert.False(options.IsOptionsTrue("S1", EOptionsKey.OpenAGFunc));
            Assert.True(options.IsOptionsTrue("S1", EOptionsKey.OpenAGFunc, true));

            options.SaveOptions("S1", EOptionsKey.OpenAGFunc, "0");
            // A stored "0" wins over the default true; the default applies only when nothing is
            // stored.
            Assert.False(options.IsOptionsTrue("S1", EOptionsKey.OpenAGFunc, true));
            options.SaveOptions("S1", EOptionsKey.OpenAGFunc, "true");
            Assert.True(options.IsOptionsTrue("S1", EOptionsKey.OpenAGFunc));
        }

        [Fact]
        public void KSCustomerOptionsAreReadThroughTheRetailOrdersShop()
        {
            Sql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, EOrderID) VALUES ('R1', 'S1', 'E1')");
            new KS2_Options().SaveOptions("S1", EOptionsKey.OpenAGFunc, "1");
            // R1's KSCustomer_ID is S1, so it reads S1's option; R2 does not exist and yields "".
            Assert.Equal("1", KS2_Options.GetKSCustomerOptions("R1", "OpenAGFunc"));
            Assert.Equal("", KS2_Options.GetKSCustomerOptions("R2", "OpenAGFunc"));
        }

        [Fact]
        public void JdOptionsComeFromTheCloudService()
        {
            StartStub("{options: {KS_JdAppKey: 'abc'}}");
            var options = new KS2_Options();
            Assert.Equal("abc", options.GetJdOptions("KS_JdAppKey"));
            // The stub answers an unknown option name with an error, which is expected to come
            // back as "".
            Assert.Equal("", options.GetJdOptions("KS_Unknown"));
        }
    }
}
