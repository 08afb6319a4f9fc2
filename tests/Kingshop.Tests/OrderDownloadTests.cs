/*
 * Drives KS2_RetailOrder's downloads against a stub holding three orders and two SKU-change
 * notices, where S1's listings map W1 to B1 and W2 to B2. Downloads by time window, by ids and by
 * waiting-stock-out status are expected to save each order once. Each line's WebBarcodeNum should
 * be mapped to a barcode. The last test reads shops back from saved orders by download time and
 * id.
 */
using System;
using System.Collections.Generic;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class OrderDownloadTests : TestBase
    {
        /// <summary>
        /// E1, modified on 2026-12-01, has a mapped line W1 and an unmapped line W8. E2, modified
        /// on 2026-12-05, carries StoreID ST1, and E3 belongs to S2. The notices point E1-2 at W1
        /// and E2-1 at W2.
        /// </summary>
        private const string Orders = "{orders: [" +
            "{shop: 'S1', EOrderID: 'E1', Status: 'WAIT_SELLER_SEND_GOODS', Modified: '2026-12-01 10:00:00', Lines: [" +
            "{EOrderGoodsID: 'E1-1', WebBarcodeNum: 'W1', Quantity: 2, DiscountPrice: 9.5}, {EOrderGoodsID: 'E1-2', WebBarcodeNum: 'W8', Quantity: 1}]}," +
            "{shop: 'S1', EOrderID: 'E2', Status: 'WAIT_SELLER_STOCK_OUT', StoreID: 'ST1', Modified: '2026-12-05 10:00:00', Lines: [{EOrderGoodsID: 'E2-1', WebBarcodeNum: 'W1', Quantity: 1}]}," +
            "{shop: 'S2', EOrderID: 'E3', Status: 'WAIT_SELLER_STOCK_OUT', Modified: '2026-12-01 10:00:00', Lines: []}]," +
            "modifysku: [{shop: 'S1', EOrderGoodsID: 'E1-2', WebBarcodeNum: 'W1', Modified: '2026-12-06 00:00:00'}, {shop: 'S1', EOrderGoodsID: 'E2-1', WebBarcodeNum: 'W2', Modified: '2026-12-06 00:00:00'}]}";

        private readonly Kingshop.Entity.KSCustomerEx _shop;

        public OrderDownloadTests()
        {
            StartStub(Orders);
            _shop = Shop("S1");
            Sql("INSERT INTO KS2_OnlineGoods VALUES ('S1', 'G1', 'W1', 'B1'), ('S1', 'G1', 'W2', 'B2')");
        }

        [Fact]
        public void DownloadByTimeSavesOrdersOnceWithMappedBarcodes()
        {
            var retailOrder = new KS2_RetailOrder();
            // The stub compares Modified with from and to, so the window from 2026-12-01 to 12-03
            // returns only E1.
            Assert.Equal("1", retailOrder.Download(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 3)).Message);
            // The second download should rewrite this changed EOrderStatus without adding a row.
            Sql("UPDATE KS2_RetailOrder SET EOrderStatus = 'OLD'");
            retailOrder.Download(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 3));

            var order = Query("SELECT * FROM KS2_RetailOrder").Rows;
            Assert.Single(order);
            Assert.Equal("WAIT_SELLER_SEND_GOODS", order[0]["EOrderStatus"]);
            Assert.Equal(0L, order[0]["Status"]);
            Assert.Equal(1L, order[0]["OperatorStatusID"]);
            var lines = Query("SELECT BarCode, Quantity, DiscountPrice FROM KS2_RetailOrderGoods ORDER BY EOrderGoodsID").Rows;
            Assert.Equal(2, lines.Count);
            Assert.Equal("B1", lines[0]["BarCode"]);
            Assert.Equal(9.5, lines[0]["DiscountPrice"]);
            // W8 has no listing, so its line is saved with an empty barcode.
            Assert.Equal("", lines[1]["BarCode"]);
        }

        [Fact]
        public void DownloadByIdsAndWaitSellerStockOut()
        {
            var retailOrder = new KS2_RetailOrder();
            Assert.Equal("1", retailOrder.Download(_shop, new List<string> { "E2" }).Message);
            Assert.Equal("ST1", Query("SELECT StoreID FROM KS2_RetailOrder WHERE EOrderID = 'E2'").Rows[0]["StoreID"]);

            // E2 is already saved and E3 belongs to S2, so the row count stays at one.
            var result = retailOrder.DownloadWaitSellerStockOutOrders(_shop, new DateTime(2026, 12, 31));
            Assert.Equal(1, result.Code);
            Assert.Equal("1", result.Message);
            Assert.Single(Query("SELECT * FROM KS2_RetailOrder").Rows);
        }

        [Fact]
        public void SkuNoticeChangesOnlyWaitingOrders()
        {
            var retailOrder = new KS2_RetailOrder();
            retailOrder.Download(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));
            // E2's order gets Status 1, so its line E2-1 must keep B1 although the notice names
            // W2. E1-2, in the still waiting order E1, changes to B1.
            Sql("UPDATE KS2_RetailOrder SET Status = 1 WHERE EOrderID = 'E2'");

            Assert.Equal("1", retailOrder.DownModifySkuNotify(_shop, new DateTime(2026, 12, 6), new DateTime(2026, 12, 7)).Message);

            Assert.Equal("B1", Query("SELECT BarCode FROM KS2_RetailOrderGoods WHERE EOrderGoodsID = 'E1-2'").Rows[0]["BarCode"]);
            Assert.Equal("B1", Query("SELECT BarCode FROM KS2_RetailOrderGoods WHERE EOrderGoodsID = 'E2-1'").Rows[0]["BarCode"]);
        }

        [Fact]
        public void AllRetailOrderKSCustomerIDByRangeAndIds()
        {
            Sql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, PlatformID, EOrderID, DownloadTime) VALUES " +
                "('R1', 'S1', 1, 'E1', '2026-12-01 10:00:00'), ('R2', 'S2', 2, 'E2', '2026-12-02 10:00:00'), ('R3', 'S1', 1, 'E3', '2026-12-09 10:00:00')");
            var retailOrder = new KS2_RetailOrder();

            // R3 was downloaded on 2026-12-09, outside the range, so an empty id table leaves R1
            // and R2.
            var all = retailOrder.GetAllRetailOrderKSCustomer_ID(Table("RetailOrderID"), new DateTime(2026, 12, 1), new DateTime(2026, 12, 3)).Tables[0];
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal(2L, all.Rows[1]["PlatformID"]);

            // With ids, both the list and the range apply: R3 is listed but out of range, leaving
            // only R2.
            var one = retailOrder.GetAllRetailOrderKSCustomer_ID(Table("RetailOrderID", "R2", "R3"), new DateTime(2026, 12, 1), new DateTime(2026, 12, 3)).Tables[0];
            Assert.Equal("S2", Assert.Single(one.Select())["KSCustomer_ID"]);
        }
    }
}
