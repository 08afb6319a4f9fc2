using System;
using Kingshop.Entity;

namespace Kingshop.Api.Central
{
    public class StandardOrderProcess
    {
        public string CallCancelCentral(string warehouse_No, string retailOrderID, string userNo)
        {
            throw new NotImplementedException();
        }

        public ApiResult RefuseOnlineOrder(string orderId, string reason, string memo, string userNo)
        {
            throw new NotImplementedException();
        }
    }
}
