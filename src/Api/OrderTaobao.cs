/*
 * Downloads orders and SKU-change notices for one shop. The three public order downloads differ
 * only in the request body. All of them end in the private Download, which posts orders.get and
 * passes the data to SaveOnlineOrders with no order type. The result's Message carries the count
 * that the save returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class OrderTaobao : PlatformClient, IOrder
    {
        public OrderTaobao(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult Download(List<string> eOrderIDList)
        {
            return Download(new { ids = eOrderIDList });
        }

        public ApiResult Download(DateTime timeFrom, DateTime timeTo)
        {
            return Download(new { from = timeFrom, to = timeTo });
        }

        public ApiResult DownloadWaitSellerStockOutOrders(DateTime timeTo)
        {
            return Download(new { status = "WAIT_SELLER_STOCK_OUT", to = timeTo });
        }

        private ApiResult Download(object body)
        {
            return Call("orders.get", body, data => new Dal.KS2_RetailOrderProcess().SaveOnlineOrders(ksCustomerEx, data, null));
        }

        /// <summary>
        /// 下载修改 SKU 通知，改待配货订单明细的条码
        /// </summary>
        public ApiResult DownModifySkuNotify(DateTime dtBegin, DateTime dtEnd)
        {
            var dal = new Dal.KS2_RetailOrderProcess();
            // Message is the sum of ModifySku's return values over all the notices.
            return Call("modifysku.get", new { from = dtBegin, to = dtEnd }, data => data.Sum(notice =>
                dal.ModifySku(ksCustomerEx.KSCustomer_ID, (string)notice["EOrderGoodsID"], (string)notice["WebBarcodeNum"])));
        }
    }
}
