using System;

namespace Kingshop.Api.BaiSon
{
    public class BaiSonApiClient
    {
        public string RestoreRetailOrder(string retailOrderID, string userNo, bool isCallApi)
        {
            throw new NotImplementedException();
        }
    }
}
