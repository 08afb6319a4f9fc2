using System;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class SafeLog : PlatformClient, ISafeLog
    {
        public SafeLog(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        public void UploadSafeLog(int platformID)
        {
            throw new NotImplementedException();
        }
    }
}
