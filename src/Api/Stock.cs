using System;
using System.Data;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class Stock : PlatformClient, IStock
    {
        public Stock(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public ApiResult Upload(DataTable dtBarcode)
        {
            throw new NotImplementedException();
        }

        public ApiResult FullUpload()
        {
            throw new NotImplementedException();
        }
    }
}
