// A caller of the Bll: a fresh database, one shop with stock, goods download then stock sync
// against the stub whose URL is the first argument.
using System;
using System.Data;
using System.IO;
using Kingshop.Bll;
using Kingshop.Entity;

File.Delete("example.db");
Kingshop.Dal.Tool.ConnectionString = "Data Source=example.db";
Kingshop.Dal.Tool.CreateDatabase();
Kingshop.Dal.Tool.ExecuteSql("INSERT INTO KS2_Customer (KSCustomer_ID, PlatformID) VALUES ('S1', 1)");
Kingshop.Dal.Tool.ExecuteSql("INSERT INTO KS2_Stock VALUES ('WH1', 'B1', 3), ('WH2', 'B1', 2), ('WH1', 'B2', 7)");
new KS2_Options().SaveSystemOptions("KS_ApiUrl", args[0]);

var shop = new KSCustomerEx { KSCustomer_ID = "S1", PlatformID = 1, PlatformCode = "" };
var barcodes = new DataTable();
barcodes.Columns.Add("BarCode");
Print("OnlineGoodsDownload", new KS2_OnlineGoods().OnlineGoodsDownload(shop, barcodes));
barcodes.Rows.Add("B1");
barcodes.Rows.Add("B2");
Print("StockSync", new KS2_StockSync().StockSync(shop, barcodes));

static void Print(string call, ApiResult result)
{
    Console.WriteLine($"{call}: Code {result.Code}, Message {result.Message}");
}
