using System;
using System.Data;

namespace Kingshop.Dal
{
    public class KS2_OnlineGoods
    {
        public DataTable GetAllBarcodeByWebBarcodeNum(string ksCustomer_ID, string webBarcodeNum, string goodsNo, int platformID)
        {
            throw new NotImplementedException();
        }
    }
}
