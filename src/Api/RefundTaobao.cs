/*
 * Refund-side calls for one shop: downloading refund orders or only their status, reporting
 * delivery cancellations, fetching sale options into system options, storing refund-intent
 * notices, and two setup calls. Each goes through Call, so a service failure returns Code 0 or
 * false and no handler writes to the database.
 */
using System;
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;
using Newtonsoft.Json.Linq;

namespace Kingshop.Api
{
    public class RefundTaobao : PlatformClient, IRefund, IRefundStatus, ISendGoodsCancel
    {
        public RefundTaobao(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 下载服务单
        /// </summary>
        public ApiResult Download()
        {
            var dal = new Dal.KS2_OnlineRefund();
            // The body is empty apart from the shop id; Message is the summed row count of the
            // upserts.
            return Call("refunds.get", new { }, data => data.Sum(refund => dal.SaveOnlineRefund(ksCustomerEx.KSCustomer_ID, refund)));
        }

        /// <summary>
        /// 只更新已保存服务单的状态
        /// </summary>
        public ApiResult DownloadRefundStatus()
        {
            var dal = new Dal.KS2_OnlineRefund();
            // Uses the same endpoint as Download, but only rows already saved change; an unknown
            // RefundId adds 0.
            return Call("refunds.get", new { }, data => data.Sum(refund => dal.UpdateRefundStatus(ksCustomerEx.KSCustomer_ID, (string)refund["RefundId"], (string)refund["Status"])));
        }

        /// <summary>
        /// 同时配送取消：店铺未报过、明细不在已发货订单中的服务单，平台接受的记为已报
        /// </summary>
        public ApiResult Cancel()
        {
            DataTable items = Dal.Tool.Query("SELECT RefundId, EOrderID FROM KS2_OnlineRefund f WHERE KSCustomer_ID = @p0 AND IsSendGoodsCancel = 0 AND NOT EXISTS " +
                "(SELECT 1 FROM KS2_RetailOrderGoods g JOIN KS2_RetailOrder r ON r.RetailOrderID = g.RetailOrderID WHERE g.EOrderGoodsID = f.EOrderGoodsID AND r.Status = 2)", ksCustomerEx.KSCustomer_ID);
            // The answer rows must carry RefundId, because accept reads it from them.
            return CallItems("ag.sendgoods.cancel", items, dr => Dal.Tool.ExecuteSql("UPDATE KS2_OnlineRefund SET IsSendGoodsCancel = 1 WHERE RefundId = @p0", dr["RefundId"]));
        }

        /// <summary>
        /// 品牌特卖设置存为系统选项
        /// </summary>
        public bool GetGrandSaleOptions()
        {
            var dal = new Dal.KS2_Options();
            // data must be a JSON object, and each property becomes one option by name. The result
            // is true on service success even if no option was saved.
            return Call("grandsale.options.get", new { }, data => ((JObject)data).Properties().Sum(p => dal.SaveSystemOptions(p.Name, (string)p.Value))).Code == 1;
        }

        /// <summary>
        /// 下载品牌特卖退款通知，已有的不重复保存
        /// </summary>
        public ApiResult DownAgIntentRefund(DateTime dtBegin, DateTime dtEnd)
        {
            // INSERT OR IGNORE makes a repeated notice count as 0. A missing Reason is stored as
            // an empty string, and CreateTime is the local time now.
            return Call("ag.intentrefund.get", new { from = dtBegin, to = dtEnd }, data => data.Sum(refund =>
                Dal.Tool.ExecuteSql("INSERT OR IGNORE INTO KS2_AgIntentRefund (RefundId, KSCustomer_ID, EOrderID, Reason, CreateTime) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    (string)refund["RefundId"], ksCustomerEx.KSCustomer_ID, (string)refund["EOrderID"], (string)refund["Reason"] ?? "", DateTime.Now)));
        }

        public bool TmcUserPermit()
        {
            // The handler returns 1, so the result is simply whether the service answered with
            // code 0.
            return Call("tmc.user.permit", new { }, data => 1).Code == 1;
        }

        public bool TmcGroupAdd(string strGroupName)
        {
            return Call("tmc.group.add", new { name = strGroupName }, data => 1).Code == 1;
        }
    }
}
