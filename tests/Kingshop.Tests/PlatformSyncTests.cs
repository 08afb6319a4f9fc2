/*
 * Checks KS2_RetailOrder's full-link pushes, qimen trade-user registration and safe-log uploads
 * against a stub that knows S1's orders E1 and E2. FullLink is expected to send only orders
 * changed since the last push. When the stub refuses, FullLink should set the local FullLinkStatus
 * to -1. Each safe-log upload should send only the shop's pending rows for one platform.
 */
using System.Linq;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class PlatformSyncTests : TestBase
    {
        private readonly Kingshop.Entity.KSCustomerEx _shop;

        public PlatformSyncTests()
        {
            StartStub("{orders: [{shop: 'S1', EOrderID: 'E1'}, {shop: 'S1', EOrderID: 'E2'}]}");
            _shop = Shop("S1");
        }

        [Fact]
        public void FullLinkSendsChangedOrdersOnce()
        {
            Order("R1", "S1", "E1", "E1-1:B1:1");
            Order("R2", "S1", "E2", "E2-1:B1:1", 1);
            var retailOrder = new KS2_RetailOrder();

            // Both orders are sent first, then none, then only R1 once its Status is 2; the stub
            // stores each sent value, giving 2 and 1.
            Assert.Equal("2", retailOrder.FullLink(_shop).Message);
            Assert.Equal("0", retailOrder.FullLink(_shop).Message);
            Sql("UPDATE KS2_RetailOrder SET Status = 2 WHERE RetailOrderID = 'R1'");
            Assert.Equal("1", retailOrder.FullLink(_shop).Message);
            Assert.Equal(new[] { 2, 1 }, StubData()["orders"].Select(o => (int)o["FullLinkStatus"]));

            Order("R3", "S1", "E9", "E9-1:B1:1");
            // E9 is unknown to the stub, which refuses the whole request and names E9.
            var refused = retailOrder.FullLink(_shop);
            Assert.Equal(0, refused.Code);
            Assert.Contains("E9", refused.Message);
            Assert.Equal(-1L, Value("SELECT FullLinkStatus FROM KS2_RetailOrder WHERE RetailOrderID = 'R3'"));
        }

        [Fact]
        public void QimenTradeUserIsAddedOnce()
        {
            var retailOrder = new KS2_RetailOrder();
            Assert.Equal(1, retailOrder.QimenTradeUserAdd(_shop).Code);
            var again = retailOrder.QimenTradeUserAdd(_shop);
            Assert.Equal(0, again.Code);
            // The stub keys trade users on shop, so the repeat is refused with this message.
            Assert.Equal("已处理过：S1", again.Message);
        }

        [Fact]
        public void EachUploadSendsOnlyItsPlatformsPendingLogs()
        {
            Sql("INSERT INTO KS2_SafeLog (KSCustomer_ID, PlatformID, EOrderID, Operation, CreateTime) VALUES " +
                "('S1', 2, 'E1', '查看', '2026-12-01'), ('S1', 2, 'E2', '查看', '2026-12-01'), ('S1', 1, 'E3', '查看', '2026-12-01'), ('S2', 2, 'E4', '查看', '2026-12-01')");
            var retailOrder = new KS2_RetailOrder();

            retailOrder.UploadJDLog(_shop);
            retailOrder.UploadSafeLogByPlatformID(_shop);
            retailOrder.UploadJDLog(_shop);

            // The first JD upload should carry S1's platform-2 logs E1 and E2, the platform upload
            // E3, and the second JD upload an empty list; S2's E4 stays pending.
            Assert.Equal(new[] { "E1,E2", "E3", "" }, StubData()["safelogs"].Select(r => string.Join(",", r["logs"].Select(l => l["EOrderID"]))));
            Assert.Equal("E4", Value("SELECT group_concat(EOrderID) FROM KS2_SafeLog WHERE IsUpload = 0"));
        }
    }
}
