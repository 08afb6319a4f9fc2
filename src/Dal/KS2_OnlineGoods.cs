/*
 * Reads and writes the mapping of a shop's online goods to barcodes. It upserts items, reads them
 * with their summed warehouse stock, and expands one online SKU into its barcodes, splitting
 * suites into their components.
 */
using System.Data;

namespace Kingshop.Dal
{
    public class KS2_OnlineGoods
    {
        /// <summary>
        /// 保存线上商品，已有的更新条码
        /// </summary>
        public int SaveOnlineGoods(string ksCustomer_ID, string webGoodsNum, string webBarcodeNum, string barCode)
        {
            // ON CONFLICT needs a unique index on these three columns. A null goods number or
            // barcode becomes empty, while webBarcodeNum is stored as given.
            return Tool.ExecuteSql("INSERT INTO KS2_OnlineGoods (KSCustomer_ID, WebGoodsNum, WebBarcodeNum, BarCode) VALUES (@p0, @p1, @p2, @p3) " +
                "ON CONFLICT (KSCustomer_ID, WebGoodsNum, WebBarcodeNum) DO UPDATE SET BarCode = excluded.BarCode", ksCustomer_ID, webGoodsNum ?? "", webBarcodeNum, barCode ?? "");
        }

        /// <summary>
        /// 店铺线上商品及其条码在各仓库的库存合计
        /// </summary>
        public DataTable GetOnlineGoodsStock(string ksCustomer_ID)
        {
            // Stock is summed by barcode across every warehouse, and goods with no stock row get
            // 0.
            return Tool.Query("SELECT g.WebGoodsNum, g.WebBarcodeNum, g.BarCode, IFNULL((SELECT SUM(s.Quantity) FROM KS2_Stock s WHERE s.BarCode = g.BarCode), 0) AS Quantity " +
                "FROM KS2_OnlineGoods g WHERE g.KSCustomer_ID = @p0", ksCustomer_ID);
        }

        /// <summary>
        /// 线上商品对应的条码：套装为每个组成条码一行，否则一行数量 1。
        /// 按 WebBarcodeNum 匹配；平台 20、44 还要 WebGoodsNum；平台 36 按对应条码 RelateBarcode
        /// </summary>
        public DataTable GetAllBarcodeByWebBarcodeNum(string ksCustomer_ID, string webBarcodeNum, string goodsNo, int platformID)
        {
            // Example: platform 20 with W1 and G1 matches WebBarcodeNum W1 and WebGoodsNum G1. If
            // the barcode is a suite, one row comes back per component, carrying that component's
            // quantity.
            return Tool.Query("SELECT IFNULL(s.RelateBarcode, g.BarCode) AS RelateBarcode, g.KSCustomer_ID, g.WebBarcodeNum, g.WebGoodsNum, IFNULL(s.Quantity, 1) AS Quantity " +
                "FROM KS2_OnlineGoods g LEFT JOIN KS2_Suite s ON s.SuiteBarcode = g.BarCode WHERE g.KSCustomer_ID = @p0 AND " +
                "(CASE WHEN @p3 = 36 THEN IFNULL(s.RelateBarcode, g.BarCode) = @p1 ELSE g.WebBarcodeNum = @p1 AND (@p3 NOT IN (20, 44) OR g.WebGoodsNum = @p2) END)",
                ksCustomer_ID, webBarcodeNum, goodsNo, platformID);
        }
    }
}
