/*
 * Pushes stock for the shop's online goods. The shop's goods are read with their summed stock,
 * filtered by a barcode list or kept whole, posted to stock.update, and written to the stock log
 * on success.
 */
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;
using Torvoza.Core;

namespace Kingshop.Api
{
    public class Stock : PlatformClient, IStock
    {
        public Stock(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 同步条码在 dtBarcode 中的线上商品库存
        /// </summary>
        public ApiResult Upload(DataTable dtBarcode)
        {
            var barcodes = dtBarcode.AsEnumerable().Select(dr => ConvertService.ConvertToString(dr["BarCode"])).ToList();
            // A row is synced when its barcode is in the list. An empty table syncs nothing but
            // still posts an empty item list.
            return Upload(dr => barcodes.Contains(ConvertService.ConvertToString(dr["BarCode"])));
        }

        /// <summary>
        /// 同步店铺全部线上商品库存
        /// </summary>
        public ApiResult FullUpload()
        {
            return Upload(dr => true);
        }

        private ApiResult Upload(System.Func<DataRow, bool> isSync)
        {
            // Quantity is summed over every warehouse: with B1 at 3 in WH1 and 2 in WH2, 5 is
            // sent.
            DataTable dtStock = new Dal.KS2_OnlineGoods().GetOnlineGoodsStock(ksCustomerEx.KSCustomer_ID);
            // Clone copies only the columns, so ImportRow can then fill the new table with the
            // matching rows.
            DataTable items = dtStock.Clone();
            foreach (DataRow dr in dtStock.Rows)
            {
                if (isSync(dr))
                {
                    items.ImportRow(dr);
                }
            }
            return Call("stock.update", new { items }, data =>
            {
                new Dal.KS2_StockLog().SaveStockLog(ksCustomerEx.KSCustomer_ID, items);
                return items.Rows.Count;
            });
        }
    }
}
