/*
 * Cancels an order at the exchange service with no shop attached; the answer's message is returned
 * only when its code is not 0.
 */
namespace Kingshop.Api.Exchange
{
    /// <summary>
    /// 交换服务
    /// </summary>
    public class StandardOrderProcess : PlatformClient
    {
        public StandardOrderProcess() : base(null) { }

        /// <summary>
        /// 取消交换服务的订单；成功返回空串，否则返回服务的消息
        /// </summary>
        public string CallCancelExchange(string retailOrderID, string userNo)
        {
            return ErrorMessage(Post("exchange.order.cancel", new { retailOrderID, userNo }));
        }
    }
}
