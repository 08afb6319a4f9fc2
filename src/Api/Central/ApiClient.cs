/*
 * Calls the central service for order splitting and trace upload through PlatformClient.Post,
 * which adds the shop id to each request. Splitting hands back the raw answer text whatever its
 * code. The trace upload turns a failed answer into an exception.
 */
using System;
using Kingshop.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingshop.Api.Central
{
    /// <summary>
    /// 中台接口
    /// </summary>
    public class ApiClient : PlatformClient
    {
        public ApiClient(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 拆单，返回应答原文
        /// </summary>
        public string SplitForDeliverySend(UpdateStatusSplitRequest request, ref string sendMessage)
        {
            // sendMessage is the request JSON without the "shop" property that Post adds to the
            // body actually sent.
            sendMessage = JsonConvert.SerializeObject(request);
            return Post("central.split", request).ToString();
        }

        /// <summary>
        /// 抖店配货单轨迹批量回传，失败抛异常
        /// </summary>
        public void XiaoDianTraceBatchRecord(XiaoDianTraceBatchRecordRequest request)
        {
            JObject answer = Post("xiaodian.trace.batch.record", request);
            if (!IsSuccess(answer))
            {
                throw new Exception((string)answer["message"]);
            }
        }
    }
}
