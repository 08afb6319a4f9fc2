using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using Kingshop.Dal;
using Kingshop.Entity;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kingshop.Tests
{
    /// <summary>
    /// Each test: a fresh SQLite file built from the shipped schema; StartStub runs the platform
    /// stand-in in-process on a free loopback port and points KS_ApiUrl at it.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        private WebApplication _stub;
        private string _stubUrl;

        protected TestBase()
        {
            Tool.ConnectionString = "Data Source=" + Path.GetTempFileName();
            Tool.CreateDatabase();
        }

        /// <param name="json">the stub's data file (Newtonsoft syntax: single quotes allowed)</param>
        protected void StartStub(string json)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, JObject.Parse(json).ToString());
            _stub = PlatformStub.Start(new[] { "--urls", "http://127.0.0.1:0", file });
            _stubUrl = _stub.Urls.First();
            new KS2_Options().SaveSystemOptions("KS_ApiUrl", _stubUrl);
        }

        protected JObject StubData()
        {
            using (var http = new HttpClient())
            {
                return JObject.Parse(http.GetStringAsync(_stubUrl + "/data").Result);
            }
        }

        protected static void Sql(string sql, params object[] values)
        {
            Tool.ExecuteSql(sql, values);
        }

        protected static DataTable Query(string sql, params object[] values)
        {
            return Tool.Query(sql, values);
        }

        protected static DataTable Table(string column, params string[] values)
        {
            var dt = new DataTable();
            dt.Columns.Add(column);
            foreach (var value in values)
            {
                dt.Rows.Add(value);
            }
            return dt;
        }

        protected static KSCustomerEx Shop(string id, int platformID = 1, string platformCode = "")
        {
            Sql("INSERT OR REPLACE INTO KS2_Customer (KSCustomer_ID, PlatformID, PlatformCode) VALUES (@p0, @p1, @p2)", id, platformID, platformCode);
            return new KSCustomerEx { KSCustomer_ID = id, PlatformID = platformID, PlatformCode = platformCode };
        }

        /// <param name="lines">"EOrderGoodsID:BarCode:Quantity[:DiscountPrice]" separated by spaces</param>
        protected static void Order(string retailOrderID, string shop, string eOrderID, string lines, int status = 0, string warehouse = "", string orderType = "", string storeID = "")
        {
            Sql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, PlatformID, EOrderID, Status, Warehouse_No, OrderType, StoreID, DownloadTime, SortTime) " +
                "VALUES (@p0, @p1, IFNULL((SELECT PlatformID FROM KS2_Customer WHERE KSCustomer_ID = @p1), 0), @p2, @p3, @p4, @p5, @p6, @p7, @p7)", retailOrderID, shop, eOrderID, status, warehouse, orderType, storeID, DateTime.Now);
            foreach (var line in lines.Split(' '))
            {
                var f = line.Split(':');
                Sql("INSERT INTO KS2_RetailOrderGoods (RetailOrderID, EOrderID, EOrderGoodsID, BarCode, Quantity, DiscountPrice) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    retailOrderID, eOrderID, f[0], f[1], int.Parse(f[2]), f.Length > 3 ? decimal.Parse(f[3]) : 0);
            }
        }

        protected static object Value(string sql, params object[] values)
        {
            return Tool.Scalar(sql, values);
        }

        public void Dispose()
        {
            _stub?.StopAsync().Wait();
        }
    }
}
