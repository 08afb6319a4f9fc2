/*
 * Writes one KS2_OrderTraceLog row per uploaded trace, storing the status enum as its number.
 * trace_list must not be null, or the loop throws.
 */
using System.Data;

namespace Kingshop.Api.Central
{
    public class OrderProcess
    {
        /// <summary>
        /// 记录已回传的轨迹
        /// </summary>
        public static void UpdateTraceBatchRecordSendStatus(DataTable dtOrder, XiaoDianTraceBatchRecordRequest request)
        {
            foreach (var trace in request.trace_list)
            {
                Dal.Tool.ExecuteSql("INSERT INTO KS2_OrderTraceLog (EOrderID, Status, RecordTime) VALUES (@p0, @p1, @p2)", trace.order_id, (int)trace.status, trace.record_time);
            }
        }
    }
}
