using System;
using System.Data;
using Kingshop.Entity;

namespace Kingshop.Api.VIP
{
    public class Order : PlatformClient
    {
        public Order(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult DownloadwaitDeliveryOrders(DateTime timeFrom, DateTime timeTo)
        {
            throw new NotImplementedException();
        }

        public ApiResult DownloadJitXChangeWarehouseApply(DateTime timeFrom, DateTime timeTo)
        {
            throw new NotImplementedException();
        }

        public DataSet FeedbackJITXWaitResult(DataSet dsJITX)
        {
            throw new NotImplementedException();
        }
    }
}
