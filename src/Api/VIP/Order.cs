/*
 * Handles JITX order download, warehouse-change download and wait-result feedback for one shop.
 * Downloaded orders go through the same SaveOnlineOrders as ordinary orders but are tagged "JITX",
 * and the warehouse change later matches on that tag.
 */
using System;
using System.Data;
using System.Linq;
using Kingshop.Entity;

namespace Kingshop.Api.VIP
{
    public class Order : PlatformClient
    {
        public Order(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 下载 JITX 订单，与订单下载同样保存
        /// </summary>
        public ApiResult DownloadWaitDeliveryOrders(DateTime timeFrom, DateTime timeTo)
        {
            return Call("vip.jitx.orders.get", new { from = timeFrom, to = timeTo }, data => new Dal.KS2_RetailOrderProcess().SaveOnlineOrders(ksCustomerEx, data, "JITX"));
        }

        /// <summary>
        /// 下载改仓申请，记下 JITX 订单的新仓库
        /// </summary>
        public ApiResult DownloadJitXChangeWarehouseApply(DateTime timeFrom, DateTime timeTo)
        {
            // Only this shop's JITX orders change; an apply for an unknown order adds 0 to the
            // count.
            return Call("vip.jitx.changewarehouse.get", new { from = timeFrom, to = timeTo }, data => data.Sum(apply =>
                Dal.Tool.ExecuteSql("UPDATE KS2_RetailOrder SET VipWarehouse = @p2 WHERE KSCustomer_ID = @p0 AND EOrderID = @p1 AND OrderType = 'JITX'",
                    ksCustomerEx.KSCustomer_ID, (string)apply["EOrderID"], (string)apply["NewWarehouse"])));
        }

        /// <summary>
        /// 反馈从仓，返回每单结果（EOrderID, IsSuccess, Msg）
        /// </summary>
        public DataSet FeedbackJITXWaitResult(DataSet dsJITX)
        {
            DataSet ds = new DataSet();
            var answer = Post("vip.jitx.feedback", new { items = dsJITX.Tables[0] });
            // On failure the set still holds one table, empty and without columns, so Tables[0] is
            // always present.
            ds.Tables.Add(IsSuccess(answer) ? answer["data"].ToObject<DataTable>() : new DataTable());
            return ds;
        }
    }
}
