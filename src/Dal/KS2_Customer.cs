using System;
using Kingshop.Entity;

namespace Kingshop.Dal
{
    public class KS2_Customer
    {
        public KSCustomerEx GetKS2Customer(string ksCustomer_ID)
        {
            throw new NotImplementedException();
        }
    }
}
