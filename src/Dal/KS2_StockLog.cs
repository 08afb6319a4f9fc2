using System;

namespace Kingshop.Dal
{
    public class KS2_StockLog
    {
        public void ClearOldStockLog(int days)
        {
            throw new NotImplementedException();
        }
    }
}
