using System;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class RestoreRefuseTests : TestBase
    {
        public RestoreRefuseTests()
        {
            StartStub("{'central.order.refuse': [{orderId: 'R2'}]}");
            Shop("S1");
            Sql("INSERT INTO KS2_Stock VALUES ('WH1', 'B1', 0)");
        }

        private static object Status(string retailOrderID)
        {
            return Value("SELECT Status || Warehouse_No || OperatorStatusID FROM KS2_RetailOrder WHERE RetailOrderID = @p0", retailOrderID);
        }

        [Fact]
        public void AutoRestoresPutOrdersBackToWaitingWithTheirStock()
        {
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1");
            Order("R2", "S1", "E2", "E2-1:B1:2", 1, "WH1");
            Order("R3", "S1", "E3", "E3-1:B1:4", 1, "WH1");
            Order("R4", "S1", "E4", "E4-1:B1:8", 1, "WH1");
            Sql("INSERT INTO KS2_OnlineRefund (RefundId, KSCustomer_ID, EOrderGoodsID, Status) VALUES ('F1', 'S1', 'E1-1', 'WAIT'), ('F4', 'S1', 'E4-1', 'CLOSED')");
            Sql("INSERT INTO KS2_AgIntentRefund VALUES ('A2', 'S1', 'E2', '不要了', '2026-12-01')");
            Sql("UPDATE KS2_RetailOrder SET EOrderStatus = 'TRADE_CLOSED' WHERE RetailOrderID = 'R3'");
            var retailOrder = new KS2_RetailOrder();

            retailOrder.AutoRestoreRetailOrder();
            Assert.Equal("01", Status("R1"));
            retailOrder.AutoRestoreRetailOrderByIntentRefund();
            Assert.Equal("01", Status("R2"));
            retailOrder.AutoRestoreRetailOrder("S1");
            Assert.Equal("00", Status("R3"));

            Assert.Equal("1WH11", Status("R4"));
            Assert.Equal(7L, Value("SELECT Quantity FROM KS2_Stock"));
        }

        [Fact]
        public void RestoreCallsTheCentralCancelAndStopsWhenItRefuses()
        {
            new KS2_Options().SaveSystemOptions("KS_RestoreRetailOrderCallApi", "1");
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1");
            var dal = new Kingshop.Dal.KS2_RetailOrderProcess();

            Assert.Equal("还原成功", KS2_RetailOrder.RestoreRetailOrder(dal, "R1", "WH1", "缺货", "U1", true, false));
            Assert.Equal("缺货", Value("SELECT Remark FROM KS2_RetailOrderRemarkLog WHERE RetailOrderID = 'R1' AND Type = 1"));
            Sql("UPDATE KS2_RetailOrder SET Status = 1, Warehouse_No = 'WH1'");

            Assert.Equal("已处理过：R1", KS2_RetailOrder.RestoreRetailOrder(dal, "R1", "WH1", "", "U1", true, false));
            Assert.Equal("1WH11", Status("R1"));
        }

        [Fact]
        public void AutoRefuseRefusesOverdueOrdersOnly()
        {
            new KS2_Options().SaveSystemOptions("KS2_AutoRefuseHours", "2");
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1");
            Order("R2", "S1", "E2", "E2-1:B1:1", 1, "WH1");
            Sql("UPDATE KS2_RetailOrder SET SortTime = @p0 WHERE RetailOrderID = 'R1'", DateTime.Now.AddHours(-3));

            var ds = new KS2_RetailOrder().AutoRefuseOrder();

            Assert.Equal("R1", Assert.Single(ds.Tables[0].Select())["RetailOrderId"]);
            Assert.Empty(ds.Tables["ErrorData"].Rows);
            Assert.Equal("01", Status("R1"));
            Assert.Equal("1WH11", Status("R2"));
            Assert.Equal("超时未发货", Value("SELECT Remark FROM KS2_RetailOrderRemarkLog"));
        }

        [Fact]
        public void RefuseByCallApiClosesWhatThePlatformAcceptsAndReportsTheRest()
        {
            Sql("INSERT INTO KS2_Options VALUES ('S1', 'KS2_ReverseRejection', '1')");
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1");
            Order("R2", "S1", "E2", "E2-1:B1:1", 1, "WH1");
            var refuse = Table("RetailOrderId", "R1", "R2");
            refuse.Columns.Add("Reason");
            refuse.Columns.Add("Remark");
            refuse.Columns.Add("Warehouse_No");

            var result = KS2_RetailOrder.RefuseOrderByCallApi(refuse, "U1");

            Assert.Equal(-1, result.Code);
            var error = Assert.Single(result.Result.Tables["ErrorData"].Select());
            Assert.Equal("R2", error["RetailOrderId"]);
            Assert.Equal("60", Status("R1"));
            Assert.Equal("1WH11", Status("R2"));
        }
    }
}
