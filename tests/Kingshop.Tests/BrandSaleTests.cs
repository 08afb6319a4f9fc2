/*
 * Checks KS2_OnlineRefund's after-sale calls against the platform stub: grand-sale options, tmc
 * permits and groups, intent-refund download and send-goods cancel. xUnit runs the constructor
 * before each test, so every test starts the stub with this data and uses S1 as its shop. The
 * assertions rely on the stub filtering by shop and refusing repeats.
 */
using System;
using System.Linq;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class BrandSaleTests : TestBase
    {
        private readonly Kingshop.Entity.KSCustomerEx _shop;

        public BrandSaleTests()
        {
            // Only S1 has a tmc permit and intent refund A1; A2 belongs to S2, so a download for
            // S1 should see one.
            StartStub("{tmcpermits: [{shop: 'S1'}], grandsale: {KS2_AGApiIP: '127.0.0.1', KS2_AGAllowRecall: 'true'}, refunds: [{shop: 'S1', RefundId: 'F1'}, {shop: 'S1', RefundId: 'F2'}]," +
                "intentrefunds: [{shop: 'S1', RefundId: 'A1', EOrderID: 'E1', Reason: '不要了', Modified: '2026-12-01 10:00:00'}, {shop: 'S2', RefundId: 'A2', EOrderID: 'E2', Modified: '2026-12-01 10:00:00'}]}");
            _shop = Shop("S1");
        }

        [Fact]
        public void GrandSaleOptionsAndTmcCalls()
        {
            var refund = new KS2_OnlineRefund();
            // Code 1 means success at this layer, although the stub itself answers code 0 on
            // success.
            Assert.Equal(1, refund.GetGrandSaleOptions().Code);
            Assert.Equal("true", new KS2_Options().GetOptionsData("KS2_AGAllowRecall"));

            Assert.True(refund.TmcUserPermit(_shop));
            Assert.False(refund.TmcUserPermit(Shop("S2")));
            // The stub keys tmc groups on shop and name, so repeating "ag" is refused while "ag2"
            // is new.
            Assert.True(refund.TmcGroupAdd(_shop, "ag"));
            Assert.False(refund.TmcGroupAdd(_shop, "ag"));
            Assert.True(refund.TmcGroupAdd(_shop, "ag2"));
        }

        [Fact]
        public void IntentRefundsAreSavedOnce()
        {
            var refund = new KS2_OnlineRefund();
            // The first download saves A1 and reports 1; the same window again reports 0 because
            // A1 is already stored.
            Assert.Equal("1", refund.DownAgIntentRefund(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)).Message);
            Assert.Equal("0", refund.DownAgIntentRefund(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)).Message);
            Assert.Equal("S1E1不要了", Value("SELECT group_concat(KSCustomer_ID || EOrderID || Reason) FROM KS2_AgIntentRefund"));
        }

        [Fact]
        public void SendGoodsCancelIsReportedOnceAndNotForShippedOrders()
        {
            Order("R1", "S1", "E1", "E1-1:B1:1", 1);
            Order("R2", "S1", "E2", "E2-1:B1:1", 2);
            // F3 has no retail order and is not among the stub's refunds, and R2 differs from R1
            // only in its last argument, so only F1 is expected to be reported.
            Sql("INSERT INTO KS2_OnlineRefund (RefundId, KSCustomer_ID, EOrderID, EOrderGoodsID) VALUES ('F1', 'S1', 'E1', 'E1-1'), ('F2', 'S1', 'E2', 'E2-1'), ('F3', 'S1', 'E3', 'E3-1')");
            var refund = new KS2_OnlineRefund();

            Assert.Equal("1", refund.AGSendGoodsCancel(_shop).Message);
            Assert.Equal("0", refund.AGSendGoodsCancel(_shop).Message);

            // The stub keeps each accepted item under the method name, so a single entry shows F1
            // was sent once.
            Assert.Equal("F1", StubData()["ag.sendgoods.cancel"].Single()["RefundId"]);
            Assert.Equal("F1", Value("SELECT group_concat(RefundId) FROM KS2_OnlineRefund WHERE IsSendGoodsCancel = 1"));
        }
    }
}
