/*
 * Uploads a shop's not-yet-uploaded safe log rows for one platform and flags them as uploaded.
 */
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    public class SafeLog : PlatformClient, ISafeLog
    {
        public SafeLog(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 上传店铺该平台未上传的日志，成功后记为已上传
        /// </summary>
        public void UploadSafeLog(int platformID)
        {
            DataTable logs = Dal.Tool.Query("SELECT rowid AS LogID, KSCustomer_ID, PlatformID, EOrderID, Operation, CreateTime FROM KS2_SafeLog WHERE KSCustomer_ID = @p0 AND PlatformID = @p1 AND IsUpload = 0",
                ksCustomerEx.KSCustomer_ID, platformID);
            // On success every selected row is flagged, not only the rows the answer names. On
            // failure none are flagged, so they are sent again next time. An empty selection still
            // posts.
            Call("safelog.upload", new { logs }, data => logs.AsEnumerable().Sum(dr => Dal.Tool.ExecuteSql("UPDATE KS2_SafeLog SET IsUpload = 1 WHERE rowid = @p0", dr["LogID"])));
        }
    }
}
