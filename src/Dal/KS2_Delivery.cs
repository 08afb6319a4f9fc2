using System;
using System.Data;

namespace Kingshop.Dal
{
    public class KS2_Delivery
    {
        public DataSet GetAllRetailOrderKSCustomer_ID(DataTable dtRetailOrderID, DateTime dateBegin, DateTime dateEnd)
        {
            throw new NotImplementedException();
        }
    }
}
