using System;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class RefundTaobao : PlatformClient, IRefund, IRefundStatus, ISendGoodsCancel
    {
        public RefundTaobao(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult Download()
        {
            throw new NotImplementedException();
        }

        public ApiResult DownloadRefundStatus()
        {
            throw new NotImplementedException();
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
