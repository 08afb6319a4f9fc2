/*
 * Downloads the shop's online goods for the listed barcodes and upserts each returned item into
 * KS2_OnlineGoods.
 */
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;
using Torvoza.Core;

namespace Kingshop.Api
{
    public class Goods : PlatformClient, IGoods
    {
        public Goods(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 下载线上商品（dtBarcode 为空时下载店铺全部商品）
        /// </summary>
        public ApiResult Download(DataTable dtBarcode)
        {
            // The sequence is lazy and is read only when Post serializes the body.
            var barcodes = dtBarcode.AsEnumerable().Select(dr => ConvertService.ConvertToString(dr["BarCode"]));
            var dal = new Dal.KS2_OnlineGoods();
            // Message ends up as the sum of the rows the upserts affected.
            return Call("goods.get", new { barcodes }, data => data.Sum(g =>
                dal.SaveOnlineGoods(ksCustomerEx.KSCustomer_ID, (string)g["WebGoodsNum"], (string)g["WebBarcodeNum"], (string)g["BarCode"])));
        }
    }
}
