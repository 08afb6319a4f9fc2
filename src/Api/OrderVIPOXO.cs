/*
 * Sends this shop's allocated OXO orders that are past the wait time to the outstock call, and
 * marks the accepted ones as shipped (Status 2).
 */
using System;
using System.Data;
using Kingshop.Entity;

namespace Kingshop.Api
{
    /// <summary>
    /// 唯品会 OXO 出库
    /// </summary>
    public class OrderVIPOXO : PlatformClient
    {
        public OrderVIPOXO(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 配货已满 OutStockTime 小时的 OXO 订单出库，平台接受的置为已发货
        /// </summary>
        public ApiResult ExecOutStock(int OutStockTime)
        {
            // The cutoff is now minus OutStockTime hours. With 24, an order sorted 25 hours ago
            // qualifies and one sorted 23 hours ago does not.
            DataTable items = Dal.Tool.Query("SELECT EOrderID FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND OrderType = 'OXO' AND Status = 1 AND SortTime <= @p1",
                ksCustomerEx.KSCustomer_ID, DateTime.Now.AddHours(-OutStockTime));
            ApiResult result = CallItems("vip.oxo.outstock", items, dr =>
                Dal.Tool.ExecuteSql("UPDATE KS2_RetailOrder SET Status = 2 WHERE KSCustomer_ID = @p0 AND EOrderID = @p1 AND OrderType = 'OXO'", ksCustomerEx.KSCustomer_ID, dr["EOrderID"]));
            if (result.Code == 1)
            {
                // Message holds the accepted count, and every other selected row counts as failed.
                // So 5 rows with 3 accepted read 出库成功3个，失败2个.
                result.Message = string.Format("出库成功{0}个，失败{1}个", result.Message, items.Rows.Count - int.Parse(result.Message));
            }
            return result;
        }
    }
}
