/*
 * Exercises listing download and stock sync against the stub's goods, where S1 lists W1/B1 and
 * W2/B2 and S2 lists W9. Downloads are expected to add each listing once. Stock sync is expected
 * to push stock summed over warehouses onto the stub's listing and log each pushed item. A listing
 * the stub lacks should fail the whole sync.
 */
using System.Linq;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class GoodsAndStockTests : TestBase
    {
        private const string Listings = "{goods: [{shop: 'S1', WebGoodsNum: 'G1', WebBarcodeNum: 'W1', BarCode: 'B1'}," +
            "{shop: 'S1', WebGoodsNum: 'G1', WebBarcodeNum: 'W2', BarCode: 'B2'}, {shop: 'S2', WebGoodsNum: 'G9', WebBarcodeNum: 'W9', BarCode: 'B9'}]}";

        [Fact]
        public void OnlineGoodsDownloadSavesTheShopsListingsOnce()
        {
            StartStub(Listings);
            var shop = Shop("S1");
            var goods = new KS2_OnlineGoods();

            // A table holding B2 is expected to limit the download to that barcode, while an empty
            // table gets both of S1's listings; the third call must add no rows.
            var result = goods.OnlineGoodsDownload(shop, Table("BarCode", "B2"));
            Assert.Equal(1, result.Code);
            Assert.Equal("1", result.Message);
            Assert.Equal("2", goods.OnlineGoodsDownload(shop, Table("BarCode")).Message);
            goods.OnlineGoodsDownload(shop, Table("BarCode"));

            var rows = Query("SELECT WebBarcodeNum, BarCode FROM KS2_OnlineGoods WHERE KSCustomer_ID = 'S1' ORDER BY WebBarcodeNum").Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("B2", rows[1]["BarCode"]);
        }

        [Fact]
        public void StockSyncSendsTheSummedStockAndLogsEachItem()
        {
            StartStub(Listings);
            var shop = Shop("S1");
            new KS2_OnlineGoods().OnlineGoodsDownload(shop, Table("BarCode"));
            // B1 has 3 in WH1 and 2 in WH2, so its sync should send 3 + 2 = 5; B2 has 4.
            Sql("INSERT INTO KS2_Stock VALUES ('WH1', 'B1', 3), ('WH2', 'B1', 2), ('WH1', 'B2', 4)");
            var sync = new KS2_StockSync();

            Assert.Equal(1, sync.StockSync(shop, Table("BarCode", "B1")).Code);
            var goods = StubData()["goods"];
            Assert.Equal(5, (int)goods[0]["Quantity"]);
            // Only B1 was synced, so the stub's W2 listing still has no Quantity.
            Assert.Null(goods[1]["Quantity"]);
            Assert.Equal(1, Query("SELECT * FROM KS2_StockLog").Rows.Count);

            Assert.Equal("2", sync.FullStockSync(shop).Message);
            Assert.Equal(4, (int)StubData()["goods"][1]["Quantity"]);
            var log = Query("SELECT * FROM KS2_StockLog WHERE BarCode = 'B2'").Rows[0];
            Assert.Equal("W2", log["WebBarcodeNum"]);
            Assert.Equal(4L, log["Quantity"]);
        }

        [Fact]
        public void StockSyncFailsForAnItemThePlatformDoesNotList()
        {
            StartStub(Listings);
            var shop = Shop("S1");
            // W7 is not among the stub's goods, so the stub refuses the whole update with 不存在：W7
            // and nothing should be logged.
            Sql("INSERT INTO KS2_OnlineGoods VALUES ('S1', 'G1', 'W7', 'B7')");

            var result = new KS2_StockSync().FullStockSync(shop);

            Assert.Equal(0, result.Code);
            Assert.Contains("W7", result.Message);
            Assert.Empty(Query("SELECT * FROM KS2_StockLog").Rows.Cast<object>());
        }

        [Fact]
        public void ClearOldStockLogKeepsRecentRows()
        {
            // One row is years old and one a day old; keeping three days should leave only the
            // latter, with Quantity 2.
            Sql("INSERT INTO KS2_StockLog VALUES ('S1', 'W1', 'B1', 1, '2020-01-01 00:00:00'), ('S1', 'W1', 'B1', 2, @p0)", System.DateTime.Now.AddDays(-1));

            new KS2_StockSync().ClearOldStockLog(3);

            Assert.Equal(2L, Query("SELECT Quantity FROM KS2_StockLog").Rows.Cast<System.Data.DataRow>().Single()["Quantity"]);
        }
    }
}
