/*
 * Puts a retail order back to awaiting allocation and answers with a Chinese message instead of
 * throwing, also when the order is missing. If Status is 1, each barcode's goods quantity, summed
 * over the order's lines, first goes back into KS2_Stock for the order's warehouse. After that,
 * Status, Warehouse_No and SortTime are cleared.
 */
using global::Kingshop.Dal;

namespace Torvoza.Kingshop.NewDal
{
    public class KS2_RetailOrderProcess
    {
        /// <summary>
        /// 零售单回到待配货（已配货的库存退回其仓库）
        /// </summary>
        public string Split_RestoreRetailOrder(string retailOrderID, string userNo)
        {
            var dt = Tool.Query("SELECT Status, Warehouse_No FROM KS2_RetailOrder WHERE RetailOrderID = @p0", retailOrderID);
            if (dt.Rows.Count == 0)
            {
                return "零售单" + retailOrderID + "不存在";
            }
            if (Core.ConvertService.ConvertToInt(dt.Rows[0]["Status"]) == 1)
            {
                // Only barcodes that already have a KS2_Stock row in that warehouse are
                // incremented; a line with no stock row returns nothing.
                Tool.ExecuteSql("UPDATE KS2_Stock SET Quantity = Quantity + (SELECT SUM(g.Quantity) FROM KS2_RetailOrderGoods g WHERE g.RetailOrderID = @p0 AND g.BarCode = KS2_Stock.BarCode) " +
                    "WHERE Warehouse_No = @p1 AND BarCode IN (SELECT BarCode FROM KS2_RetailOrderGoods WHERE RetailOrderID = @p0)", retailOrderID, dt.Rows[0]["Warehouse_No"]);
            }
            Tool.ExecuteSql("UPDATE KS2_RetailOrder SET Status = 0, Warehouse_No = '', SortTime = NULL WHERE RetailOrderID = @p0", retailOrderID);
            return "还原成功";
        }
    }
}
