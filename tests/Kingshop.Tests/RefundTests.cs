/*
 * Tests refund download and status refresh, then AutoReturn over shops of several platforms.
 * AutoReturn is expected to turn qualifying refunds into notices in the shop's return warehouse,
 * or into stock for some stores, logging each handled refund. Other refunds should be skipped, and
 * a second run should change nothing.
 */
using System.Linq;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class RefundTests : TestBase
    {
        [Fact]
        public void RefundsAreDownloadedOnceAndStatusOnlyUpdatesSavedOnes()
        {
            // F1 maps through SkuId W1 to B1, F2's SkuId W9 has no listing, and F3 belongs to S2.
            StartStub("{refunds: [{shop: 'S1', RefundId: 'F1', EOrderID: 'E1', EOrderGoodsID: 'E1-1', SkuId: 'W1', Num: 2, RefundFee: 30, ExpressNo: 'X1', Status: 'WAIT'}," +
                "{shop: 'S1', RefundId: 'F2', SkuId: 'W9', Num: 1, RefundFee: 0, Status: 'WAIT'}, {shop: 'S2', RefundId: 'F3', Num: 1, Status: 'WAIT'}]}");
            var shop = Shop("S1");
            Sql("INSERT INTO KS2_OnlineGoods VALUES ('S1', 'G1', 'W1', 'B1')");
            var refund = new KS2_OnlineRefund();

            // No refund is saved yet, so refreshing statuses updates 0.
            Assert.Equal("0", refund.DownloadRefundStatus(shop).Message);
            Assert.Equal("2", refund.Download(shop).Message);
            // The refresh should restore Status to WAIT but keep ExpressNo OLD; the later download
            // rewrites ExpressNo without adding rows.
            Sql("UPDATE KS2_OnlineRefund SET Status = 'OLD', ExpressNo = 'OLD'");
            Assert.Equal("2", refund.DownloadRefundStatus(shop).Message);
            Assert.Equal("WAIT,OLD", Value("SELECT Status || ',' || ExpressNo FROM KS2_OnlineRefund WHERE RefundId = 'F1'"));
            refund.Download(shop);

            Assert.Equal("F1,B1,2,30,X1|F2,,1,0,", Value("SELECT group_concat(RefundId || ',' || Barcode || ',' || Num || ',' || RefundFee || ',' || ExpressNo, '|') FROM KS2_OnlineRefund"));
        }

        private static void Refund(string refundId, string shop, string eOrderGoodsID, int num, string expressNo = "", string barcode = "", string eOrderID = "", string sku = "", int fee = 0)
        {
            Sql("INSERT INTO KS2_OnlineRefund (RefundId, KSCustomer_ID, EOrderID, EOrderGoodsID, SkuId, Barcode, Num, RefundFee, ExpressNo, Status) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, 'WAIT')",
                refundId, shop, eOrderID, eOrderGoodsID, sku, barcode, num, fee, expressNo);
        }

        /// <summary>
        /// Gives the shop Customer_ID "C" plus its id, such as CA for A, and RW as return warehouse
        /// unless another is passed.
        /// </summary>
        private static void ReturnShop(string id, int platformID, string warehouse = "RW")
        {
            Shop(id, platformID);
            Sql("UPDATE KS2_Customer SET ReturnWarehouse = @p1, Customer_ID = 'C' || @p0 WHERE KSCustomer_ID = @p0", id, warehouse);
        }

        [Fact]
        public void AutoReturnTakesEveryPlatformBranchOnce()
        {
            ReturnShop("A", 18);
            Sql("INSERT INTO KS2_Options VALUES ('A', 'OpenAGFunc', '1')");
            Sql("INSERT INTO KS2_Store VALUES ('A', 'H', 1, '', 0), ('A', 'M', 0, 'STK', 0)");
            Order("RA1", "A", "EA1", "A1:B1:1:10", storeID: "H");
            // FA2's order is in store U, which KS2_Store does not list, and FA2 is expected to get
            // no log row.
            Order("RA2", "A", "EA2", "A2:B2:1", storeID: "U");
            // FA3 asks for 4 against lines of 3 and 1 in store M, whose row holds STK. It should
            // add 4 of B3 to STK, log twice and make no notice.
            Order("RA3", "A", "EA3", "A3:B3:3 A3:B3:1", storeID: "M");
            Refund("FA1", "A", "A1", 1);
            Refund("FA2", "A", "A2", 1);
            Refund("FA3", "A", "A3", 4, barcode: "B3", fee: 100);
            Sql("UPDATE KS2_OnlineRefund SET StoreID = 'W'");
            ReturnShop("B", 18);
            Order("RB1", "B", "EB1", "B1:B1:2:15.5");
            Refund("FB1", "B", "B1", 1);
            Refund("FB2", "B", "NONE", 1);
            ReturnShop("C", 20);
            // Chain shop Y maps to CY, so FC2 in store Y adds 1 of B5 to CY; FC1 in store X is
            // skipped.
            Sql("INSERT INTO KS2_Options VALUES ('C', 'KS2_OpenYouZanChain', '1'), ('D', 'KS2_MultStoreBusiOrderTakeStoreSaleChannel', '1')");
            Sql("INSERT INTO KS2_RetailChainShop VALUES ('C', 'Y', 'CY'), ('D', 'Z', 'CZ')");
            Order("RC1", "C", "EC1", "C1:B4:1", storeID: "X");
            Order("RC2", "C", "EC2", "C2:B5:1", storeID: "Y");
            Refund("FC1", "C", "C1", 1, barcode: "B4");
            Refund("FC2", "C", "C2", 1, barcode: "B5");
            ReturnShop("D", 37);
            Order("RD0", "D", "ED0", "D0:B1:1");
            Order("RD1", "D", "ED1", "D1:B1:1");
            // Only RD1's original store Z is one of D's chain shops, so FD1 goes to CZ and FD0 is
            // skipped.
            Sql("UPDATE KS2_RetailOrder SET OriginalStoreID = IIF(RetailOrderID = 'RD1', 'Z', 'Q') WHERE KSCustomer_ID = 'D'");
            Refund("FD0", "D", "D0", 1);
            Refund("FD1", "D", "D1", 1);
            ReturnShop("E", 37);
            Order("RE1", "E", "EE1", "E1:B1:1");
            Refund("FE1", "E", "E1", 1);
            ReturnShop("F", 1);
            Sql("INSERT INTO KS2_OnlineGoods VALUES ('F', 'G1', 'WS', 'SUIT')");
            // SUIT splits into 1 of I1 and 2 of I2, so FF1, found through SKU WS, yields two
            // notice lines.
            Sql("INSERT INTO KS2_Suite VALUES ('SUIT', 'I1', 1), ('SUIT', 'I2', 2)");
            Order("RF1", "F", "EF1", "F1:I1:1 F1:I2:2");
            Refund("FF1", "F", "F1", 1, sku: "WS");
            Order("RF2", "F", "EF2", "F2:B1:1 F3:B2:1");
            // F2's line already has ReturnQuantity 1, and FF2 is expected to be skipped.
            Sql("UPDATE KS2_RetailOrderGoods SET ReturnQuantity = 1 WHERE EOrderGoodsID = 'F2'");
            Refund("FF2", "F", "F2", 1, "X1");
            Refund("FF3", "F", "F3", 1, "X2");
            ReturnShop("G", 2);
            Order("RG1", "G", "G1,G2", "G1:B7:1:20 G3:B7:1:20");
            // FG1 finds RG1 through G2 in its EOrderID list and barcode B7, and its 2 spread over
            // the two B7 lines at 20 each.
            Refund("FG1", "G", "", 2, "JX", "B7", "G2");
            // H has an empty return warehouse, and FH1 is expected to be skipped.
            ReturnShop("H", 1, "");
            Order("RH1", "H", "EH1", "H1:B1:1");
            Refund("FH1", "H", "H1", 1);
            // Sets Status 2 on every order so far; RT1, added afterwards with 1, keeps that value
            // and FT1 is skipped.
            Sql("UPDATE KS2_RetailOrder SET Status = 2");
            ReturnShop("T", 1);
            Order("RT1", "T", "ET1", "T1:B1:1:50", 1);
            Refund("FT1", "T", "T1", 1);
            var refund = new KS2_OnlineRefund();

            refund.AutoReturn();
            refund.AutoReturn();

            Assert.Equal("FA1:RW/CA FA3: FA3: FB1:RW/CB FC2: FD1:RW/CZ FE1:RW/CE FF1:RW/CF FF1:RW/CF FF3:RW/CF FG1:RW/CG FG1:RW/CG",
                string.Join(" ", Query("SELECT l.RefundId || ':' || IFNULL(n.Warehouse_No || '/' || n.Customer_ID, '') AS R FROM KS2_OnlineRefundLog l " +
                    "LEFT JOIN KS2_Renotice n ON n.RenoticeID = l.RenoticeID ORDER BY l.RefundId").Select().Select(r => r["R"])));
            Assert.Equal("STK:B3:4 CY:B5:1", string.Join(" ", Query("SELECT Warehouse_No || ':' || BarCode || ':' || Quantity AS S FROM KS2_Stock").Select().Select(r => r["S"])));
            // Prices come from the order line when it gives one, such as 10 for A1 and 15.5 for
            // B1, and are 0 otherwise.
            Assert.Equal("FA1:B1:1:10 FB1:B1:1:15.5 FD1:B1:1:0 FE1:B1:1:0 FF1:I1:1:0 FF1:I2:2:0 FF3:B2:1:0 FG1:B7:1:20 FG1:B7:1:20", string.Join(" ",
                Query("SELECT RefundId || ':' || BarCode || ':' || Quantity || ':' || DiscountPrice AS G FROM KS2_RenoticeGoods ORDER BY RefundId, AutoID").Select().Select(r => r["G"])));
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM KS2_OnlineRefund WHERE LockOrderID <> ''"));
        }
    }
}
