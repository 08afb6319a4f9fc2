using System;
using System.Data;

namespace Kingshop.Dal
{
    public class KS2_OnlineRefund
    {
        public DataTable GetAutoReturnOnlinRefund()
        {
            throw new NotImplementedException();
        }

        public DataTable LockOrderProcessStatus(DataTable dtOnlineRefund, ref string lockOrderID)
        {
            throw new NotImplementedException();
        }

        public void UnLockOrderProcessStatus(string lockOrderID)
        {
            throw new NotImplementedException();
        }

        public DataTable GetStoreInfo(string ksCustomer_ID, string shopID)
        {
            throw new NotImplementedException();
        }

        public void SaveOnlineRefundLog(DataTable dtResult)
        {
            throw new NotImplementedException();
        }
    }
}
