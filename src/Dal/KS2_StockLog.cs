/*
 * Appends one stock-sync log row per item for a shop, and deletes rows older than a given number
 * of days.
 */
using System;
using System.Data;

namespace Kingshop.Dal
{
    public class KS2_StockLog
    {
        /// <summary>
        /// 每个同步的商品一行（WebBarcodeNum, BarCode, Quantity）
        /// </summary>
        public void SaveStockLog(string ksCustomer_ID, DataTable items)
        {
            foreach (DataRow dr in items.Rows)
            {
                Tool.ExecuteSql("INSERT INTO KS2_StockLog (KSCustomer_ID, WebBarcodeNum, BarCode, Quantity, CreateTime) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    ksCustomer_ID, dr["WebBarcodeNum"], dr["BarCode"], dr["Quantity"], DateTime.Now);
            }
        }

        public void ClearOldStockLog(int days)
        {
            // With days set to 30, rows created more than 30 days before now are deleted. Both the
            // stored times and the cutoff use local DateTime.Now.
            Tool.ExecuteSql("DELETE FROM KS2_StockLog WHERE CreateTime < @p0", DateTime.Now.AddDays(-days));
        }
    }
}
