using System;
using System.Linq;
using System.Threading;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class SortingTests : TestBase
    {
        public SortingTests()
        {
            StartStub("{orders: [{shop: 'S1', EOrderID: 'E2', Lines: [{EOrderGoodsID: 'E2-1', Quantity: 3}, {EOrderGoodsID: 'E2-2', Quantity: 1}]}," +
                "{shop: 'S3', EOrderID: 'E7', Lines: [{EOrderGoodsID: 'E7-1', Quantity: 1}]}]}");
            Sql("INSERT INTO KS2_Stock VALUES ('WH1', 'B1', 5), ('WH2', 'B1', 1), ('WH2', 'B2', 3)");
        }

        [Fact]
        public void AutoSortingSortsSplitsThroughCentralAndRestoresARefusedJuyiSplit()
        {
            Shop("S1", 1, "e3");
            Shop("S2", 1, "juyi");
            Order("R1", "S1", "E1", "E1-1:B1:1 E1-2:B2:2");
            Order("R2", "S1", "E2", "E2-1:B1:3 E2-2:B2:1");
            Order("R3", "S1", "E3", "E3-1:B9:1");
            Order("R4", "S1", "E4", "E4-1:B1:1", orderType: "JITX");
            Order("R5", "S2", "E5", "E5-1:B1:1 E5-2:B2:1");
            var retailOrder = new KS2_RetailOrder();

            var result = retailOrder.AutoSortingRetailOrder(retailOrder.GetAutoPostRetailOrder(), "U1");

            Assert.Equal(new[] { "R1", "R2", "R3", "R5" }, result.Select().Select(r => r["RetailOrderID"].ToString()));
            Assert.Equal("配货成功，仓库WH2", result.Rows[0]["SubMsg"]);
            Assert.Equal("WH2", Value("SELECT Warehouse_No FROM KS2_RetailOrder WHERE RetailOrderID = 'R1' AND Status = 1"));
            Assert.Equal(0L, Value("SELECT Quantity FROM KS2_Stock WHERE Warehouse_No = 'WH2' AND BarCode = 'B1'"));
            Assert.StartsWith("拆单成功", result.Rows[1]["SubMsg"].ToString());
            Assert.Equal(6L, Value("SELECT Status FROM KS2_RetailOrder WHERE RetailOrderID = 'R2'"));
            var split = StubData()["splits"].Single();
            Assert.Equal("E2", split["orderId"]);
            Assert.Equal(2, split["splitData"].Count());
            Assert.Equal("库存不足", result.Rows[2]["SubMsg"]);
            Assert.StartsWith("巨益拆单失败，已拆分还原。", result.Rows[3]["SubMsg"].ToString());
            Assert.Equal(0L, Value("SELECT Status FROM KS2_RetailOrder WHERE RetailOrderID = 'R5'"));
        }

        [Fact]
        public void JitxAndOwnPickSorting()
        {
            Shop("S1");
            Sql("INSERT INTO KS2_Stock VALUES ('ST1', 'B2', 1)");
            Order("R1", "S1", "E1", "E1-1:B1:1", orderType: "JITX");
            Order("R2", "S1", "E2", "E2-1:B2:1", orderType: "OwnPick", storeID: "ST1");
            Order("R3", "S1", "E3", "E3-1:B1:1", orderType: "OwnPick", storeID: "ST2");
            var retailOrder = new KS2_RetailOrder();

            Assert.Equal("配货成功1个，未配货0个", retailOrder.AutoSortingJITXRetailOrder());
            Assert.Equal("配货成功1个，未配货1个", retailOrder.AutoSortingOwnPickRetailOrder());

            Assert.Equal("WH1", Value("SELECT Warehouse_No FROM KS2_RetailOrder WHERE RetailOrderID = 'R1'"));
            Assert.Equal("ST1", Value("SELECT Warehouse_No FROM KS2_RetailOrder WHERE RetailOrderID = 'R2'"));
            Assert.Equal(0L, Value("SELECT Status FROM KS2_RetailOrder WHERE RetailOrderID = 'R3'"));
        }

        [Fact]
        public void NoBarCodeLinesAreSplitToANewWaitingOrder()
        {
            Shop("S1");
            Order("R1", "S1", "E1", "E1-1:B1:1 E1-2::2");
            Order("R2", "S1", "E2", "E2-1::1");

            new KS2_RetailOrder().AutoSplitNoBarCodeRetailOrder("S1", DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));

            var split = Query("SELECT RetailOrderID FROM KS2_RetailOrder WHERE SplitRetailOrderID = 'R1' AND Status = 0").Rows;
            Assert.Single(split);
            Assert.Equal("E1-2", Value("SELECT EOrderGoodsID FROM KS2_RetailOrderGoods WHERE RetailOrderID = @p0", split[0][0]));
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM KS2_RetailOrderGoods WHERE RetailOrderID = 'R1'"));
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM KS2_RetailOrderGoods WHERE RetailOrderID = 'R2'"));
        }

        [Fact]
        public void DouyinOrderTraceReachesTheCentralService()
        {
            Shop("S3", 36);
            Order("R1", "S3", "E7", "E7-1:B1:1");

            new KS2_RetailOrder().AutoSortingRetailOrder(Table("RetailOrderID", "R1"), "U1");

            for (int i = 0; i < 50 && Convert.ToInt32(Value("SELECT XiaoDian + XiaoDianSigned FROM KS2_RetailOrder")) < 2; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(1L, Value("SELECT XiaoDianSigned FROM KS2_RetailOrder WHERE XiaoDian = 1"));
            Assert.Equal(new[] { "0", "1" }, StubData()["traces"].Select(t => t["trace_list"][0]["status"].ToString()));
            Assert.Equal(2L, Value("SELECT COUNT(*) FROM KS2_OrderTraceLog WHERE EOrderID = 'E7'"));
        }
    }
}
