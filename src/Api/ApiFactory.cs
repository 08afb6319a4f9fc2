/*
 * Hands out the service interfaces for one shop. Each call builds a new object bound to the given
 * KSCustomerEx, and that shop's id later goes into every request. The shop's PlatformID is not
 * consulted, so order and refund work always goes to OrderTaobao and RefundTaobao.
 */
using Kingshop.Entity;
using Kingshop.IApi;

namespace Kingshop.Api
{
    /// <summary>
    /// 按店铺创建平台接口；所有平台经同一线路调用
    /// </summary>
    public class ApiFactory
    {
        public static IGoods NewGoods(KSCustomerEx ksCustomerEx)
        {
            return new Goods(ksCustomerEx);
        }

        public static IStock NewIStock(KSCustomerEx ksCustomerEx)
        {
            return new Stock(ksCustomerEx);
        }

        public static IOrder NewOrder(KSCustomerEx ksCustomerEx)
        {
            return new OrderTaobao(ksCustomerEx);
        }

        public static ISafeLog NewSafeLog(KSCustomerEx ksCustomerEx)
        {
            return new SafeLog(ksCustomerEx);
        }

        public static IRefund NewRefund(KSCustomerEx ksCustomerEx)
        {
            return new RefundTaobao(ksCustomerEx);
        }

        /// <summary>
        /// RefundTaobao implements IRefund, IRefundStatus and ISendGoodsCancel, so these three
        /// factories return separate instances of the same class.
        /// </summary>
        public static IRefundStatus NewRefundStatus(KSCustomerEx ksCustomerEx)
        {
            return new RefundTaobao(ksCustomerEx);
        }

        public static ISendGoodsCancel NewSendGoodsCancel(KSCustomerEx ksCustomerEx)
        {
            return new RefundTaobao(ksCustomerEx);
        }
    }
}
