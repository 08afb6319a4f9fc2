using System;
using Kingshop.Entity;

namespace Kingshop.Api.Central
{
    /// <summary>
    /// 中台接口
    /// </summary>
    public class ApiClient : PlatformClient
    {
        public ApiClient(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public string SplitForDeliverySend(UpdateStatusSplitRequest request, ref string sendMessage)
        {
            throw new NotImplementedException();
        }

        public void XiaoDianTraceBatchRecord(XiaoDianTraceBatchRecordRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
