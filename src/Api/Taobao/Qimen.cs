using System;
using Kingshop.Entity;

namespace Kingshop.Api.Taobao
{
    public class Qimen : PlatformClient
    {
        public Qimen(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult FullLink()
        {
            throw new NotImplementedException();
        }

        public ApiResult QimenTradeUserAdd()
        {
            throw new NotImplementedException();
        }
    }
}
