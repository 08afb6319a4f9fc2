/*
 * Uploads this shop's pending safe logs with platform ID 2, through SafeLog's upload path.
 */
using Kingshop.Entity;

namespace Kingshop.Api.Jingdong
{
    public class JDSafe : SafeLog
    {
        public JDSafe(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 上传京东（平台 2）未上传的日志
        /// </summary>
        public void UploadJDLog()
        {
            UploadSafeLog(2);
        }
    }
}
