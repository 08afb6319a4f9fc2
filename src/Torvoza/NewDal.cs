using System;

namespace Torvoza.Kingshop.NewDal
{
    public class KS2_RetailOrderProcess
    {
        public string Split_RestoreRetailOrder(string retailOrderID, string userNo)
        {
            throw new NotImplementedException();
        }
    }
}
