using System;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;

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
            return Call("refunds.get", new { }, data => data.Sum(refund => dal.SaveOnlineRefund(ksCustomerEx.KSCustomer_ID, refund)));
        }

        /// <summary>
        /// 只更新已保存服务单的状态
        /// </summary>
        public ApiResult DownloadRefundStatus()
        {
            var dal = new Dal.KS2_OnlineRefund();
            return Call("refunds.get", new { }, data => data.Sum(refund => dal.UpdateRefundStatus(ksCustomerEx.KSCustomer_ID, (string)refund["RefundId"], (string)refund["Status"])));
        }

        public ApiResult Cancel()
        {
            throw new NotImplementedException();
        }

        public bool GetGrandSaleOptions()
        {
            throw new NotImplementedException();
        }

        public ApiResult DownAgIntentRefund(DateTime dtBegin, DateTime dtEnd)
        {
            throw new NotImplementedException();
        }

        public bool TmcUserPermit()
        {
            throw new NotImplementedException();
        }

        public bool TmcGroupAdd(string strGroupName)
        {
            throw new NotImplementedException();
        }
    }
}
