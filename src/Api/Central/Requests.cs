/*
 * Request bodies for the central service. Newtonsoft serializes the property names exactly as
 * written, so their casing is the wire format. A split request names the online order and, for
 * each retail order, the sub-order lines, SKUs and quantities that go into it. A trace request
 * carries one record per order with its status, time and product lines.
 */
using System.Collections.Generic;

namespace Kingshop.Api.Central
{
    /// <summary>
    /// 拆单请求
    /// </summary>
    public class UpdateStatusSplitRequest
    {
        public string platformChannelNo { get; set; }
        public string platformCode { get; set; }
        public string orderId { get; set; }
        public List<SplitData> splitData { get; set; }
    }

    public class SplitData
    {
        public string retailOrderId { get; set; }
        public List<GoodsDetailData> goodsDetailData { get; set; }
    }

    public class GoodsDetailData
    {
        public string subOnlineOrderId { get; set; }
        public string sku { get; set; }
        public int quantity { get; set; }
    }

    /// <summary>
    /// 抖店配货单轨迹批量回传请求
    /// </summary>
    public class XiaoDianTraceBatchRecordRequest
    {
        public List<XiaoDianTraceBatchRecord> trace_list { get; set; }
    }

    public class XiaoDianTraceBatchRecord
    {
        public string order_id { get; set; }
        public XiaoDianTraceRecordStatus status { get; set; }
        public string record_time { get; set; }
        public List<XiaoDianTraceBatchRecordProduct> product_list { get; set; }
    }

    public class XiaoDianTraceBatchRecordProduct
    {
        public string sku_order_id { get; set; }
        public int count { get; set; }
    }

    /// <summary>
    /// With default Newtonsoft settings the values go out as numbers: AcceptedAndDelivering is 0
    /// and Signed is 1, the same numbers the trace log stores.
    /// </summary>
    public enum XiaoDianTraceRecordStatus
    {
        /// <summary>
        /// 已接单配货中
        /// </summary>
        AcceptedAndDelivering,
        /// <summary>
        /// 已签收
        /// </summary>
        Signed
    }
}
