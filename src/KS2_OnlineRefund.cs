/*
 * Turns online refund rows into return notices against the retail orders they were sold on, and
 * passes a few refund and brand-sale calls through to platform API classes. AutoReturn loads and
 * locks the due refund rows, hands them to CreateReturn, logs every result row and releases the
 * lock in its finally block when a lock ID was set. CreateReturn drops rows without a return
 * warehouse, scales Num through FillGoodsInfoByRelate, then uses PlatformID and shop options to
 * pick GetReturnDataTaobao, GetReturnDataWeiMeng or GetReturnDataJingdong. Those methods lower Num
 * and returnable quantities in shared tables as they allocate, so processing order affects the
 * outcome, and BuildRenotice turns each allocated table into one notice and collects per-line
 * results.
 */
using Kingshop.Api;
using Kingshop.Entity;
using Kingshop.IApi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using CommonExtend;

namespace Kingshop.Bll
{
    /// <summary>
    /// One instance keeps the goods relation cache in _dtOnlineGoodsRelate, so rows loaded by
    /// earlier calls on the same instance are reused without reading the database again.
    /// </summary>
    public class KS2_OnlineRefund
    {
        private readonly Kingshop.Dal.KS2_RetailOrderProcess _dalKS2_RetailOrderProcess = new Dal.KS2_RetailOrderProcess();
        private readonly Kingshop.Dal.KS2_OnlineRefund _dalKS2_OnlineRefund = new Dal.KS2_OnlineRefund();
        private readonly Kingshop.Dal.KS2_Options _dalKS2_Options = new Dal.KS2_Options();
        private readonly Kingshop.Dal.KS2_OnlineGoods _dalKS2_OnlineGoods = new Dal.KS2_OnlineGoods();
        /// <summary>
        /// Starts null and is created from the first non-empty relation fetch, with that fetch's
        /// columns; this class only ever adds rows to it.
        /// </summary>
        private DataTable _dtOnlineGoodsRelate;

        /// <summary>
        /// 下载天猫退货单
        /// </summary>
        public Entity.ApiResult Download(KSCustomerEx ksCustomerEx)
        {
            // The IRefund implementation comes from ApiFactory for this shop, and its ApiResult is
            // returned as is; DownloadRefundStatus follows the same pattern with IRefundStatus.
            IRefund refund = ApiFactory.NewRefund(ksCustomerEx);
            return refund.Download();
        }
        /// <summary>
        /// 下载天猫退货单(维权列表)
        /// </summary>
        public Entity.ApiResult DownloadRefundStatus(KSCustomerEx ksCustomerEx)
        {
            IRefundStatus refundStatus = ApiFactory.NewRefundStatus(ksCustomerEx);
            return refundStatus.DownloadRefundStatus();
        }

        /// <summary>
        /// Runs one automatic return pass and does not throw: exceptions are logged under the same
        /// category, and the results are only logged, not returned.
        /// </summary>
        public void AutoReturn()
        {
            // Declared outside the try so the finally block can read it; it stays empty until
            // LockOrderProcessStatus sets it, and an empty value means there is nothing to unlock.
            string lockOrderID = string.Empty;
            try
            {
                DataTable dtOnlineRefund = _dalKS2_OnlineRefund.GetAutoReturnOnlineRefund();
                // With no candidate rows the method returns before locking; the finally block
                // still runs but finds lockOrderID empty.
                if (dtOnlineRefund.Rows.Count == 0)
                {
                    Log.SaveLog("自动退货", "未找到任何需要自动退货的服务单。");
                    return;
                }
                Log.SaveLog("自动退货", string.Format("开始自动退货，共{0}个。", dtOnlineRefund.Rows.Count));

                // The DAL returns only the rows it managed to lock and reports the lock through
                // lockOrderID; the next log line gives the count left after that filtering.
                dtOnlineRefund = _dalKS2_OnlineRefund.LockOrderProcessStatus(dtOnlineRefund, ref lockOrderID);
                Log.SaveLog("自动退货", string.Format("去除并发的单，剩余{0}个。", dtOnlineRefund.Rows.Count));

                // CreateReturn edits dtOnlineRefund in place (rows removed, Num lowered) and
                // returns one row per order line that went into a notice attempt.
                DataTable dtRefundResult = CreateReturn(dtOnlineRefund);

                // Rows are split by the Scuccess flag, which BuildRenotice sets to 1 when it
                // builds a line and to 0 if creating that line's notice throws.
                DataRow[] drsSuccess = dtRefundResult.Select("Scuccess = 1");
                DataRow[] drsError = dtRefundResult.Select("Scuccess = 0");
                StringBuilder sbLogMsg = new StringBuilder();

                sbLogMsg.AppendLine(string.Format("成功生成{0}个退货通知单。", drsSuccess.Length));
                foreach (DataRow dr in drsSuccess)
                {
                    // A successful row can have an empty RenoticeID when ReturnRetailOrder
                    // returned an empty ID; such rows get the message for a return to the shop
                    // without a notice.
                    if (!string.IsNullOrEmpty(dr["RenoticeID"].ToString().TrimEnd()))
                    {
                        sbLogMsg.AppendLine(string.Format("零售订单{0}生成成功,退货通知单{1}", dr["RetailOrderID"].ToString().TrimEnd(), dr["RenoticeID"].ToString().TrimEnd()));
                    }
                    else
                    {
                        sbLogMsg.AppendLine(string.Format("零售订单{0}生成成功,退到店铺无退货通知单", dr["RetailOrderID"].ToString().TrimEnd()));
                    }
                }
                foreach (DataRow dr in drsError)
                {
                    // Failed lines are logged as RefundId, RetailOrderID, AutoID (which holds the
                    // order line's EOrderGoodsID) and the exception message stored by
                    // BuildRenotice.
                    sbLogMsg.AppendLine(string.Format("{0},{1},{2},{3}", dr["RefundId"].ToString().TrimEnd(), dr["RetailOrderID"].ToString().TrimEnd(), dr["AutoID"].ToString().TrimEnd(), dr["ErrMsg"].ToString().TrimEnd()));
                }

                Log.SaveLog("自动退货", sbLogMsg.ToString());
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers see a normal return.
                Log.SaveLog("自动退货", ex);
            }
            finally
            {
                if (!String.IsNullOrEmpty(lockOrderID))
                {
                    // Runs after success, early return and exception alike, so locked rows are
                    // released even when CreateReturn throws.
                    _dalKS2_OnlineRefund.UnLockOrderProcessStatus(lockOrderID);
                }
            }
        }

        /// <summary>
        /// 根据服务单生成退货单（系统自动生成退货单调用此方法）
        /// </summary>
        /// <param name="dtOnlineRefund">服务单数据</param>
        public DataTable CreateReturn(DataTable dtOnlineRefund)
        {
            //定义结果集
            DataTable dtResult = new DataTable();
            // dtResult is a scratch table that BuildRenotice clears and refills for each notice;
            // its schema is also the schema of the returned table.
            dtResult.Columns.Add("RefundId", typeof(string));
            dtResult.Columns.Add("RenoticeID", typeof(string));
            dtResult.Columns.Add("RetailOrderID", typeof(string));
            dtResult.Columns.Add("AutoID", typeof(string));
            dtResult.Columns.Add("Scuccess", typeof(bool));
            dtResult.Columns.Add("Num", typeof(int));
            dtResult.Columns.Add("ErrMsg", typeof(string));

            // Clone copies columns only; dtRefundResult collects every notice's rows through Merge
            // and is what this method returns.
            DataTable dtRefundResult = dtResult.Clone();

            //检查服务单所属店铺的缺省收退货仓库
            for (int i = dtOnlineRefund.Rows.Count - 1; i >= 0; i--)
            {
                // The loop walks from the last row down so RemoveAt never shifts a row still to be
                // checked; removed rows are gone from the caller's table too and show up only in
                // the log.
                string strRefundId = ConvertService.ConvertToString(dtOnlineRefund.Rows[i]["RefundId"]);
                string returnWarehouse = ConvertService.ConvertToString(dtOnlineRefund.Rows[i]["ReturnWarehouse"]);

                if (string.IsNullOrEmpty(returnWarehouse))
                {
                    Log.SaveLog("生成退货", string.Format("【{0}】请先设置店铺【{1}】的缺省收退货仓库。", strRefundId, dtOnlineRefund.Rows[i]["KSCustomer_ID"]));
                    dtOnlineRefund.Rows.RemoveAt(i);
                    continue;
                }
            }

            // Must run before grouping: the allocation methods read Num, and this call may
            // multiply it by relation quantities, for example Num 2 with Quantity 3 becomes 6.
            FillGoodsInfoByRelate(dtOnlineRefund);

            //根据平台分组生成退货单
            var groupPlatform = from dg in dtOnlineRefund.AsEnumerable() group dg by ConvertService.ConvertToInt(dg["PlatformID"]);
            // Each platform is handled in its own try, so an exception ends only that platform's
            // remaining work; notices already created and merged for it stay in the result.
            foreach (var gp in groupPlatform)
            {
                DataSet dsReturnDataTables = null;
                try
                {
                    // CopyToDataTable creates new rows, so removals from this copy and from its
                    // per-shop copies leave dtOnlineRefund untouched; the allocation methods look
                    // refunds up in dtOnlineRefund itself and lower Num there.
                    DataTable dtPlatformGroupData = gp.CopyToDataTable();

                    //按客户ID分组（个性化各个客户的相关选项）
                    var groupKsCustomer = from dg in dtPlatformGroupData.AsEnumerable() group dg by ConvertService.ConvertToString(dg["KSCustomer_ID"]);

                    //订单类型
                    //1  淘宝平台    2  京东商城
                    //4 拍拍商城     6  guwa uwa
                    //8  亿贝平台    18 微盟平台
                    //17 有赞商城    19 京东VOP
                    //20 有赞连锁    35 微盟2
                    //37 云卖        40 微盟多门店
                    //22 码上微铺    38 京东2
                    //39 京东VOP二代 36 蘑菇街
                    //4250 唯品会三代API支持
                    //42 快手
                    //43 国检
                    switch (gp.Key)
                    {
                        // Per shop, OpenAGFunc on with the store auto return warehouse option off
                        // selects notices per store; every other combination uses the plain
                        // EOrderGoodsID path.
                        case 18:
                            foreach (var gc in groupKsCustomer)
                            {
                                DataTable dtGroupData = gc.CopyToDataTable();

                                // Options are read per shop because one platform group can hold
                                // refunds from several shops.
                                bool blnOpenAgFunc = ConvertService.ConvertToBool(_dalKS2_Options.GetOptions(gc.Key, EOptionsKey.OpenAGFunc));
                                bool blnOpenMultStoreRefund = ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_WeiMengMultStoreAutoReturnWare"));

                                if (blnOpenAgFunc && !blnOpenMultStoreRefund)
                                {
                                    //开启了品牌特卖，并且未开启门店自动退货仓，按门店分组生成退货单
                                    var drsNoStore = dtGroupData.Select("KSCustomer_ID='" + gc.Key + "' AND (StoreID IS NULL OR StoreID = '')");
                                    foreach (var drNoStore in drsNoStore)
                                    {
                                        Log.SaveLog("生成退货", string.Format("【{0}】开启了多门店对接方式，但是没有门店ID,跳过。", ConvertService.ConvertToString(drNoStore["RefundId"])));
                                        // Rows without a StoreID leave only the per-shop copy
                                        // before order lines are fetched; in dtOnlineRefund they
                                        // keep their Num, so the check at the end of this method
                                        // can report them as well.
                                        dtGroupData.Rows.Remove(drNoStore);
                                    }

                                    // Returns the retail order lines linked to these refunds; the
                                    // StoreID, RetailOrderID, ExpressNo, AutoID and EOrderGoodsID
                                    // columns read below come from this result.
                                    DataTable dtOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByEOrderGoodsID(dtGroupData);

                                    var gdStoreGroup = from dg in dtOrderGoods.AsEnumerable() group dg by ConvertService.ConvertToString(dg["StoreID"]);
                                    foreach (var gdStore in gdStoreGroup)
                                    {
                                        // When no store row exists GetStoreInfo returns defaults,
                                        // so IsHeadStore is false and the store falls through to
                                        // the StockID check below.
                                        StoreInfo storeInfo = GetStoreInfo(gc.Key, gdStore.Key);
                                        // Head stores use the Taobao allocation and take warehouse
                                        // and customer from the first order line of each retail
                                        // order through the short BuildRenotice overload.
                                        if (storeInfo.IsHeadStore)
                                        {
                                            //如果是店铺的话 按照零售单分组找退货通知单
                                            var groupRetailOrderHeadStore = from gr in gdStore group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
                                            foreach (var groupRetailOrder in groupRetailOrderHeadStore)
                                            {
                                                dsReturnDataTables = GetReturnDataTaobao(groupRetailOrder.ToArray(), dtOnlineRefund);
                                                if (dsReturnDataTables == null)
                                                {
                                                    continue;
                                                }
                                                BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, groupRetailOrder);
                                            }
                                            // Keeps a head store out of the store path below.
                                            continue;
                                        }

                                        #region 微盟门店自动退货仓
                                        // GetStoreInfo yields a null StockID when no store row
                                        // exists; only this store is skipped.
                                        if (string.IsNullOrEmpty(storeInfo.StockID))
                                        {
                                            Log.SaveLog("生成退货", string.Format("【{0}】没有绑定门店,跳过。", ConvertService.ConvertToString(gdStore.First()["RefundId"])));
                                            continue;
                                        }

                                        // Within a store, each retail order is allocated and
                                        // turned into notices on its own.
                                        var groupStoreRetailOrder = from gr in gdStore.AsEnumerable() group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
                                        foreach (var storeRetailOrderGroup in groupStoreRetailOrder)
                                        {
                                            // Store refunds use GetReturnDataWeiMeng, which takes
                                            // goods details and price from the refund row rather
                                            // than the order line.
                                            dsReturnDataTables = GetReturnDataWeiMeng(storeRetailOrderGroup.ToArray(), dtOnlineRefund);
                                            if (dsReturnDataTables == null)
                                            {
                                                continue;
                                            }
                                            // No warehouse is passed, and the store's StockID goes
                                            // into the CUSTOMER_ID entry of the notice.
                                            BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, storeRetailOrderGroup, string.Empty, storeInfo.StockID);
                                        }

                                        #endregion
                                    }
                                }
                                else
                                {
                                    #region 之前的逻辑处理
                                    // dsReturnDataTables is passed in but assigned inside before
                                    // it is read; this path groups the shop's refunds only by
                                    // retail order.
                                    ReturnRetailOrderByEOrderGoodsID(dtOnlineRefund, dtResult, dtRefundResult, dsReturnDataTables, dtGroupData);
                                    #endregion
                                }
                            }
                            break;
                        case 20:
                        case 37:
                            foreach (var gc in groupKsCustomer)
                            {
                                DataTable dtGroupData = gc.CopyToDataTable();
                                // Each flag tests gp.Key first, so its option lookup runs only for
                                // its own platform; for platform 20, blnOpenYikeMultStore and
                                // blnOrderTakeStoreSaleChannel are always false.
                                bool blnOpenYouZanChain = gp.Key == 20 && ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_OpenYouZanChain"));
                                // For 20 this reads the chain auto return warehouse option and for
                                // 37 the Yike one; either being on keeps the shop out of the store
                                // path below.
                                bool blnOpenYouZanMultStore = (gp.Key == 20 && ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_YouZanChainAutoReturnWare"))) ||
                                    (gp.Key == 37 && ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_YikeMultipleStoresAutoReturnWare")));
                                bool blnOpenYikeMultStore = gp.Key == 37 && ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_OpenYikeMultipleStores"));
                                bool blnOrderTakeStoreSaleChannel = gp.Key == 37 && ConvertService.ConvertToBool(_dalKS2_Options.GetOptionsData(gc.Key, "KS2_MultStoreBusiOrderTakeStoreSaleChannel"));

                                // Store path: chain or Yike multi-store mode on while the auto
                                // return warehouse option is off.
                                if ((blnOpenYouZanChain || blnOpenYikeMultStore) && !blnOpenYouZanMultStore)
                                {
                                    string storeIDFieldName = "StoreID";
                                    // With the sale channel option on, stores are taken from
                                    // OriginalStoreID instead of StoreID.
                                    if (blnOrderTakeStoreSaleChannel)
                                    {
                                        storeIDFieldName = "OriginalStoreID";
                                    }

                                    DataTable dtOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByEOrderGoodsID(dtGroupData);
                                    var drsNoStore = dtOrderGoods.Select("(" + storeIDFieldName + " IS NULL OR " + storeIDFieldName + " = '')");
                                    foreach (var drNoStore in drsNoStore)
                                    {
                                        Log.SaveLog("生成退货", string.Format("【{0}】开启了连锁业务，但是没有门店ID,跳过。", ConvertService.ConvertToString(drNoStore["RefundId"])));
                                        // Unlike platform 18, rows without a store are dropped
                                        // from the fetched order lines, not from the refund copy;
                                        // their refunds keep their Num in dtOnlineRefund.
                                        dtOrderGoods.Rows.Remove(drNoStore);
                                    }

                                    var storeGroup = from dg in dtOrderGoods.AsEnumerable() group dg by ConvertService.ConvertToString(dg[storeIDFieldName]);
                                    foreach (var store in storeGroup)
                                    {
                                        // EscapeSql doubles quotes in the shop and store keys so
                                        // they stay inside the SQL string literals.
                                        DataTable dtRetailChainShop = Dal.Tool.GetTableALLData("SELECT Customer_ID FROM KS2_RetailChainShop WHERE KSCustomer_ID = '" + EscapeSql(gc.Key) + "' AND ShopNo = '" + EscapeSql(store.Key) + "'");
                                        string customerID = dtRetailChainShop.Rows.Count > 0 ? ConvertService.ConvertToString(dtRetailChainShop.Rows[0]["Customer_ID"]) : string.Empty;
                                        if (string.IsNullOrWhiteSpace(customerID))
                                        {
                                            // Because the check below skips stores with no chain
                                            // shop row, this fallback takes effect only when a row
                                            // exists but its Customer_ID is blank; it then uses
                                            // the first refund's Customer_ID.
                                            customerID = ConvertService.ConvertToString(dtGroupData.Rows[0]["Customer_ID"]);
                                        }
                                        // A store with no chain shop row is still skipped even if
                                        // the fallback produced a customer; later stores go on.
                                        if (dtRetailChainShop.Rows.Count <= 0 || string.IsNullOrWhiteSpace(customerID))
                                        {
                                            Log.SaveLog("生成退货", string.Format("【{0}】没有查询到对应销售门店,跳过。", ConvertService.ConvertToString(store.First()["RefundId"])));
                                            continue;
                                        }
                                        var storeRetailOrderGroup = from gr in store.AsEnumerable() group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
                                        foreach (var storeRetailOrder in storeRetailOrderGroup)
                                        {
                                            // Store notices use the GetReturnDataWeiMeng
                                            // allocation, as for platform 18 stores.
                                            dsReturnDataTables = GetReturnDataWeiMeng(storeRetailOrder.ToArray(), dtOnlineRefund);
                                            if (dsReturnDataTables == null)
                                            {
                                                continue;
                                            }
                                            // No warehouse is passed; the chain shop's customer
                                            // goes into the CUSTOMER_ID entry.
                                            BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, storeRetailOrder, string.Empty, customerID);
                                        }
                                    }
                                }
                                else if (!blnOrderTakeStoreSaleChannel)
                                {
                                    #region 之前的逻辑处理
                                    ReturnRetailOrderByEOrderGoodsID(dtOnlineRefund, dtResult, dtRefundResult, dsReturnDataTables, dtGroupData);
                                    #endregion
                                }
                                else
                                {
                                    // Only platform 37 reaches this branch, since
                                    // blnOrderTakeStoreSaleChannel requires it, with the store
                                    // path off because Yike multi-store is off or its auto return
                                    // warehouse option is on. Stores come from OriginalStoreID and
                                    // lines use the Taobao allocation.
                                    string storeIDFieldName = "OriginalStoreID";

                                    DataTable dtOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByEOrderGoodsID(dtGroupData);
                                    var drsNoStore = dtOrderGoods.Select("(" + storeIDFieldName + " IS NULL OR " + storeIDFieldName + " = '')");
                                    foreach (var drNoStore in drsNoStore)
                                    {
                                        Log.SaveLog("生成退货", string.Format("【{0}】开启了连锁业务，但是没有门店ID,跳过。", ConvertService.ConvertToString(drNoStore["RefundId"])));
                                        dtOrderGoods.Rows.Remove(drNoStore);
                                    }

                                    var storeGroup = from dg in dtOrderGoods.AsEnumerable() group dg by ConvertService.ConvertToString(dg[storeIDFieldName]);
                                    foreach (var store in storeGroup)
                                    {
                                        DataTable dtRetailChainShop = Dal.Tool.GetTableALLData("SELECT Customer_ID FROM KS2_RetailChainShop WHERE KSCustomer_ID = '" + EscapeSql(gc.Key) + "' AND ShopNo = '" + EscapeSql(store.Key) + "'");
                                        string customerID = dtRetailChainShop.Rows.Count > 0 ? ConvertService.ConvertToString(dtRetailChainShop.Rows[0]["Customer_ID"]) : string.Empty;
                                        if (string.IsNullOrWhiteSpace(customerID))
                                        {
                                            customerID = ConvertService.ConvertToString(dtGroupData.Rows[0]["Customer_ID"]);
                                        }
                                        if (dtRetailChainShop.Rows.Count <= 0 || string.IsNullOrWhiteSpace(customerID))
                                        {
                                            Log.SaveLog("生成退货", string.Format("【{0}】没有查询到对应销售门店,跳过。", ConvertService.ConvertToString(store.First()["RefundId"])));
                                            continue;
                                        }
                                        var storeRetailOrderGroup = from gr in store.AsEnumerable() group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
                                        foreach (var storeRetailOrder in storeRetailOrderGroup)
                                        {
                                            dsReturnDataTables = GetReturnDataTaobao(storeRetailOrder.ToArray(), dtOnlineRefund);
                                            if (dsReturnDataTables == null)
                                            {
                                                continue;
                                            }
                                            // Unlike the store path above, the refund's
                                            // ReturnWarehouse is passed along with the chain
                                            // shop's customer.
                                            BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, storeRetailOrder, ConvertService.ConvertToString(storeRetailOrder.First()["ReturnWarehouse"]), customerID);
                                        }
                                    }
                                }
                            }
                            break;
                        // These platforms go straight to the EOrderGoodsID path with the whole
                        // platform group; a PlatformID with no case here, such as 4 or 6, builds
                        // no notice and its rows keep their Num.
                        case 1:
                        case 23:
                        case 29:
                        case 35:
                        case 36:
                        case 40:
                        case 42:
                        case 44:
                            ReturnRetailOrderByEOrderGoodsID(dtOnlineRefund, dtResult, dtRefundResult, dsReturnDataTables, dtPlatformGroupData);
                            break;
                        case 2:
                        case 38:
                        case 39:
                        case 43:
                            // These platforms match retail order lines by barcode instead of by
                            // order goods ID, and each matched line returns what the refund
                            // still has, up to what the line can still return.
                            DataTable dtBarcodeOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByBarcode(dtPlatformGroupData);
                            //根据零售单分组生成退货单
                            var groupRetailOrderJingdong = from gr in dtBarcodeOrderGoods.AsEnumerable() group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
                            // Each retail order is allocated separately, and refunds used up by
                            // one retail order are removed from dtOnlineRefund before the next one
                            // is tried.
                            foreach (var grOrder in groupRetailOrderJingdong)
                            {
                                dsReturnDataTables = GetReturnDataJingdong(grOrder.ToArray(), dtOnlineRefund);
                                if (dsReturnDataTables == null)
                                {
                                    continue;
                                }
                                BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, grOrder);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The log entry does not name the platform; the exception object is passed to
                    // the log.
                    Log.SaveLog("GetReturnData", ex);
                }
            }

            // The GetReturnData methods lower "Num" as they consume it and the Jingdong path
            // removes used-up rows, so a row whose Num still equals its OriginalNum was never
            // matched to any order line.
            foreach (DataRow dr in dtOnlineRefund.Rows)
            {
                int iNum = ConvertService.ConvertToInt(dr["Num"]);
                int iOriginalNum = ConvertService.ConvertToInt(dr["OriginalNum"]);
                // Rows whose OriginalNum is zero or less are never reported here.
                if (iOriginalNum > 0 && iNum == iOriginalNum)
                {
                    string strRefundId = ConvertService.ConvertToString(dr["RefundId"]);
                    Log.SaveLog("生成退货", string.Format("【{0}】未寻源到相应的订单。", strRefundId));
                }
            }

            // Only lines that reached a notice attempt are in the result; rows dropped for a
            // missing warehouse, store or chain shop appear only in the log.
            return dtRefundResult;
        }

        private static string EscapeSql(string value)
        {
            // Doubling each single quote keeps the value inside a SQL string literal, for example
            // a'b becomes a''b; null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        private void FillGoodsInfoByRelate(DataTable dtOnlineRefund)
        {
            // Multiplies each refund's Num by the quantities of its goods relation rows so later
            // allocation uses the scaled count; without the KS2_Suite table nothing changes.
            if (!Kingshop.Dal.Tool.ExistsTable("KS2_Suite"))
            {
                return;
            }
            if (dtOnlineRefund.Rows.Count == 0)
            {
                return;
            }
            foreach (DataRow dr in dtOnlineRefund.Rows)
            {
                DataRow[] rows = null;
                // Platform 36 with a SkuId is switched to 0, so it is matched by SkuId with the
                // generic WebBarcodeNum filter and the DAL fetch receives 0 as platform.
                int platFormId = ConvertService.ConvertToInt(dr["PlatformID"]);
                //36 蘑菇街
                if (platFormId == 36 && !string.IsNullOrWhiteSpace(ConvertService.ConvertToString(dr["SkuId"])))
                {
                    platFormId = 0;
                }
                // After that switch, a row still on 36 has no SkuId and uses Barcode; every other
                // row uses SkuId. The value is trimmed.
                string sScanBarcode = ((platFormId == 36 && string.IsNullOrWhiteSpace(ConvertService.ConvertToString(dr["SkuId"]))) ? ConvertService.ConvertToString(dr["Barcode"]) : ConvertService.ConvertToString(dr["SkuId"])).Trim();
                // Numiid is passed to the DAL fetch and used in the cache filter only for
                // platforms 20 and 44.
                string strGoodsNo = ConvertService.ConvertToString(dr["Numiid"]);

                //1 淘宝平台
                if (platFormId == 1)
                {
                    if (sScanBarcode.Contains("|"))
                    {
                        // For platform 1 only the part before the first '|' is kept, for example
                        // A1|B2 becomes A1.
                        sScanBarcode = sScanBarcode.Split('|')[0];
                    }
                }

                // The relation rows are cached in _dtOnlineGoodsRelate across refunds and calls,
                // so each barcode is fetched from the database only when the cache has no match
                // for the refund's shop.
                string strShopFilter = string.Format("KSCustomer_ID='{0}' AND ", ConvertService.ConvertToString(dr["KSCustomer_ID"]));
                // The cache is searched first; the shop filter stops relation rows of one shop
                // from matching another shop's refund.
                if (_dtOnlineGoodsRelate != null)
                {
                    // Platform 36 matches RelateBarcode, 20 and 44 match both WebBarcodeNum and
                    // WebGoodsNum, and all others match WebBarcodeNum alone.
                    if (platFormId == 36) rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("RelateBarcode='{0}'", sScanBarcode));
                    else if (new int[] { 20, 44 }.Contains(platFormId)) rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("WebBarcodeNum='{0}' AND WebGoodsNum='{1}'", sScanBarcode, strGoodsNo));
                    else rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("WebBarcodeNum='{0}'", sScanBarcode));
                }
                if (rows == null || rows.Length == 0)
                {
                    // On a cache miss the DAL is queried with this shop, barcode, goods number and
                    // platform.
                    DataTable dtTemp = _dalKS2_OnlineGoods.GetAllBarcodeByWebBarcodeNum(ConvertService.ConvertToString(dr["KSCustomer_ID"]), sScanBarcode, strGoodsNo, platFormId);
                    if (dtTemp != null && dtTemp.Rows.Count > 0)
                    {
                        if (_dtOnlineGoodsRelate == null)
                        {
                            // The first fetch gives the cache its schema: Copy followed by Clear
                            // leaves an empty table with the fetched columns.
                            _dtOnlineGoodsRelate = dtTemp.Copy();
                            _dtOnlineGoodsRelate.Rows.Clear();
                        }
                        // The fetched rows join the cache, so later refunds of the same shop and
                        // barcode are served without another query.
                        _dtOnlineGoodsRelate.Merge(dtTemp);
                    }
                    if (_dtOnlineGoodsRelate != null)
                    {
                        // The search is repeated on the cache, so the same shop and platform
                        // filter decides the match rather than the raw fetch.
                        if (platFormId == 36) rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("RelateBarcode='{0}'", sScanBarcode));
                        else if (new int[] { 20, 44 }.Contains(platFormId)) rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("WebBarcodeNum='{0}' AND WebGoodsNum='{1}'", sScanBarcode, strGoodsNo));
                        else rows = _dtOnlineGoodsRelate.Select(strShopFilter + string.Format("WebBarcodeNum='{0}'", sScanBarcode));
                    }
                }

                if (rows != null && rows.Length > 0)
                {
                    // A single relation row with Quantity above zero multiplies Num, for example
                    // Num 2 and Quantity 3 give 6; a Quantity of zero or less leaves Num as it is.
                    if (rows.Length == 1)
                    {
                        int iQuantity = ConvertService.ConvertToInt(rows[0]["Quantity"]);
                        if (iQuantity > 0)
                        {
                            dr["Num"] = iQuantity * ConvertService.ConvertToInt(dr["Num"]);
                        }
                    }
                    else
                    {
                        // Several relation rows set Num to the sum of each Quantity times Num, for
                        // example quantities 1 and 2 with Num 2 give 6; Num is written only after
                        // the loop, so every term uses the original Num, and all-zero quantities
                        // give 0.
                        int iQuantity = 0;
                        for (int i = 0; i < rows.Length; i++)
                        {
                            iQuantity += ConvertService.ConvertToInt(rows[i]["Quantity"]) * ConvertService.ConvertToInt(dr["Num"]);
                        }
                        dr["Num"] = iQuantity;
                    }
                }
            }
        }

        /// <summary>
        /// 获取门店信息
        /// </summary>
        /// <param name="ksCustomer_ID">原始订单店铺</param>
        /// <param name="shopID">微盟门店in_shop_id</param>
        /// <returns></returns>
        private StoreInfo GetStoreInfo(string ksCustomer_ID, string shopID)
        {

            // StoreInfo is a struct, so without a row IsHeadStore stays false and StockType stays
            // 0.
            StoreInfo result = new StoreInfo();
            DataTable dt = _dalKS2_OnlineRefund.GetStoreInfo(ksCustomer_ID, shopID);
            // Only the first row is read if the query returns several.
            if (dt != null && dt.Rows.Count > 0)
            {
                result.IsHeadStore = ConvertService.ConvertToBool(dt.Rows[0]["IsHeadStore"]);
                result.StockID = ConvertService.ConvertToString(dt.Rows[0]["StockID"]);
                result.StockType = ConvertService.ConvertToInt(dt.Rows[0]["Type"]);
            }
            return result;
        }

        private void ReturnRetailOrderByEOrderGoodsID(DataTable dtOnlineRefund, DataTable dtResult, DataTable dtRefundResult, DataSet dsReturnDataTables, DataTable dtPlatformGroupData)
        {
            // Fetches the retail order lines linked to the given refunds, allocates each retail
            // order with GetReturnDataTaobao and builds notices with the warehouse and customer of
            // its first line.
            DataTable dtOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByEOrderGoodsID(dtPlatformGroupData);
            var groupRetailOrderTaobao = from gr in dtOrderGoods.AsEnumerable() group gr by ConvertService.ConvertToString(gr["RetailOrderID"]);
            foreach (var groupRetailOrder in groupRetailOrderTaobao)
            {
                dsReturnDataTables = GetReturnDataTaobao(groupRetailOrder.ToArray(), dtOnlineRefund);
                if (dsReturnDataTables == null)
                {
                    continue;
                }
                BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, groupRetailOrder);
            }
        }

        private void BuildRenotice(DataTable dtResult, DataTable dtRefundResult, DataSet dsReturnDataTables, IGrouping<string, DataRow> groupRetailOrder)
        {
            // Warehouse and customer come from the first row of the group; the callers in this
            // class group by RetailOrderID, so one retail order supplies both.
            BuildRenotice(dtResult, dtRefundResult, dsReturnDataTables, groupRetailOrder, ConvertService.ConvertToString(groupRetailOrder.First()["ReturnWarehouse"]), ConvertService.ConvertToString(groupRetailOrder.First()["Customer_ID"]));
        }

        private void BuildRenotice(DataTable dtResult, DataTable dtRefundResult, DataSet dsReturnDataTables, IGrouping<string, DataRow> groupRetailOrder, string warehouse_No, string customer_ID)
        {
            //退货物流存在特殊情况，线下店铺为全渠道服务单没有选择退货物流，所以默认写入
            DataTable dtLogistics = new DataTable("ReturnInfo");
            // Builds one notice per non-empty table in dsReturnDataTables, each with a one-row
            // ReturnInfo table of logistics values and a ReturnCompany table of ID/Data pairs for
            // WAREHOUSE_NO and CUSTOMER_ID.
            dtLogistics.Columns.Add("ReturnLogisticsName");
            dtLogistics.Columns.Add("ReturnExpressNo");
            dtLogistics.Columns.Add("ReturnPostFee");
            dtLogistics.Columns.Add("PostFeeBears");

            DataRow drLogistics = dtLogistics.NewRow();
            drLogistics["ReturnLogisticsName"] = "";
            drLogistics["ReturnExpressNo"] = "";
            drLogistics["ReturnPostFee"] = 0;
            drLogistics["PostFeeBears"] = "卖家承担";

            dtLogistics.Rows.Add(drLogistics);

            DataTable dtCompany = new DataTable("ReturnCompany");
            dtCompany.Columns.Add("ID");
            dtCompany.Columns.Add("Data");
            DataRow drCompany = dtCompany.NewRow();
            drCompany["ID"] = "WAREHOUSE_NO";
            // warehouse_No may be empty, as the store paths in CreateReturn pass string.Empty.
            drCompany["Data"] = warehouse_No;
            dtCompany.Rows.Add(drCompany);

            drCompany = dtCompany.NewRow();
            drCompany["ID"] = "CUSTOMER_ID";
            drCompany["Data"] = customer_ID;
            dtCompany.Rows.Add(drCompany);

            foreach (DataTable dt in dsReturnDataTables.Tables)
            {
                // An empty table is skipped; later tables in the same data set still become notices.
                if (dt.Rows.Count == 0)
                {
                    continue;
                }
                // dtResult is shared with CreateReturn and cleared per table, so it holds only the
                // current notice's lines until they are merged at the end of this iteration.
                dtResult.Clear();

                // The shared logistics row takes the first line's company and express number; each
                // table from the GetReturnData methods holds one express group or one
                // blank-express line.
                drLogistics["ReturnLogisticsName"] = dt.Rows[0]["CompanyName"];
                drLogistics["ReturnExpressNo"] = dt.Rows[0]["ExpressNo"];
                //退货中关联快递信息
                foreach (DataRow dtRow in dt.Rows)
                {
                    // One result row per return line: AutoID holds the line's EOrderGoodsID and
                    // Num its returned Quantity.
                    DataRow dr = dtResult.NewRow();
                    dr["RefundId"] = dtRow["RefundId"];
                    dr["RetailOrderID"] = ConvertService.ConvertToString(dtRow["RetailOrderID"]);
                    dr["AutoID"] = ConvertService.ConvertToString(dtRow["EOrderGoodsID"]);
                    dr["Num"] = ConvertService.ConvertToInt(dtRow["Quantity"]);
                    // Scuccess is set to 1 before the notice exists and switched to 0 in the catch
                    // if anything below throws.
                    dr["Scuccess"] = 1;
                    dtResult.Rows.Add(dr);
                }

                try
                {
                    DataSet dsRetailOrder = new DataSet();
                    // Copies are needed because a DataTable can belong to only one DataSet and dt
                    // already belongs to dsReturnDataTables; copying dtLogistics also fixes this
                    // notice's values before the row is overwritten for the next table.
                    dsRetailOrder.Tables.Add(dt.Copy());
                    dsRetailOrder.Tables.Add(dtLogistics.Copy());
                    dsRetailOrder.Tables.Add(dtCompany.Copy());
                    dsRetailOrder.Tables[0].TableName = "RetailOrderData";
                    // ReturnRetailOrder receives the three tables and returns one ID, which every
                    // line of this table shares.
                    string strRenoticeID = _dalKS2_RetailOrderProcess.ReturnRetailOrder(dsRetailOrder, "ToolSYSTEM");
                    foreach (DataRow dr in dtResult.Rows)
                    {
                        dr["RenoticeID"] = strRenoticeID;
                    }

                    #region 退货出库后续操作
                    object plObj = null;
                    MethodInfo plMethod = null;
                    // The follow-up plugin runs only when CreatePluginInstance finds it, and
                    // receives the first line's retail order ID and the notice ID.
                    if (Tool.CreatePluginInstance("KingshopService.Plugin.Bll.RefundOrder,KingshopService.Plugin.Bll", "BuildRenoticeAfter", ref plObj, ref plMethod))
                    {
                        plMethod.Invoke(plObj, new object[] { ConvertService.ConvertToString(dt.Rows[0]["RetailOrderID"]), strRenoticeID });
                    }
                    #endregion

                    if (dtResult.Rows.Count > 0)
                    {
                        // Lines are saved to the online refund log only after the notice and the
                        // plugin call have succeeded.
                        _dalKS2_OnlineRefund.SaveOnlineRefundLog(dtResult);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the try, including one from the plugin or the log save
                    // after the notice was created, marks every line of this table failed with its
                    // message; a RenoticeID already set stays on them.
                    foreach (DataRow dr in dtResult.Rows)
                    {
                        dr["Scuccess"] = 0;
                        dr["ErrMsg"] = ex.Message;
                    }
                }
                // Merge adds this notice's lines to the accumulated result before dtResult is
                // cleared for the next table.
                dtRefundResult.Merge(dtResult);
            }
        }

        /// <summary>
        /// Spreads a single refund row over the lines of one retail order linked to its
        /// EOrderGoodsID. A retail order is tried only when every linked line is still returnable;
        /// each try starts from the refund's full Num and adds its table, and the loop stops after
        /// the first try that covers Num. Nothing is written back to the refund or the returnable
        /// quantities. Returns null when no linked lines exist.
        /// </summary>
        private DataSet GetReturnDataTaobao(DataRow drOnlineRefund)
        {
            DataSet dsReturnTable = new DataSet();

            string eOrderGoodsID = ConvertService.ConvertToString(drOnlineRefund["EOrderGoodsID"]);

            //1.获取线上销售单对应的零售单数据
            DataTable dtOrderGoods = _dalKS2_RetailOrderProcess.GetRelateRetailOrderDataByEOrderGoodsID(eOrderGoodsID);

            if (dtOrderGoods == null || dtOrderGoods.Rows.Count == 0)
            {
                return null;
            }

            //2.轮询零售单（保证至少有一个完整零售单）
            DataTable dtRetailOrderID = dtOrderGoods.DefaultView.ToTable(true, new string[] { "RetailOrderID" });
            foreach (DataRow dr in dtRetailOrderID.Rows)
            {
                //3.判断是否至少有一个完整零售单
                bool blnSuccess = false;
                string curRetailOrderID = ConvertService.ConvertToString(dr["RetailOrderID"]);
                DataSet returnData = _dalKS2_RetailOrderProcess.Return_GetReturnData(curRetailOrderID, false);
                if (returnData.Tables[0].Rows.Count == 0)
                {
                    continue;
                }

                DataRow[] drsParent = dtOrderGoods.Select(string.Format("RetailOrderID = '{0}'", curRetailOrderID));
                bool blnFind = true;
                // Every linked line's AutoID must appear in the returnable data, otherwise this
                // retail order is skipped.
                foreach (DataRow drSub in drsParent)
                {
                    DataRow[] rows = returnData.Tables[0].Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drSub["AutoID"]).TrimEnd()));
                    if (rows.Length == 0)
                    {
                        blnFind = false;
                        break;
                    }
                }
                if (!blnFind)
                {
                    continue;
                }

                DataTable dtReturnTemp = GetReturnTemp();

                //4.轮询销售单明细
                int iNum = ConvertService.ConvertToInt(drOnlineRefund["Num"]);
                // A Num of zero or less ends the search before any table is added, which also
                // keeps the price division below from dividing by zero.
                if (iNum <= 0)
                {
                    break;
                }

                foreach (DataRow drsChildRow in drsParent)
                {
                    int iChildQuantity = ConvertService.ConvertToInt(drsChildRow["Quantity"]);
                    // Lines are filled in order: each takes its whole Quantity while more remains
                    // and the last takes what is left, for example Num 5 over lines of 2 and 4
                    // returns 2 then 3 and marks success.
                    int iReturnNum = iNum;
                    iNum -= iChildQuantity;
                    if (iNum > 0)
                    {
                        iReturnNum = iChildQuantity;
                    }

                    DataRow dr0 = dtReturnTemp.NewRow();
                    dr0["RetailOrderID"] = ConvertService.ConvertToString(drsChildRow["RetailOrderID"]);
                    dr0["EOrderGoodsID"] = ConvertService.ConvertToString(drsChildRow["AutoID"]);
                    dr0["Goods_No"] = ConvertService.ConvertToString(drOnlineRefund["Goods_No"]);
                    dr0["ColorID"] = ConvertService.ConvertToString(drOnlineRefund["ColorID"]);
                    dr0["Long"] = ConvertService.ConvertToString(drOnlineRefund["Long"]);
                    dr0["Size"] = ConvertService.ConvertToString(drOnlineRefund["Size"]);
                    dr0["Quantity"] = iReturnNum;
                    dr0["Explain"] = ConvertService.ConvertToString(drOnlineRefund["Reason"]);
                    dr0["isExchange"] = 0;
                    dr0["IsReturnInvoice"] = 0;
                    dr0["BarCode"] = ConvertService.ConvertToString(drOnlineRefund["Barcode"]);
                    // The refund fee is spread evenly over the refund's Num, for example fee 90
                    // with Num 3 gives 30 per piece.
                    dr0["DiscountPrice"] = (ConvertService.ConvertToDecimal(drOnlineRefund["RefundFee"]) / ConvertService.ConvertToInt(drOnlineRefund["Num"]));
                    dtReturnTemp.Rows.Add(dr0);

                    if (iNum <= 0)
                    {
                        blnSuccess = true;
                        break;
                    }
                }
                dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                if (blnSuccess)
                {
                    break;
                }
            }
            return dsReturnTable;
        }

        /// <summary>
        /// Allocates refunds over the lines of one retail order, grouped by express number. Refunds
        /// are found in dtOnlineRefund by the line's EOrderGoodsID and returnable quantities by its
        /// AutoID; each match returns the smaller of the refund's Num and the returnable quantity
        /// and lowers both.
        /// </summary>
        private DataSet GetReturnDataTaobao(DataRow[] drsRefundRetailOrder, DataTable dtOnlineRefund)
        {
            if (drsRefundRetailOrder == null || drsRefundRetailOrder.Length == 0)
            {
                return null;
            }

            DataSet dsReturnTable = new DataSet();
            var groupExpress = from gb in drsRefundRetailOrder group gb by ConvertService.ConvertToString(gb["ExpressNo"]);
            foreach (var gpExpress in groupExpress)
            {
                string curRetailOrderID = ConvertService.ConvertToString(gpExpress.First()["RetailOrderID"]);
                // Returnable data is fetched per express group; if it is empty, null is returned
                // and tables already built for earlier express groups are dropped.
                DataSet returnData = _dalKS2_RetailOrderProcess.Return_GetReturnData(curRetailOrderID, false);
                if (returnData.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                DataTable dtReturnTemp = GetReturnTemp();
                foreach (var drRefundRetailOrder in gpExpress)
                {
                    // A blank express number gives each line its own table and so its own notice;
                    // a non-blank one gathers the group into one table added after the loop.
                    if (string.IsNullOrWhiteSpace(gpExpress.Key))
                    {
                        dtReturnTemp = GetReturnTemp();
                    }

                    DataRow[] refunds = dtOnlineRefund.Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drRefundRetailOrder["EOrderGoodsID"]).TrimEnd()));
                    if (refunds.Length == 0)
                    {
                        continue;
                    }
                    DataRow[] rows = returnData.Tables[0].Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drRefundRetailOrder["AutoID"]).TrimEnd()));
                    if (rows.Length == 0)
                    {
                        continue;
                    }
                    // Refunds already used up and lines with nothing left to return are skipped.
                    int iNum = ConvertService.ConvertToInt(refunds[0]["Num"]);
                    if (iNum <= 0)
                    {
                        continue;
                    }
                    int iQuantity = ConvertService.ConvertToInt(rows[0]["Quantity"]);
                    if (iQuantity <= 0)
                    {
                        continue;
                    }
                    // iReturnQuantity ends up as the smaller of Num and Quantity: Num 5 with
                    // Quantity 3 returns 3 and leaves Num 2, while Num 2 with Quantity 5 returns 2
                    // and Num becomes -3.
                    int iReturnQuantity = iNum;
                    iNum -= iQuantity;
                    if (iNum > 0)
                    {
                        iReturnQuantity = iQuantity;
                    }

                    // The returnable quantity is lowered in the fetched data, so another refund in
                    // the same express group cannot take the same units.
                    rows[0]["Quantity"] = iQuantity - iReturnQuantity;
                    DataRow dr0 = dtReturnTemp.NewRow();
                    dr0["RefundId"] = ConvertService.ConvertToString(refunds[0]["RefundId"]);
                    dr0["RetailOrderID"] = curRetailOrderID;
                    dr0["ExpressNo"] = ConvertService.ConvertToString(refunds[0]["ExpressNo"]);
                    dr0["CompanyName"] = ConvertService.ConvertToString(refunds[0]["CompanyName"]);
                    dr0["EOrderGoodsID"] = ConvertService.ConvertToString(drRefundRetailOrder["AutoID"]);
                    // Goods details, barcode and price come from the order line here, while
                    // GetReturnDataWeiMeng takes them from the refund.
                    dr0["Goods_No"] = ConvertService.ConvertToString(drRefundRetailOrder["Goods_No"]);
                    dr0["ColorID"] = ConvertService.ConvertToString(drRefundRetailOrder["ColorID"]);
                    dr0["Long"] = ConvertService.ConvertToString(drRefundRetailOrder["Long"]);
                    dr0["Size"] = ConvertService.ConvertToString(drRefundRetailOrder["Size"]);
                    dr0["Quantity"] = iReturnQuantity;
                    dr0["Explain"] = ConvertService.ConvertToString(refunds[0]["Reason"]);
                    dr0["isExchange"] = 0;
                    dr0["IsReturnInvoice"] = 0;
                    dr0["BarCode"] = ConvertService.ConvertToString(drRefundRetailOrder["Barcode"]);
                    dr0["DiscountPrice"] = ConvertService.ConvertToDecimal(drRefundRetailOrder["DiscountPrice"]);
                    dtReturnTemp.Rows.Add(dr0);

                    // Num is written back to the shared refund row, possibly below zero; later
                    // matches skip it and the final check in CreateReturn sees it as changed.
                    refunds[0]["Num"] = iNum;


                    if (string.IsNullOrWhiteSpace(gpExpress.Key))
                    {
                        dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                    }
                }
                if (!string.IsNullOrWhiteSpace(gpExpress.Key))
                {
                    dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                }
            }
            return dsReturnTable;
        }


        /// <summary>
        /// Allocates barcode-matched lines of one retail order to refunds, one table per non-blank
        /// express number. A refund matches when the line's EOrderID text contains the refund's
        /// EOrderID and Barcode and ExpressNo agree after trimming.
        /// </summary>
        private DataSet GetReturnDataJingdong(DataRow[] drsRefundRetailOrder, DataTable dtOnlineRefund)
        {
            if (drsRefundRetailOrder == null || drsRefundRetailOrder.Length == 0)
            {
                return null;
            }

            // CreateReturn groups by RetailOrderID, so the first row's ID holds for every row.
            string strRetailOrder = ConvertService.ConvertToString(drsRefundRetailOrder[0]["RetailOrderID"]);
            // Returnable data is fetched once for the whole retail order and reduced in memory as
            // lines are allocated.
            DataSet returnData = _dalKS2_RetailOrderProcess.Return_GetReturnData(strRetailOrder, false);

            DataSet dsReturnTable = new DataSet();

            var groupExpress = from gb in drsRefundRetailOrder group gb by ConvertService.ConvertToString(gb["ExpressNo"]);
            foreach (var gpExpress in groupExpress)
            {
                // Lines with a blank express number get no notice on this path.
                if (string.IsNullOrWhiteSpace(gpExpress.Key))
                {
                    continue;
                }

                DataTable dtReturnTemp = GetReturnTemp();
                foreach (var drExpress in gpExpress)
                {
                    // Contains is a substring test, so the line's EOrderID only has to include the
                    // refund's EOrderID text.
                    DataRow[] dtRefund = (from g in dtOnlineRefund.AsEnumerable() where ConvertService.ConvertToString(drExpress["EOrderID"]).Contains(g["EOrderID"].ToString()) && ConvertService.ConvertToString(g["Barcode"]).Trim() == ConvertService.ConvertToString(drExpress["Barcode"]).Trim() && ConvertService.ConvertToString(g["ExpressNo"]).Trim() == gpExpress.Key.Trim() select g).ToArray();
                    if (dtRefund.Length == 0)
                    {
                        continue;
                    }
                    DataRow[] dtOrderGoods = returnData.Tables[0].Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drExpress["AutoID"])));
                    // A matched line missing from the returnable data ends the whole retail order
                    // with null; Num changes and row removals already made in dtOnlineRefund stay.
                    if (dtOrderGoods.Length == 0)
                    {
                        return null;
                    }
                    int iQuantity = ConvertService.ConvertToInt(dtOrderGoods[0]["Quantity"]);
                    // Lines with nothing left to return are skipped without touching the refund.
                    if (iQuantity <= 0)
                    {
                        continue;
                    }
                    // The notice returns the refund's Num up to the line's returnable quantity,
                    // and the same is reserved on the line; for example Num 2 on a line with 1
                    // left returns 1 and leaves 1 for a later line.
                    int iNum = ConvertService.ConvertToInt(dtRefund[0]["Num"]);
                    int iReturnNum = Math.Min(iQuantity, iNum);
                    dtOrderGoods[0]["Quantity"] = iQuantity - iReturnNum;

                    DataRow dr0 = dtReturnTemp.NewRow();
                    dr0["RefundId"] = ConvertService.ConvertToString(dtRefund[0]["RefundId"]);
                    dr0["RetailOrderID"] = strRetailOrder;
                    dr0["ExpressNo"] = ConvertService.ConvertToString(dtRefund[0]["ExpressNo"]);
                    dr0["CompanyName"] = ConvertService.ConvertToString(dtRefund[0]["CompanyName"]);
                    dr0["EOrderGoodsID"] = ConvertService.ConvertToString(drExpress["AutoID"]);
                    dr0["Goods_No"] = ConvertService.ConvertToString(dtRefund[0]["Goods_No"]);
                    dr0["ColorID"] = ConvertService.ConvertToString(dtRefund[0]["ColorID"]);
                    dr0["Long"] = ConvertService.ConvertToString(dtRefund[0]["Long"]);
                    dr0["Size"] = ConvertService.ConvertToString(dtRefund[0]["Size"]);
                    dr0["Quantity"] = iReturnNum;
                    dr0["Explain"] = ConvertService.ConvertToString(dtRefund[0]["Reason"]);
                    dr0["isExchange"] = 0;
                    dr0["IsReturnInvoice"] = 0;
                    dr0["BarCode"] = ConvertService.ConvertToString(dtRefund[0]["Barcode"]);
                    dr0["DiscountPrice"] = ConvertService.ConvertToDecimal(drExpress["DiscountPrice"]);
                    dtReturnTemp.Rows.Add(dr0);

                    //移除当前数据
                    iNum -= iReturnNum;
                    dtRefund[0]["Num"] = iNum;
                    if (iNum <= 0)
                    {
                        // A used-up refund is removed from dtOnlineRefund so later lines and later
                        // retail orders can no longer match it.
                        dtOnlineRefund.Rows.Remove(dtRefund[0]);
                    }
                    if (string.IsNullOrWhiteSpace(gpExpress.Key))
                    {
                        dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                    }
                }
                // The table is added even when no line matched; BuildRenotice skips empty tables.
                dsReturnTable.Tables.Add(dtReturnTemp.Copy());
            }

            return dsReturnTable;
        }

        //微盟多门店自动退货仓逻辑
        private DataSet GetReturnDataWeiMeng(DataRow[] drsRefundRetailOrder, DataTable dtOnlineRefund)
        {
            // Same express grouping and allocation as the array overload of GetReturnDataTaobao,
            // but goods details and barcode come from the refund row instead of the order line.
            if (drsRefundRetailOrder == null || drsRefundRetailOrder.Length == 0)
            {
                return null;
            }

            DataSet dsReturnTable = new DataSet();
            var groupExpress = from gb in drsRefundRetailOrder group gb by ConvertService.ConvertToString(gb["ExpressNo"]);
            foreach (var gpExpress in groupExpress)
            {
                string curRetailOrderID = ConvertService.ConvertToString(gpExpress.First()["RetailOrderID"]);
                DataSet returnData = _dalKS2_RetailOrderProcess.Return_GetReturnData(curRetailOrderID, false);
                // An empty returnable set returns null for the whole call, dropping tables of
                // earlier express groups.
                if (returnData.Tables[0].Rows.Count == 0)
                {
                    return null;
                }
                DataTable dtReturnTemp = GetReturnTemp();
                foreach (var drRefundRetailOrder in gpExpress)
                {
                    if (string.IsNullOrWhiteSpace(gpExpress.Key))
                    {
                        dtReturnTemp = GetReturnTemp();
                    }

                    DataRow[] refunds = dtOnlineRefund.Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drRefundRetailOrder["EOrderGoodsID"]).TrimEnd()));
                    if (refunds.Length == 0)
                    {
                        continue;
                    }
                    DataRow[] rows = returnData.Tables[0].Select(string.Format("EOrderGoodsID = '{0}'", ConvertService.ConvertToString(drRefundRetailOrder["AutoID"]).TrimEnd()));
                    if (rows.Length == 0)
                    {
                        continue;
                    }
                    int iNum = ConvertService.ConvertToInt(refunds[0]["Num"]);
                    if (iNum <= 0)
                    {
                        continue;
                    }
                    int iQuantity = ConvertService.ConvertToInt(rows[0]["Quantity"]);
                    if (iQuantity <= 0)
                    {
                        continue;
                    }
                    // The line returns the smaller of Num and the returnable quantity, for example
                    // Num 4 on a line with 1 left returns 1 and leaves Num 3.
                    int iReturnQuantity = iNum;
                    iNum -= iQuantity;
                    if (iNum > 0)
                    {
                        iReturnQuantity = iQuantity;
                    }

                    rows[0]["Quantity"] = iQuantity - iReturnQuantity;
                    DataRow dr0 = dtReturnTemp.NewRow();
                    dr0["RefundId"] = ConvertService.ConvertToString(refunds[0]["RefundId"]);
                    dr0["RetailOrderID"] = curRetailOrderID;
                    dr0["ExpressNo"] = ConvertService.ConvertToString(refunds[0]["ExpressNo"]);
                    dr0["CompanyName"] = ConvertService.ConvertToString(refunds[0]["CompanyName"]);
                    dr0["EOrderGoodsID"] = ConvertService.ConvertToString(drRefundRetailOrder["AutoID"]);
                    dr0["Goods_No"] = ConvertService.ConvertToString(refunds[0]["Goods_No"]);
                    dr0["ColorID"] = ConvertService.ConvertToString(refunds[0]["ColorID"]);
                    dr0["Long"] = ConvertService.ConvertToString(refunds[0]["Long"]);
                    dr0["Size"] = ConvertService.ConvertToString(refunds[0]["Size"]);
                    dr0["Quantity"] = iReturnQuantity;
                    dr0["Explain"] = ConvertService.ConvertToString(refunds[0]["Reason"]);
                    dr0["isExchange"] = 0;
                    dr0["IsReturnInvoice"] = 0;
                    dr0["BarCode"] = ConvertService.ConvertToString(refunds[0]["Barcode"]);
                    // Price is the fee over the refund's whole count, so every line of one refund
                    // gets the same price; for example fee 100 with Num 4 gives 25.
                    dr0["DiscountPrice"] = (ConvertService.ConvertToDecimal(refunds[0]["RefundFee"]) / ConvertService.ConvertToInt(refunds[0]["OriginalNum"]));
                    dtReturnTemp.Rows.Add(dr0);

                    // Written back to the shared refund row, so a later line of this retail order
                    // continues with the remaining Num.
                    refunds[0]["Num"] = iNum;

                    if (string.IsNullOrWhiteSpace(gpExpress.Key))
                    {
                        dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                    }
                }
                if (!string.IsNullOrWhiteSpace(gpExpress.Key))
                {
                    dsReturnTable.Tables.Add(dtReturnTemp.Copy());
                }
            }
            return dsReturnTable;
        }

        private DataTable GetReturnTemp()
        {
            // Builds the empty line table that every GetReturnData method fills; the first twelve
            // columns describe the return line, the last three carry the express number, company
            // and refund ID that BuildRenotice reads.
            DataTable dtReturnTemp = new DataTable();
            dtReturnTemp.Columns.Add("RetailOrderID", typeof(string));
            dtReturnTemp.Columns.Add("EOrderGoodsID", typeof(string));
            dtReturnTemp.Columns.Add("Goods_No", typeof(string));
            dtReturnTemp.Columns.Add("ColorID", typeof(string));
            dtReturnTemp.Columns.Add("Long", typeof(string));
            dtReturnTemp.Columns.Add("Size", typeof(string));
            dtReturnTemp.Columns.Add("Quantity", typeof(int));
            dtReturnTemp.Columns.Add("Explain", typeof(string));
            // isExchange and IsReturnInvoice are bool columns; callers assign 0, which the column
            // converts to false.
            dtReturnTemp.Columns.Add("isExchange", typeof(bool));
            dtReturnTemp.Columns.Add("IsReturnInvoice", typeof(bool));
            dtReturnTemp.Columns.Add("BarCode", typeof(string));
            dtReturnTemp.Columns.Add("DiscountPrice", typeof(decimal));

            dtReturnTemp.Columns.Add("ExpressNo", typeof(string));
            dtReturnTemp.Columns.Add("CompanyName", typeof(string));
            dtReturnTemp.Columns.Add("RefundId", typeof(string));
            return dtReturnTemp;
        }

        /// <summary>
        /// 同时配送 - 取消
        /// </summary>
        /// <returns></returns>
        public ApiResult AGSendGoodsCancel(KSCustomerEx item)
        {
            // ApiFactory supplies the cancel implementation for this shop, and its result is
            // returned as is.
            ISendGoodsCancel sendGoodsCancel = ApiFactory.NewSendGoodsCancel(item);
            return sendGoodsCancel.Cancel();
        }

        /// <summary>
        /// 获取品牌特卖的一些设置询问：1）API请求IP；2）是否允许叮当发起召回；3）是否发起售后；4）前置离线时间；
        /// </summary>
        /// <returns></returns>
        public ApiResult GetGrandSaleOptions()
        {
            // An empty KSCustomerEx is used, so the call does not depend on any shop; Code is 1
            // when the options call returns true and 0 otherwise.
            KSCustomerEx item = new KSCustomerEx();
            ApiResult result = new ApiResult();
            RefundTaobao tb = new RefundTaobao(item);
            result.Code = tb.GetGrandSaleOptions() ? 1 : 0;
            return result;
        }

        /// <summary>
        /// 下载品牌特卖退款通知单
        /// </summary>
        /// <param name="item"></param>
        /// <param name="dtBegin"></param>
        /// <param name="dtEnd"></param>
        /// <returns></returns>
        public ApiResult DownAgIntentRefund(KSCustomerEx item, DateTime dtBegin, DateTime dtEnd)
        {
            // A RefundTaobao is built for the given shop and its result is returned unchanged; the
            // two methods below follow the same pattern.
            RefundTaobao refund = new RefundTaobao(item);
            return refund.DownAgIntentRefund(dtBegin, dtEnd);
        }

        /// <summary>
        /// 客户是否开通售后权限
        /// </summary>
        /// <returns></returns>
        public bool TmcUserPermit(KSCustomerEx item)
        {
            RefundTaobao refund = new RefundTaobao(item);
            return refund.TmcUserPermit();
        }

        /// <summary>
        /// 为品牌特卖添加分组
        /// </summary>
        /// <param name="strGroupName"></param>
        /// <returns></returns>
        public bool TmcGroupAdd(KSCustomerEx item, string strGroupName)
        {
            RefundTaobao refund = new RefundTaobao(item);
            return refund.TmcGroupAdd(strGroupName);
        }

        /// <summary>
        /// Carries one store row for CreateReturn: IsHeadStore selects the Taobao allocation, and
        /// StockID is passed as the notice's customer on the store path.
        /// </summary>
        private struct StoreInfo
        {
            public bool IsHeadStore;
            public int StockType;
            public string StockID;
        }
    }
}
