using System;
using Kingshop.Entity;

namespace Kingshop.Api
{
    /// <summary>
    /// 唯品会 OXO 出库
    /// </summary>
    public class OrderVIPOXO : PlatformClient
    {
        public OrderVIPOXO(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult ExecOuStock(int OutStockTime)
        {
            throw new NotImplementedException();
        }
    }
}
