/*
 * Pushes order status changes and registers the trade user for one shop.
 */
using System.Data;
using Kingshop.Entity;

namespace Kingshop.Api.Taobao
{
    public class Qimen : PlatformClient
    {
        public Qimen(KSCustomerEx ksCustomerEx) : base(ksCustomerEx) { }

        /// <summary>
        /// 推送状态与上次推送不同的订单，成功后记下推送的状态
        /// </summary>
        public ApiResult FullLink()
        {
            DataTable items = Dal.Tool.Query("SELECT RetailOrderID, EOrderID, Status FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND Status <> FullLinkStatus", ksCustomerEx.KSCustomer_ID);
            // Each row's FullLinkStatus is set to the Status read before the post. An order that
            // changed in the meantime therefore differs again and is picked up on the next run.
            // Message is the row count.
            return Call("qimen.fulllink", new { items }, data =>
            {
                foreach (DataRow dr in items.Rows)
                {
                    Dal.Tool.ExecuteSql("UPDATE KS2_RetailOrder SET FullLinkStatus = @p1 WHERE RetailOrderID = @p0", dr["RetailOrderID"], dr["Status"]);
                }
                return items.Rows.Count;
            });
        }

        public ApiResult QimenTradeUserAdd()
        {
            return Call("qimen.tradeuser.add", new { }, data => 1);
        }
    }
}
