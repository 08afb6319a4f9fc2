/*
 * Moves platform orders through the retail-order lifecycle in SQLite: storing downloaded orders in
 * KS2_RetailOrder and KS2_RetailOrderGoods, resolving barcodes through KS2_OnlineGoods, allocating
 * KS2_Stock to warehouses, and later refusing, closing, restoring or returning them. Sorting is
 * the shared allocation step. The batch entry point calls it in a way that may yield split
 * proposals, and SortingWaiting calls it for JITX and own-pickup orders without them. Several
 * reads are paired with a flag-setting write, such as the JITX confirmation or a trace flag, so
 * that handled rows drop out of the next read. Each Tool call runs on its own connection, so
 * methods issuing several statements do not share one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingshop.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torvoza.Core;

namespace Kingshop.Dal
{
    /// <summary>
    /// 零售单处理。Status：0 待配货，1 已配货，2 已发货，6 关闭
    /// </summary>
    public class KS2_RetailOrderProcess
    {
        /// <summary>
        /// 店铺 @p0 线上商品 {0} 对应的条码，没有时为 ''
        /// </summary>
        internal const string BarCodeOf = "IFNULL((SELECT BarCode FROM KS2_OnlineGoods WHERE KSCustomer_ID = @p0 AND WebBarcodeNum = {0} LIMIT 1), '')";

        /// <summary>
        /// 保存平台订单：新订单生成零售单及明细（条码按线上商品对应），已有的只更新平台状态。
        /// orderType 为 null 时取平台给的订单类型。
        /// </summary>
        public int SaveOnlineOrders(KSCustomerEx ksCustomerEx, JToken orders, string orderType)
        {
            foreach (JToken order in orders)
            {
                string eOrderID = (string)order["EOrderID"];
                // The UPDATE doubles as an existence test. Every stored retail order of this shop
                // with this EOrderID, including ones split off from it, gets the new platform
                // status, and a non-zero count skips creating another order.
                if (Tool.ExecuteSql("UPDATE KS2_RetailOrder SET EOrderStatus = @p2 WHERE KSCustomer_ID = @p0 AND EOrderID = @p1", ksCustomerEx.KSCustomer_ID, eOrderID, (string)order["Status"]) > 0)
                {
                    continue;
                }
                string retailOrderID = Tool.NewID("R", "KS2_RetailOrder");
                // OrderType is taken from the orderType argument, then the platform's OrderType,
                // then ''. An empty type is what GetAutoPostRetailOrder picks up, while 'JITX' and
                // 'OwnPick' are handled by SortingWaiting.
                Tool.ExecuteSql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, PlatformID, EOrderID, EOrderStatus, OrderType, StoreID, OriginalStoreID, DownloadTime) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", retailOrderID, ksCustomerEx.KSCustomer_ID, ksCustomerEx.PlatformID, eOrderID, (string)order["Status"],
                    orderType ?? (string)order["OrderType"] ?? "", (string)order["StoreID"] ?? "", (string)order["OriginalStoreID"] ?? "", DateTime.Now);
                foreach (JToken line in order["Lines"])
                {
                    // @p0 is the shop ID, used only inside BarCodeOf, whose {0} becomes @p4, the
                    // WebBarcodeNum. The lookup takes one matching KS2_OnlineGoods row and falls
                    // back to '' when there is none; such a line blocks Sorting until
                    // AutoSplitNoBarCodeRetailOrder moves it. A missing DiscountPrice is stored as
                    // 0.
                    Tool.ExecuteSql("INSERT INTO KS2_RetailOrderGoods (RetailOrderID, EOrderID, EOrderGoodsID, BarCode, Quantity, DiscountPrice) " +
                        "VALUES (@p1, @p2, @p3, " + string.Format(BarCodeOf, "@p4") + ", @p5, @p6)", ksCustomerEx.KSCustomer_ID, retailOrderID, eOrderID,
                        (string)line["EOrderGoodsID"], (string)line["WebBarcodeNum"], (int)line["Quantity"], (decimal?)line["DiscountPrice"] ?? 0);
                }
            }
            // Counts every input order, including those that were only status updates.
            return orders.Count();
        }

        /// <summary>
        /// 修改待配货订单明细的条码
        /// </summary>
        public int ModifySku(string ksCustomer_ID, string eOrderGoodsID, string webBarcodeNum)
        {
            // Only lines of this shop's orders still at Status 0 change. The barcode is resolved
            // again through BarCodeOf with @p2 as the WebBarcodeNum, so an unmapped item sets it
            // back to ''. Returns the number of lines changed.
            return Tool.ExecuteSql("UPDATE KS2_RetailOrderGoods SET BarCode = " + string.Format(BarCodeOf, "@p2") + " WHERE EOrderGoodsID = @p1 " +
                "AND RetailOrderID IN (SELECT RetailOrderID FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND Status = 0)", ksCustomer_ID, eOrderGoodsID, webBarcodeNum);
        }

        public DataTable GetAutoPostRetailOrder()
        {
            // An empty OrderType marks regular orders. The single RetailOrderID column matches
            // what AutoSortingRetailOrder reads.
            return Tool.Query("SELECT RetailOrderID FROM KS2_RetailOrder WHERE Status = 0 AND OrderType = ''");
        }

        /// <summary>
        /// 配货：一个仓库库存够整单的配到该仓库；否则各明细都有仓库够的，提议拆单（Code -1，Message 为拆单数据 JSON）
        /// </summary>
        public ResultDataTable AutoSortingRetailOrder(DataTable dtRetailOrderID, string userNo)
        {
            // Holds one proposal per order that can only be served from several warehouses.
            // Nothing is written to the database for these proposals.
            var splitRetailOrders = new List<List<KS2_RetailOrderInfo>>();
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("RetailOrderID");
            dtResult.Columns.Add("SubMsg");
            foreach (DataRow dr in dtRetailOrderID.Rows)
            {
                string retailOrderID = ConvertService.ConvertToString(dr["RetailOrderID"]);
                // Passing a non-null list lets Sorting add a split proposal. Its bool result is
                // unused here because subMsg reports the outcome of each order.
                Sorting(retailOrderID, false, splitRetailOrders, out string subMsg);
                dtResult.Rows.Add(retailOrderID, subMsg);
            }
            // Any split proposal turns the whole batch into Code -1, with the proposals as JSON in
            // Message, even when other orders were sorted. Result still has one row per input
            // order.
            return new ResultDataTable
            {
                Code = splitRetailOrders.Count > 0 ? -1 : 1,
                Message = splitRetailOrders.Count > 0 ? JsonConvert.SerializeObject(splitRetailOrders) : "",
                Result = dtResult
            };
        }

        public void UpdateRetailOrderStatusByRetailOrderID(string retailOrderID, int status)
        {
            Tool.ExecuteSql("UPDATE KS2_RetailOrder SET Status = @p1 WHERE RetailOrderID = @p0", retailOrderID, status);
        }

        public string AutoSortingJITXRetailOrder()
        {
            return SortingWaiting("JITX", false);
        }

        /// <summary>
        /// 自提订单配到自己的门店
        /// </summary>
        public string AutoSortingOwnPickRetailOrder()
        {
            // isOwnStore restricts stock to the warehouse whose number equals the order's StoreID.
            return SortingWaiting("OwnPick", true);
        }

        /// <summary>
        /// 同一订单既有有条码又有无条码的明细时，无条码的明细拆到新的待配货零售单
        /// </summary>
        public void AutoSplitNoBarCodeRetailOrder(string strKSCustomer_ID, DateTime dateBegin, DateTime dateEnd)
        {
            // Only Status 0 orders of this shop downloaded inside the inclusive BETWEEN window
            // qualify, and only when they hold both blank and non-blank barcode lines. An order
            // whose lines are all blank stays unchanged.
            DataTable dt = Tool.Query("SELECT RetailOrderID FROM KS2_RetailOrder r WHERE KSCustomer_ID = @p0 AND Status = 0 AND DownloadTime BETWEEN @p1 AND @p2 " +
                "AND EXISTS (SELECT 1 FROM KS2_RetailOrderGoods g WHERE g.RetailOrderID = r.RetailOrderID AND g.BarCode = '') " +
                "AND EXISTS (SELECT 1 FROM KS2_RetailOrderGoods g WHERE g.RetailOrderID = r.RetailOrderID AND g.BarCode <> '')", strKSCustomer_ID, dateBegin, dateEnd);
            foreach (DataRow dr in dt.Rows)
            {
                string newRetailOrderID = Tool.NewID("R", "KS2_RetailOrder");
                // Copies the header under the new ID and records the original ID in
                // SplitRetailOrderID. Status is not in the column list, so the new row takes the
                // column's default. @p0 is the original ID and @p1 the new one.
                Tool.ExecuteSql("INSERT INTO KS2_RetailOrder (RetailOrderID, KSCustomer_ID, PlatformID, EOrderID, EOrderStatus, OrderType, StoreID, OriginalStoreID, IsMerge, SplitRetailOrderID, DownloadTime) " +
                    "SELECT @p1, KSCustomer_ID, PlatformID, EOrderID, EOrderStatus, OrderType, StoreID, OriginalStoreID, IsMerge, RetailOrderID, DownloadTime FROM KS2_RetailOrder WHERE RetailOrderID = @p0", dr["RetailOrderID"], newRetailOrderID);
                // Runs after the header exists. The original order keeps only lines with barcodes,
                // which Sorting can allocate.
                Tool.ExecuteSql("UPDATE KS2_RetailOrderGoods SET RetailOrderID = @p1 WHERE RetailOrderID = @p0 AND BarCode = ''", dr["RetailOrderID"], newRetailOrderID);
            }
        }

        /// <summary>
        /// 表0：给定零售单中这些平台的、已配货且 fieldName 标志仍为 0 的订单；表1：其明细
        /// </summary>
        public DataSet GetNoSplitAndNoMergeOrder(DataTable dtRetailOrderID, int[] platformIDs, string fieldName)
        {
            object[] ids = dtRetailOrderID.AsEnumerable().Select(dr => (object)ConvertService.ConvertToString(dr["RetailOrderID"])).ToArray();
            // Order IDs come first and platform IDs follow. With 2 orders and 3 platforms the
            // lists become @p0, @p1 and @p2, @p3, @p4.
            object[] values = ids.Concat(platformIDs.Cast<object>()).ToArray();
            // fieldName is written into the SQL text as a column name, not bound, so it must name
            // a KS2_RetailOrder flag column. One WHERE serves both queries, so the lines match the
            // orders.
            string where = " WHERE r.Status = 1 AND r." + fieldName + " = 0 AND r.RetailOrderID IN (" + Tool.Parameters(0, ids.Length) +
                ") AND r.PlatformID IN (" + Tool.Parameters(ids.Length, platformIDs.Length) + ")";
            DataTable dtOrder = Tool.Query("SELECT r.RetailOrderID, r.EOrderID, r.IsMerge, r.OperatorStatusID, r.PlatformID, r.KSCustomer_ID FROM KS2_RetailOrder r" + where, values);
            DataTable dtGoods = Tool.Query("SELECT g.RetailOrderID, g.EOrderID, g.EOrderGoodsID, g.Quantity FROM KS2_RetailOrderGoods g JOIN KS2_RetailOrder r ON r.RetailOrderID = g.RetailOrderID" + where, values);
            // Each Query result lives in its own DataSet, and a DataTable can belong to only one
            // DataSet. The goods table is therefore removed from its set before it becomes table
            // 1, named Goods, of the order table's set.
            dtGoods.DataSet.Tables.Remove(dtGoods);
            dtGoods.TableName = "Goods";
            dtOrder.DataSet.Tables.Add(dtGoods);
            return dtOrder.DataSet;
        }

        public void UpdateTraceBatchRecordSendStatus(DataTable dtOrder, string fieldName)
        {
            foreach (DataRow dr in dtOrder.Rows)
            {
                // Setting the flag to 1 keeps these orders out of the next
                // GetNoSplitAndNoMergeOrder call that uses the same fieldName.
                Tool.ExecuteSql("UPDATE KS2_RetailOrder SET " + fieldName + " = 1 WHERE RetailOrderID = @p0", dr["RetailOrderID"]);
            }
        }

        public DataTable GetBarCodeByDownloadTime(DateTime bTime, DateTime eTime)
        {
            // BETWEEN includes both ends. Blank barcodes are left out and each barcode appears
            // once.
            return Tool.Query("SELECT DISTINCT g.BarCode FROM KS2_RetailOrderGoods g JOIN KS2_RetailOrder r ON r.RetailOrderID = g.RetailOrderID " +
                "WHERE r.DownloadTime BETWEEN @p0 AND @p1 AND g.BarCode <> '' ORDER BY g.BarCode", bTime, eTime);
        }

        /// <summary>
        /// 店铺已配货、未反馈唯品会从仓的 JITX 订单
        /// </summary>
        public DataSet ConfirmWaitDeliveryOrder(string ksCustomer_ID)
        {
            // IsJitXConfirmed = 0 keeps an order in this list until UpdateJitXWaitDeliveryOrder
            // records a success.
            return Tool.Query("SELECT RetailOrderID, EOrderID, Warehouse_No FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND OrderType = 'JITX' AND Status = 1 AND IsJitXConfirmed = 0", ksCustomer_ID).DataSet;
        }

        /// <summary>
        /// 唯品会接受的从仓反馈记为已反馈
        /// </summary>
        public void UpdateJitXWaitDeliveryOrder(DataSet dsFeedback)
        {
            foreach (DataRow dr in dsFeedback.Tables[0].Rows)
            {
                // Failed feedback leaves the flag at 0, so ConfirmWaitDeliveryOrder returns the
                // order again.
                if (ConvertService.ConvertToBool(dr["IsSuccess"]))
                {
                    // Matches every JITX retail order with this EOrderID, in any shop.
                    Tool.ExecuteSql("UPDATE KS2_RetailOrder SET IsJitXConfirmed = 1 WHERE EOrderID = @p0 AND OrderType = 'JITX'", dr["EOrderID"]);
                }
            }
        }

        /// <summary>
        /// 已配货、明细有未关闭退款的订单
        /// </summary>
        public DataTable GetNeedRestoreRetailOrder()
        {
            // Yields one row per order even when several lines or refunds match. MAX keeps a
            // single reason as ProRemark.
            return Tool.Query("SELECT r.RetailOrderID, r.Warehouse_No, MAX(f.Reason) AS ProRemark FROM KS2_RetailOrder r JOIN KS2_RetailOrderGoods g ON g.RetailOrderID = r.RetailOrderID " +
                "JOIN KS2_OnlineRefund f ON f.EOrderGoodsID = g.EOrderGoodsID WHERE r.Status = 1 AND f.Status <> 'CLOSED' GROUP BY r.RetailOrderID, r.Warehouse_No");
        }

        /// <summary>
        /// 已配货、有品牌特卖退款通知的订单
        /// </summary>
        public DataTable GetNeedRestoreRetailOrderByIntentRefund()
        {
            // Joins on both EOrderID and shop. Multiple notices collapse into one row that carries
            // the largest Reason.
            return Tool.Query("SELECT r.RetailOrderID, r.Warehouse_No, MAX(a.Reason) AS ProRemark FROM KS2_RetailOrder r JOIN KS2_AgIntentRefund a ON a.EOrderID = r.EOrderID AND a.KSCustomer_ID = r.KSCustomer_ID " +
                "WHERE r.Status = 1 GROUP BY r.RetailOrderID, r.Warehouse_No");
        }

        /// <summary>
        /// 店铺已配货、平台交易已关闭的订单
        /// </summary>
        public DataTable GetAutoRestoreOrder(string strKSCustomer_ID)
        {
            // ProRemark carries the platform status text itself.
            return Tool.Query("SELECT RetailOrderID, Warehouse_No, EOrderStatus AS ProRemark FROM KS2_RetailOrder WHERE KSCustomer_ID = @p0 AND Status = 1 AND EOrderStatus = 'TRADE_CLOSED'", strKSCustomer_ID);
        }

        /// <summary>
        /// 关闭客服端订单
        /// </summary>
        public void UpdateOrderCloseOperatorStatusByRetailOrderId(string strKSCustomer_ID, DataTable dtRetailOrder)
        {
            foreach (DataRow dr in dtRetailOrder.Rows)
            {
                // The shop condition leaves rows of other shops untouched.
                Tool.ExecuteSql("UPDATE KS2_RetailOrder SET OperatorStatusID = 0 WHERE RetailOrderID = @p0 AND KSCustomer_ID = @p1", dr["RetailOrderID"], strKSCustomer_ID);
            }
        }

        public void InsertRetailOrderRemarkLog(string retailOrderID, string remark, string userNo, int type)
        {
            Tool.ExecuteSql("INSERT INTO KS2_RetailOrderRemarkLog (RetailOrderID, Remark, UserNo, Type, CreateTime) VALUES (@p0, @p1, @p2, @p3, @p4)", retailOrderID, remark, userNo, type, DateTime.Now);
        }

        /// <summary>
        /// 配货超过系统选项 KS2_AutoRefuseHours 小时未发货的订单（未设置时没有）
        /// </summary>
        public DataSet GetAutoRefuseOrder()
        {
            // Read from the system scope, shop ID '', and passed through ConvertToInt.
            int hours = ConvertService.ConvertToInt(new KS2_Options().GetOptionsData("KS2_AutoRefuseHours"));
            // The condition @p0 > 0 returns nothing when hours is zero or negative. With hours 24,
            // orders whose SortTime, set by Sorting, is more than 24 hours before now are
            // returned. Every row carries the fixed Reason bound as @p2.
            return Tool.Query("SELECT RetailOrderID AS RetailOrderId, @p2 AS Reason, '' AS Remark, Warehouse_No FROM KS2_RetailOrder WHERE Status = 1 AND @p0 > 0 AND SortTime < @p1",
                hours, DateTime.Now.AddHours(-hours), "超时未发货").DataSet;
        }

        /// <summary>
        /// 拒单：所有订单都须已配货，否则一单也不拒
        /// </summary>
        public static ApiResult RefuseOrder(DataTable dtRefuse, string userNo, bool isCallApi)
        {
            // Each ID is trimmed and its current Status read, and every ID whose status is not 1
            // is collected. This check finishes before any write, so one unsorted ID means nothing
            // is logged.
            var notSorted = dtRefuse.AsEnumerable().Select(dr => ConvertService.ConvertToString(dr["RetailOrderId"]).Trim())
                .Where(id => ConvertService.ConvertToInt(Tool.Scalar("SELECT Status FROM KS2_RetailOrder WHERE RetailOrderID = @p0", id)) != 1).ToList();
            if (notSorted.Count > 0)
            {
                return new ApiResult { Code = -1, Message = "订单" + string.Join(",", notSorted) + "不是已配货状态，不能拒单" };
            }
            foreach (DataRow dr in dtRefuse.Rows)
            {
                // Writes a remark log of type 2 only, with Reason and Remark joined by a space and
                // trimmed. The order's Status is not changed here.
                new KS2_RetailOrderProcess().InsertRetailOrderRemarkLog(ConvertService.ConvertToString(dr["RetailOrderId"]).Trim(),
                    (ConvertService.ConvertToString(dr["Reason"]) + " " + ConvertService.ConvertToString(dr["Remark"])).Trim(), userNo, 2);
            }
            return new ApiResult { Code = 1, Message = "拒单成功" };
        }

        /// <summary>
        /// 关闭零售单及客服端订单；成功时 Message 为空
        /// </summary>
        public ApiResult CloseRetailOrderByID(string retailOrderID, string userNo)
        {
            // Applies whatever the current status is. Status 6 means closed, and OperatorStatusID
            // 0 closes the customer-service order.
            int rows = Tool.ExecuteSql("UPDATE KS2_RetailOrder SET Status = 6, OperatorStatusID = 0 WHERE RetailOrderID = @p0", retailOrderID);
            // Code is the affected row count, so an unknown ID gives 0, which counts as failure
            // under ApiResult's convention.
            return new ApiResult { Code = rows, Message = rows > 0 ? "" : "零售单" + retailOrderID + "不存在" };
        }

        /// <summary>
        /// 服务单按 EOrderGoodsID 对应的已发货零售单明细
        /// </summary>
        public DataTable GetRelateRetailOrderDataByEOrderGoodsID(DataTable dtOnlineRefund)
        {
            // Refunds reach retail lines through EOrderGoodsID. GetRelateRetailOrderData adds the
            // shipped-only filter.
            return GetRelateRetailOrderData(dtOnlineRefund, "JOIN KS2_RetailOrderGoods g ON g.EOrderGoodsID = f.EOrderGoodsID JOIN KS2_RetailOrder r ON r.RetailOrderID = g.RetailOrderID");
        }

        public DataTable GetRelateRetailOrderDataByEOrderGoodsID(string eOrderGoodsID)
        {
            // Unlike the DataTable overload, this returns lines of any order status.
            return Tool.Query("SELECT RetailOrderID, AutoID, Quantity FROM KS2_RetailOrderGoods WHERE EOrderGoodsID = @p0", eOrderGoodsID);
        }

        /// <summary>
        /// 服务单按条码对应的已发货零售单明细（零售单的 EOrderID 包含服务单的）
        /// </summary>
        public DataTable GetRelateRetailOrderDataByBarcode(DataTable dtOnlineRefund)
        {
            // instr matches when the refund's EOrderID appears anywhere in the retail order's
            // EOrderID, not only when they are equal. The line must also carry the refund's
            // barcode.
            return GetRelateRetailOrderData(dtOnlineRefund, "JOIN KS2_RetailOrder r ON r.KSCustomer_ID = f.KSCustomer_ID AND instr(r.EOrderID, f.EOrderID) > 0 " +
                "JOIN KS2_RetailOrderGoods g ON g.RetailOrderID = r.RetailOrderID AND g.BarCode = f.Barcode");
        }

        /// <summary>
        /// 表0：零售单还可退的明细（EOrderGoodsID 为明细的 AutoID）
        /// </summary>
        public DataSet Return_GetReturnData(string retailOrderID, bool isAll)
        {
            // The line's AutoID is exposed as EOrderGoodsID, and ReturnRetailOrder uses it as the
            // line key. Fully returned lines are left out.
            return Tool.Query("SELECT AutoID AS EOrderGoodsID, BarCode, Quantity - ReturnQuantity AS Quantity FROM KS2_RetailOrderGoods WHERE RetailOrderID = @p0 AND Quantity > ReturnQuantity", retailOrderID).DataSet;
        }

        /// <summary>
        /// 退货：有仓库时生成退货通知单并返回其单号；没有仓库时退回门店库存（CUSTOMER_ID）并返回空串
        /// </summary>
        public string ReturnRetailOrder(DataSet dsRetailOrder, string userNo)
        {
            DataTable dtGoods = dsRetailOrder.Tables["RetailOrderData"];
            DataTable dtCompany = dsRetailOrder.Tables["ReturnCompany"];
            // Both the WAREHOUSE_NO and CUSTOMER_ID rows must exist in ReturnCompany, or indexing
            // with [0] throws.
            string warehouse_No = ConvertService.ConvertToString(dtCompany.Select("ID = 'WAREHOUSE_NO'")[0]["Data"]);
            string customer_ID = ConvertService.ConvertToString(dtCompany.Select("ID = 'CUSTOMER_ID'")[0]["Data"]);
            // Every line is checked before any write. Rows sharing an AutoID are summed and
            // compared with Quantity - ReturnQuantity: two rows of 2 against 3 remaining throw and
            // leave nothing changed.
            foreach (var line in dtGoods.AsEnumerable().GroupBy(dr => dr["EOrderGoodsID"].ToString()))
            {
                if (line.Sum(dr => ConvertService.ConvertToInt(dr["Quantity"])) > ConvertService.ConvertToInt(Tool.Scalar("SELECT Quantity - ReturnQuantity FROM KS2_RetailOrderGoods WHERE AutoID = @p0", line.Key)))
                {
                    throw new Exception("明细" + line.Key + "的退货数量超出可退数量");
                }
            }
            string renoticeID = "";
            // An empty WAREHOUSE_NO selects the direct restock path below.
            if (warehouse_No != "")
            {
                renoticeID = Tool.NewID("RN", "KS2_Renotice");
                // The notice header takes the first ReturnInfo row and the RetailOrderID of the
                // first goods row.
                DataRow drInfo = dsRetailOrder.Tables["ReturnInfo"].Rows[0];
                Tool.ExecuteSql("INSERT INTO KS2_Renotice (RenoticeID, RetailOrderID, Warehouse_No, Customer_ID, ReturnLogisticsName, ReturnExpressNo, CreateUser, CreateTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                    renoticeID, dtGoods.Rows[0]["RetailOrderID"], warehouse_No, customer_ID, ConvertService.ConvertToString(drInfo["ReturnLogisticsName"]), ConvertService.ConvertToString(drInfo["ReturnExpressNo"]), userNo, DateTime.Now);
            }
            foreach (DataRow dr in dtGoods.Rows)
            {
                if (renoticeID != "")
                {
                    Tool.ExecuteSql("INSERT INTO KS2_RenoticeGoods (RenoticeID, AutoID, RefundId, BarCode, Goods_No, ColorID, Long, Size, Quantity, DiscountPrice, Explain) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                        renoticeID, dr["EOrderGoodsID"], dr["RefundId"], dr["BarCode"], dr["Goods_No"], dr["ColorID"], dr["Long"], dr["Size"], dr["Quantity"], dr["DiscountPrice"], dr["Explain"]);
                }
                else
                {
                    // Upserts stock with the CUSTOMER_ID value as Warehouse_No, adding to an
                    // existing row for the same barcode.
                    Tool.ExecuteSql("INSERT INTO KS2_Stock (Warehouse_No, BarCode, Quantity) VALUES (@p0, @p1, @p2) ON CONFLICT (Warehouse_No, BarCode) DO UPDATE SET Quantity = Quantity + excluded.Quantity",
                        customer_ID, dr["BarCode"], dr["Quantity"]);
                }
                // Runs on both paths, so the quantity is no longer offered by
                // Return_GetReturnData.
                Tool.ExecuteSql("UPDATE KS2_RetailOrderGoods SET ReturnQuantity = ReturnQuantity + @p1 WHERE AutoID = @p0", dr["EOrderGoodsID"], dr["Quantity"]);
            }
            // Empty when the goods went straight back to stock.
            return renoticeID;
        }

        private string SortingWaiting(string orderType, bool isOwnStore)
        {
            DataTable dt = Tool.Query("SELECT RetailOrderID FROM KS2_RetailOrder WHERE Status = 0 AND OrderType = @p0", orderType);
            // Count runs Sorting for each order and counts the successes. With 5 waiting orders
            // and 3 sorted, the text reports 3 and 2. Passing null disables split proposals.
            int sorted = dt.AsEnumerable().Count(dr => Sorting(ConvertService.ConvertToString(dr["RetailOrderID"]), isOwnStore, null, out _));
            return string.Format("配货成功{0}个，未配货{1}个", sorted, dt.Rows.Count - sorted);
        }

        /// <summary>
        /// 一单配货；splitRetailOrders 为 null 时不拆单
        /// </summary>
        private bool Sorting(string retailOrderID, bool isOwnStore, List<List<KS2_RetailOrderInfo>> splitRetailOrders, out string subMsg)
        {
            // The Status 0 filter makes an order fail here when it is already sorted, closed or
            // unknown. An order with no lines fails the same way.
            DataTable dtOrder = Tool.Query("SELECT KSCustomer_ID, EOrderID, StoreID FROM KS2_RetailOrder WHERE RetailOrderID = @p0 AND Status = 0", retailOrderID);
            DataTable dtGoods = Tool.Query("SELECT EOrderGoodsID, BarCode, Quantity FROM KS2_RetailOrderGoods WHERE RetailOrderID = @p0", retailOrderID);
            if (dtOrder.Rows.Count == 0 || dtGoods.Rows.Count == 0)
            {
                subMsg = "不是待配货的订单";
                return false;
            }
            // A single blank barcode blocks the whole order.
            if (dtGoods.Select("BarCode = ''").Length > 0)
            {
                subMsg = "存在没有条码的商品";
                return false;
            }
            var stock = new Dictionary<(string, string), int>();
            // A null @p0 matches every warehouse. For own pickup, stock is limited to the
            // warehouse numbered like the order's StoreID. Only positive quantities are loaded.
            foreach (DataRow dr in Tool.Query("SELECT Warehouse_No, BarCode, Quantity FROM KS2_Stock WHERE Quantity > 0 AND (@p0 IS NULL OR Warehouse_No = @p0) ORDER BY Warehouse_No",
                isOwnStore ? dtOrder.Rows[0]["StoreID"] : null).Rows)
            {
                stock[(ConvertService.ConvertToString(dr["Warehouse_No"]), ConvertService.ConvertToString(dr["BarCode"]))] = ConvertService.ConvertToInt(dr["Quantity"]);
            }
            // Candidates are warehouses with at least one positive stock row.
            var warehouses = stock.Keys.Select(k => k.Item1).Distinct().ToList();
            var lines = dtGoods.AsEnumerable().Select(dr => new KS2_RetailOrderGoodsInfo { EOrderGoodsID = ConvertService.ConvertToString(dr["EOrderGoodsID"]), BarCode = ConvertService.ConvertToString(dr["BarCode"]), Quantity = ConvertService.ConvertToInt(dr["Quantity"]) }).ToList();
            // A warehouse and barcode pair without a row counts as 0.
            int Available(string warehouse, string barCode) => stock.TryGetValue((warehouse, barCode), out int quantity) ? quantity : 0;

            // Lines are grouped by barcode so repeated barcodes need their total: lines A×2 and
            // A×1 need 3 of A in one warehouse. The first candidate that covers every group wins.
            string warehouse_No = warehouses.FirstOrDefault(w => lines.GroupBy(l => l.BarCode).All(g => Available(w, g.Key) >= g.Sum(l => l.Quantity)));
            if (warehouse_No != null)
            {
                foreach (var line in lines)
                {
                    // Stock is reduced in the database line by line, by the amounts just checked
                    // against the loaded snapshot.
                    Tool.ExecuteSql("UPDATE KS2_Stock SET Quantity = Quantity - @p2 WHERE Warehouse_No = @p0 AND BarCode = @p1", warehouse_No, line.BarCode, line.Quantity);
                }
                // SortTime is what GetAutoRefuseOrder measures against.
                Tool.ExecuteSql("UPDATE KS2_RetailOrder SET Status = 1, Warehouse_No = @p1, SortTime = @p2 WHERE RetailOrderID = @p0", retailOrderID, warehouse_No, DateTime.Now);
                subMsg = "配货成功，仓库" + warehouse_No;
                return true;
            }
            if (splitRetailOrders != null)
            {
                var parts = new Dictionary<string, List<KS2_RetailOrderGoodsInfo>>();
                foreach (var line in lines)
                {
                    // Works greedily, line by line: each line takes the first warehouse that holds
                    // enough for it alone. The in-memory stock is then reduced, so later lines
                    // with the same barcode see what is left. Example: W1 has A=2 and W2 has B=1,
                    // so lines A×2 and B×1 give parts W1:[A] and W2:[B].
                    string w = warehouses.FirstOrDefault(x => Available(x, line.BarCode) >= line.Quantity);
                    if (w == null)
                    {
                        // One line that no warehouse covers ends the attempt, and the count check
                        // below then fails.
                        break;
                    }
                    stock[(w, line.BarCode)] -= line.Quantity;
                    parts.TryAdd(w, new List<KS2_RetailOrderGoodsInfo>());
                    parts[w].Add(line);
                }
                // The proposal is only recorded, and the in-memory stock changes are discarded.
                // The order stays at Status 0 and false is returned.
                if (parts.Values.Sum(p => p.Count) == lines.Count)
                {
                    string ksCustomer_ID = ConvertService.ConvertToString(dtOrder.Rows[0]["KSCustomer_ID"]), eOrderID = ConvertService.ConvertToString(dtOrder.Rows[0]["EOrderID"]);
                    // In each part, both RetailOrderID and SplitRetailOrderID hold the ID of the
                    // order being split.
                    splitRetailOrders.Add(parts.Values.Select(p => new KS2_RetailOrderInfo { KSCustomer_ID = ksCustomer_ID, EOrderID = eOrderID, RetailOrderID = retailOrderID, SplitRetailOrderID = retailOrderID, KS2_RetailOrderGoods = p }).ToList());
                    subMsg = "库存分布在多个仓库，需拆单";
                    return false;
                }
            }
            // Reached when no split was requested, or when some line fits no warehouse.
            subMsg = "库存不足";
            return false;
        }

        private DataTable GetRelateRetailOrderData(DataTable dtOnlineRefund, string join)
        {
            // Refund IDs are bound as @p0 onward for the IN list. The join text supplies how
            // refunds reach retail lines and must alias those tables r and g.
            var refundIds = dtOnlineRefund.AsEnumerable().Select(dr => dr["RefundId"]).ToArray();
            // Only shipped orders, Status 2, are returned. Rows are ordered by refund, then line,
            // so the rows of one refund sit together.
            return Tool.Query("SELECT g.RetailOrderID, g.AutoID, r.EOrderID, g.EOrderGoodsID, g.BarCode AS Barcode, g.Goods_No, g.ColorID, g.Long, g.Size, g.DiscountPrice, g.Quantity, " +
                "r.StoreID, r.OriginalStoreID, f.RefundId, f.ExpressNo, c.ReturnWarehouse, c.Customer_ID FROM KS2_OnlineRefund f JOIN KS2_Customer c ON c.KSCustomer_ID = f.KSCustomer_ID " +
                join + " WHERE r.Status = 2 AND f.RefundId IN (" + Tool.Parameters(0, refundIds.Length) + ") ORDER BY f.RefundId, g.AutoID", refundIds);
        }
    }
}
