using System;
using System.Linq;
using Kingshop.Bll;
using Xunit;

namespace Kingshop.Tests
{
    public class VipTests : TestBase
    {
        private readonly Kingshop.Entity.KSCustomerEx _shop;

        public VipTests()
        {
            StartStub("{orders: [{shop: 'S1', EOrderID: 'E1', OrderType: 'JITX', Status: 'NEW', Modified: '2026-12-01 10:00:00', Lines: [{EOrderGoodsID: 'E1-1', WebBarcodeNum: 'W1', Quantity: 2}]}," +
                "{shop: 'S1', EOrderID: 'E2', Modified: '2026-12-01 10:00:00', Lines: []}]," +
                "changewarehouse: [{shop: 'S1', EOrderID: 'E1', NewWarehouse: 'VW2', Modified: '2026-12-02 10:00:00'}]}");
            _shop = Shop("S1", 4250);
        }

        [Fact]
        public void BarCodesByDownloadTime()
        {
            Order("R1", "S1", "E1", "E1-1:B2:1 E1-2:B1:1 E1-3::1");
            Order("R2", "S1", "E2", "E2-1:B3:1");
            Sql("UPDATE KS2_RetailOrder SET DownloadTime = '2020-01-01' WHERE RetailOrderID = 'R2'");

            var barcodes = new KS2_RetailOrder().GetBarCodeByDownloadTime(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));

            Assert.Equal(new[] { "B1", "B2" }, barcodes.Select().Select(r => r["BarCode"]));
        }

        [Fact]
        public void OxoOutStockShipsOldEnoughOrdersThePlatformAccepts()
        {
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1", "OXO");
            Order("R2", "S1", "E2", "E2-1:B1:1", 1, "WH1", "OXO");
            Order("R3", "S1", "E9", "E9-1:B1:1", 1, "WH1", "OXO");
            Sql("UPDATE KS2_RetailOrder SET SortTime = @p0 WHERE RetailOrderID <> 'R2'", DateTime.Now.AddHours(-3));

            var result = new KS2_RetailOrder().ExecuteOxoOutStock(_shop, 2);

            Assert.Equal("出库成功1个，失败1个", result.Message);
            Assert.Equal("R1", Value("SELECT group_concat(RetailOrderID) FROM KS2_RetailOrder WHERE Status = 2"));
        }

        [Fact]
        public void JitxOrdersAndChangeWarehouseApplicationsAreDownloaded()
        {
            var retailOrder = new KS2_RetailOrder();
            Sql("INSERT INTO KS2_OnlineGoods VALUES ('S1', 'G1', 'W1', 'B1')");

            Assert.Equal("1", retailOrder.DownJitXOrder(_shop, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)).Message);
            Assert.Equal("1", retailOrder.DownJitXChangeWarehouseApply(_shop, new DateTime(2026, 12, 2), new DateTime(2026, 12, 3)).Message);

            Assert.Equal("JITX,VW2", Value("SELECT OrderType || ',' || VipWarehouse FROM KS2_RetailOrder WHERE EOrderID = 'E1'"));
            Assert.Equal("B1", Value("SELECT BarCode FROM KS2_RetailOrderGoods WHERE EOrderGoodsID = 'E1-1' AND Quantity = 2"));
        }

        [Fact]
        public void WaitWarehouseConfirmSendsEachUnconfirmedOrderUntilAccepted()
        {
            Order("R1", "S1", "E1", "E1-1:B1:1", 1, "WH1", "JITX");
            Order("R2", "S1", "E9", "E9-1:B1:1", 1, "WH1", "JITX");
            var retailOrder = new KS2_RetailOrder();

            Assert.Equal(1, retailOrder.WaitWarehouseConfirm(_shop).Code);
            retailOrder.WaitWarehouseConfirm(_shop);

            Assert.Equal("R1", Value("SELECT group_concat(RetailOrderID) FROM KS2_RetailOrder WHERE IsJitXConfirmed = 1"));
            Assert.Equal("WH1", StubData()["vip.jitx.feedback"].Single()["Warehouse_No"]);
        }
    }
}
