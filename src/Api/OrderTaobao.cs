using System;
using System.Collections.Generic;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class OrderTaobao : PlatformClient, IOrder
    {
        public OrderTaobao(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult Download(List<string> eOrderIDList)
        {
            throw new NotImplementedException();
        }

        public ApiResult Download(DateTime timeFrom, DateTime timeTo)
        {
            throw new NotImplementedException();
        }

        public ApiResult DownloadWaitSellerStockOutOrders(DateTime timeTo)
        {
            throw new NotImplementedException();
        }

        public ApiResult DownModifySkuNotify(DateTime dtBegin, DateTime dtEnd)
        {
            throw new NotImplementedException();
        }
    }
}
