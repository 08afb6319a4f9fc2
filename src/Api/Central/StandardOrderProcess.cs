/*
 * Cancels and refuses orders at the central service. The client is built without a shop, so Post
 * sends "shop" as null, and the order is identified only through the body fields.
 */
using Kingshop.Entity;
using Newtonsoft.Json.Linq;

namespace Kingshop.Api.Central
{
    /// <summary>
    /// 中台订单处理
    /// </summary>
    public class StandardOrderProcess : PlatformClient
    {
        public StandardOrderProcess() : base(null) { }

        /// <summary>
        /// 取消中台的订单；成功返回空串，否则返回中台的消息
        /// </summary>
        public string CallCancelCentral(string warehouse_No, string retailOrderID, string userNo)
        {
            return ErrorMessage(Post("central.order.cancel", new { warehouse_No, retailOrderID, userNo }));
        }

        /// <summary>
        /// 平台拒单：Code 0 平台已接受，-1 平台拒绝（Message 为其消息）
        /// </summary>
        public ApiResult RefuseOnlineOrder(string orderId, string reason, string memo, string userNo)
        {
            JObject answer = Post("central.order.refuse", new { orderId, reason, memo, userNo });
            // Unlike Call, success here is Code 0 and failure is -1; Message is empty on success.
            return new ApiResult { Code = IsSuccess(answer) ? 0 : -1, Message = ErrorMessage(answer) };
        }
    }
}
