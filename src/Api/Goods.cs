using System;
using System.Data;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class Goods : PlatformClient, IGoods
    {
        public Goods(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult Download(DataTable dtBarcode)
        {
            throw new NotImplementedException();
        }
    }
}
