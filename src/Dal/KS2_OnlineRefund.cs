/*
 * Stores and tracks a shop's refund orders. It upserts downloaded refunds, updates their status,
 * selects the ones ready for automatic return, locks them under a generated id, and logs the ones
 * returned. LockOrderProcessStatus and UnLockOrderProcessStatus share the lock id, and a locked or
 * logged refund drops out of GetAutoReturnOnlineRefund.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torvoza.Core;

namespace Kingshop.Dal
{
    public class KS2_OnlineRefund
    {
        private static readonly string[] _refundFields = { "EOrderID", "EOrderGoodsID", "SkuId", "Numiid", "Num", "RefundFee", "Reason", "ExpressNo", "CompanyName", "Goods_No", "ColorID", "Long", "Size", "StoreID", "Status" };

        /// <summary>
        /// 保存服务单（条码按 SkuId 对应线上商品）；已有的只更新状态及物流
        /// </summary>
        public int SaveOnlineRefund(string ksCustomer_ID, JToken refund)
        {
            // Parameters are @p0 for the shop, @p1 for RefundId, then the fields, and a missing
            // field is sent as an empty string. On conflict only status and logistics change, so
            // the stored Barcode keeps its first value.
            return Tool.ExecuteSql("INSERT INTO KS2_OnlineRefund (RefundId, KSCustomer_ID, Barcode, " + string.Join(", ", _refundFields) + ") VALUES (@p1, @p0, " +
                string.Format(KS2_RetailOrderProcess.BarCodeOf, "@p4") + ", " + string.Join(", ", _refundFields.Select((f, i) => "@p" + (i + 2))) + ") " +
                "ON CONFLICT (RefundId) DO UPDATE SET Status = excluded.Status, ExpressNo = excluded.ExpressNo, CompanyName = excluded.CompanyName",
                new object[] { ksCustomer_ID, (string)refund["RefundId"] }.Concat(_refundFields.Select(f => (object)(string)refund[f] ?? "")).ToArray());
        }

        /// <summary>
        /// 只更新已保存服务单的状态
        /// </summary>
        public int UpdateRefundStatus(string ksCustomer_ID, string refundId, string status)
        {
            return Tool.ExecuteSql("UPDATE KS2_OnlineRefund SET Status = @p2 WHERE KSCustomer_ID = @p0 AND RefundId = @p1", ksCustomer_ID, refundId, status);
        }

        /// <summary>
        /// 未关闭、未生成退货、未锁定的服务单，带店铺的平台、缺省收退货仓库及客户
        /// </summary>
        public DataTable GetAutoReturnOnlineRefund()
        {
            // OriginalNum is a second copy of Num in the same row.
            return Tool.Query("SELECT f.*, c.PlatformID, c.ReturnWarehouse, c.Customer_ID, f.Num AS OriginalNum FROM KS2_OnlineRefund f JOIN KS2_Customer c ON c.KSCustomer_ID = f.KSCustomer_ID " +
                "WHERE f.Status <> 'CLOSED' AND f.LockOrderID = '' AND NOT EXISTS (SELECT 1 FROM KS2_OnlineRefundLog l WHERE l.RefundId = f.RefundId)");
        }

        /// <summary>
        /// 以新的锁号锁定服务单，只返回锁定成功的行
        /// </summary>
        public DataTable LockOrderProcessStatus(DataTable dtOnlineRefund, ref string lockOrderID)
        {
            // Every call makes a new id, replacing the caller's value.
            lockOrderID = Guid.NewGuid().ToString();
            foreach (DataRow dr in dtOnlineRefund.Select())
            {
                // Only an unlocked row takes the lock. A row another run already holds updates 0
                // rows and is removed. The caller's table itself is changed and then returned, and
                // Select() copies the rows so removal inside the loop is allowed.
                if (Tool.ExecuteSql("UPDATE KS2_OnlineRefund SET LockOrderID = @p1 WHERE RefundId = @p0 AND LockOrderID = ''", dr["RefundId"], lockOrderID) == 0)
                {
                    dtOnlineRefund.Rows.Remove(dr);
                }
            }
            return dtOnlineRefund;
        }

        public void UnLockOrderProcessStatus(string lockOrderID)
        {
            // Releases every refund carrying this id.
            Tool.ExecuteSql("UPDATE KS2_OnlineRefund SET LockOrderID = '' WHERE LockOrderID = @p0", lockOrderID);
        }

        public DataTable GetStoreInfo(string ksCustomer_ID, string shopID)
        {
            return Tool.Query("SELECT IsHeadStore, StockID, Type FROM KS2_Store WHERE KSCustomer_ID = @p0 AND ShopID = @p1", ksCustomer_ID, shopID);
        }

        /// <summary>
        /// 记下成功生成退货的服务单明细
        /// </summary>
        public void SaveOnlineRefundLog(DataTable dtResult)
        {
            foreach (DataRow dr in dtResult.Rows)
            {
                // Only rows whose Scuccess converts to true are logged.
                if (ConvertService.ConvertToBool(dr["Scuccess"]))
                {
                    Tool.ExecuteSql("INSERT INTO KS2_OnlineRefundLog (RefundId, RetailOrderID, AutoID, RenoticeID, Num, CreateTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        dr["RefundId"], dr["RetailOrderID"], dr["AutoID"], ConvertService.ConvertToString(dr["RenoticeID"]), dr["Num"], DateTime.Now);
                }
            }
        }
    }
}
